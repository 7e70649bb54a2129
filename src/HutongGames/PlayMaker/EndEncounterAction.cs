/*
 * Ends the current encounter through EncounterManager as soon as the state is entered, then
 * finishes immediately.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker {
	/// <summary>
	/// Ends an encounter.
	/// </summary>
	[ActionCategory("Encounter")]
	public class EndEncounterAction : FsmStateAction {
		public override void OnEnter () {
			base.OnEnter();

			EncounterManager.EndEncounter();

			Finish();
		}
	}
}
