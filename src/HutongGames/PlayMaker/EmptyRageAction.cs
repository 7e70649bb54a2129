/*
 * Drops the rage of one or more player characters to zero when a PlayMaker state is entered.
 * OnEnter routes the PlayerTarget value to a helper for the triggered player, the local players or
 * all players. Each helper gathers CoreEntity objects and passes them to EmptyRage, which acts
 * only on entities that have a Waaagh component. Finish runs unconditionally, so the action
 * applies once per state entry.
 */
using HutongGames.PlayMaker;
using Rewired;
using UnityEngine;

namespace HutongGames.PlayMaker {

	/// <summary>
	/// Empty the CurrentRage (Rage = 0).
	/// </summary>
	[ActionCategory(ActionCategory.Game)]
	[Tooltip("Empty the CurrentRage (Rage = 0)")]
	public class EmptyRageAction : FsmStateAction {
		[ObjectType(typeof(FSMPlayerTargets))]
		public FsmEnum PlayerTarget = FSMPlayerTargets.TriggeredPlayer;
		public FsmGameObject TriggeredPlayer;

		public override void OnEnter () {
			if (PlayerTarget.Value is FSMPlayerTargets target) {
				switch (target) 
				{
					case FSMPlayerTargets.AllPlayers:
					EmptyRageForAllPlayers ();
					break;
					case FSMPlayerTargets.LocalPlayers:
					EmptyRageForLocalPlayers ();
					break;
					case FSMPlayerTargets.TriggeredPlayer:
					EmptyRageForTriggeredPlayer ();
					break;
					default:
					break;
				}
			}

			Finish ();
		}

			
		protected void EmptyRageForTriggeredPlayer(){
			// Returns early when the variable is unassigned or holds no live GameObject.
			if (TriggeredPlayer == null || !TriggeredPlayer.Value) {
				return;
			}

			CoreEntity player = TriggeredPlayer.Value.GetComponent<CoreEntity> ();
			EmptyRage (player);
		}

		protected void EmptyRageForLocalPlayers(){
			foreach (var player in GameManager.LocalPlayers) {
				if(player){
					EmptyRage (player.PlayerCharacter);
				}
			}
		}

		protected void EmptyRageForAllPlayers(){
			foreach (var player in GameManager.Players) {
				if(player){
					EmptyRage (player.PlayerCharacter);
				}
			}
		}

		protected void EmptyRage(CoreEntity player){
			if (player && player.HasWaaaghComponent) {
				//Empty Rage is decreasing the CurrentRageAmount by the amount that is currently stored in it
				player.WaaaghComponent.ChangeRage (-player.WaaaghComponent.CurrentRage);
			}
		}
	}
}
