/*
 * Sets the rage of one or more player characters to RageAmount when a PlayMaker state is entered.
 * PlayerTarget routes to a helper for the triggered player, the local players or all players. Each
 * helper passes CoreEntity objects to SetRage, which skips nulls and entities without a Waaagh
 * component. The action finishes inside OnEnter, so it runs once per state entry.
 */
using HutongGames.PlayMaker;
using Rewired;
using UnityEngine;

namespace HutongGames.PlayMaker {

	/// <summary>
	/// Set the rage amount of the passed gameObject (Rage = RageAmount).
	/// </summary>
	[ActionCategory(ActionCategory.Game)]
	[Tooltip("Set the rage amount of the passed gameObject (Rage = RageAmount)")]
	public class SetRageAction : FsmStateAction {
		[ObjectType(typeof(FSMPlayerTargets))]
		public FsmEnum PlayerTarget = FSMPlayerTargets.TriggeredPlayer;
		public FsmGameObject TriggeredPlayer;

		public FsmFloat RageAmount = 0;

		public override void OnEnter () {
			if (PlayerTarget.Value is FSMPlayerTargets target) {
				switch (target) 
				{
					case FSMPlayerTargets.AllPlayers:
					SetRageForAllPlayers ();
					break;
					case FSMPlayerTargets.LocalPlayers:
					SetRageForLocalPlayers ();
					break;
					case FSMPlayerTargets.TriggeredPlayer:
					SetRageForTriggeredPlayer ();
					break;
					default:
					break;
				}
			}

			Finish ();
		}

			
		protected void SetRageForTriggeredPlayer(){
			if (TriggeredPlayer == null || !TriggeredPlayer.Value) {
				return;
			}

			// A GameObject lacking a CoreEntity gives null, which SetRage ignores.
			CoreEntity player = TriggeredPlayer.Value.GetComponent<CoreEntity> ();
			SetRage (player);
		}

		protected void SetRageForLocalPlayers(){
			foreach (var player in GameManager.LocalPlayers) {
				if(player){
					SetRage (player.PlayerCharacter);
				}
			}
		}

		protected void SetRageForAllPlayers(){
			foreach (var player in GameManager.Players) {
				if(player){
					SetRage (player.PlayerCharacter);
				}
			}
		}

		protected void SetRage(CoreEntity player){
			if (player && player.HasWaaaghComponent) {
				//Setting it in two steps first present rage needs to be set to 0 so that the rage amount won't add on top
				player.WaaaghComponent.ChangeRage (-player.WaaaghComponent.CurrentRage);
				// Example: with CurrentRage 30 and RageAmount 50, the two calls pass -30 and then
				// 50.
				player.WaaaghComponent.ChangeRage (RageAmount.Value);
			}
		}
	}
}
