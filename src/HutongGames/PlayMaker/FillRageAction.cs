/*
 * Passes each targeted player character's MaxRage to its Waaagh component's ChangeRage when a
 * PlayMaker state is entered. PlayerTarget selects the triggered player, every local player or
 * every player. The matching helper collects CoreEntity objects, and FillRage skips nulls and
 * entities lacking a Waaagh component. The action finishes in OnEnter, so it runs once per entry,
 * and an unlisted target value changes nothing.
 */
using HutongGames.PlayMaker;
using Rewired;
using UnityEngine;

namespace HutongGames.PlayMaker {

	/// <summary>
	/// Set the rage amount of the passed gameObject (Rage = MaxRage).
	/// </summary>
	[ActionCategory(ActionCategory.Game)]
	[Tooltip("Set the rage amount of the passed gameObject (Rage = MaxRage)")]
	public class FillRageAction : FsmStateAction {
		[ObjectType(typeof(FSMPlayerTargets))]
		public FsmEnum PlayerTarget = FSMPlayerTargets.TriggeredPlayer;
		public FsmGameObject TriggeredPlayer;

		public override void OnEnter () {
			if (PlayerTarget.Value is FSMPlayerTargets target) {
				switch (target) 
				{
					case FSMPlayerTargets.AllPlayers:
					FillRageForAllPlayers ();
					break;
					case FSMPlayerTargets.LocalPlayers:
					FillRageForLocalPlayers ();
					break;
					case FSMPlayerTargets.TriggeredPlayer:
					FillRageForTriggeredPlayer ();
					break;
					default:
					break;
				}
			}

			Finish ();
		}

			
		protected void FillRageForTriggeredPlayer(){
			if (TriggeredPlayer == null || !TriggeredPlayer.Value) {
				return;
			}

			CoreEntity player = TriggeredPlayer.Value.GetComponent<CoreEntity> ();
			FillRage (player);
		}

		protected void FillRageForLocalPlayers(){
			foreach (var player in GameManager.LocalPlayers) {
				// Entries that are null or destroyed are skipped before their PlayerCharacter is
				// read.
				if(player){
					FillRage (player.PlayerCharacter);
				}
			}
		}

		protected void FillRageForAllPlayers(){
			foreach (var player in GameManager.Players) {
				if(player){
					FillRage (player.PlayerCharacter);
				}
			}
		}

		protected void FillRage(CoreEntity player){
			if (player && player.HasWaaaghComponent) {
				player.WaaaghComponent.ChangeRage (player.WaaaghComponent.MaxRage);
			}
		}
	}
}
