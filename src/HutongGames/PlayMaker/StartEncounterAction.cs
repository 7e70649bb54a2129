/*
 * Starts an encounter through EncounterManager with StartProgress and the EncounterUIPrefab
 * GameObject when the state is entered, then finishes at once.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker {
	/// <summary>
	/// Starts an encounter.
	/// </summary>
	[ActionCategory("Encounter")]
	public class StartEncounterAction : FsmStateAction {
		public FsmFloat StartProgress = 1.0f;
		public FsmGameObject EncounterUIPrefab;
		
		public override void OnEnter () {
			base.OnEnter();
			
			EncounterManager.StartEncounter(StartProgress.Value, EncounterUIPrefab.Value);

			Finish();
		}
	}
}
