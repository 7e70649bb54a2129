/*
 * Writes EncounterProgress to EncounterManager on entry. With EveryFrame set, the action stays
 * active and OnUpdate rewrites the value each frame, so later changes to the variable are
 * forwarded.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker {
	/// <summary>
	/// Sets the encounter progress.
	/// </summary>
	[ActionCategory("Encounter")]
	public class SetEncounterProgressAction : FsmStateAction {
		public FsmFloat EncounterProgress = 1.0f;
		public FsmBool EveryFrame = false;

		public override void OnEnter () {
			base.OnEnter ();
			
			EncounterManager.EncounterProgress = EncounterProgress.Value;

			if(!EveryFrame.Value)
			{
				Finish();
			}
		}

		public override void OnUpdate () {
			base.OnUpdate();

			EncounterManager.EncounterProgress = EncounterProgress.Value;
		}
	}
}
