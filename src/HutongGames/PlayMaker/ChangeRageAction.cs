/*
 * Adds a configured amount to the rage of one or more player characters when a PlayMaker state is
 * entered. OnEnter reads PlayerTarget and routes to a helper for the triggered player, every local
 * player or every player. Each helper collects CoreEntity objects and hands them to ChangeRage,
 * which skips nulls and entities without a Waaagh component. Finish runs unconditionally, so the
 * action applies once per state entry, and an unlisted target value changes nothing.
 */
using HutongGames.PlayMaker;
using Rewired;
using UnityEngine;

namespace HutongGames.PlayMaker {

	/// <summary>
	/// Change the rage amount of the passed gameObject (Rage = CurrentRage + RageAmount).
	/// </summary>
	[ActionCategory(ActionCategory.Game)]
	[Tooltip("Set the rage amount of the passed gameObject (Rage = CurrentRage + RageAmount)")]
	public class ChangeRageAction : FsmStateAction {
		[ObjectType(typeof(FSMPlayerTargets))]
		public FsmEnum PlayerTarget = FSMPlayerTargets.TriggeredPlayer;
		public FsmGameObject TriggeredPlayer;

		public FsmFloat AddedRageAmount = 0;

		public override void OnEnter () {
			if (PlayerTarget.Value is FSMPlayerTargets target) {
				switch (target) 
				{
					case FSMPlayerTargets.AllPlayers:
					ChangeRageForAllPlayers ();
					break;
					case FSMPlayerTargets.LocalPlayers:
					ChangeRageForLocalPlayers ();
					break;
					case FSMPlayerTargets.TriggeredPlayer:
					ChangeRageForTriggeredPlayer ();
					break;
					default:
					break;
				}
			}

			Finish ();
		}

			
		protected void ChangeRageForTriggeredPlayer(){
			if (TriggeredPlayer == null || !TriggeredPlayer.Value) {
				return;
			}

			// A GameObject without a CoreEntity yields null here, and ChangeRage then does nothing
			// because of its own null check.
			CoreEntity player = TriggeredPlayer.Value.GetComponent<CoreEntity> ();
			ChangeRage (player);
		}

		protected void ChangeRageForLocalPlayers(){
			foreach (var player in GameManager.LocalPlayers) {
				if(player){
					ChangeRage (player.PlayerCharacter);
				}
			}
		}

		protected void ChangeRageForAllPlayers(){
			foreach (var player in GameManager.Players) {
				if(player){
					ChangeRage (player.PlayerCharacter);
				}
			}
		}

		protected void ChangeRage(CoreEntity player){
			if (player && player.HasWaaaghComponent) {
				player.WaaaghComponent.ChangeRage (AddedRageAmount.Value);
			}
		}
	}
}
