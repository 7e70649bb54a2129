/*
 * Links a wave object to EncounterManager with start and end progress values when the state is
 * entered. With UnlinkOnExit set, the action stays active and unlinks the wave in OnExit;
 * otherwise it finishes immediately.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker {
	/// <summary>
	/// Links a wave to the encounter system.
	/// </summary>
	[ActionCategory("Encounter")]
	public class LinkWaveToEncounterAction : FsmStateAction {
		public FsmObject WaveObject;
		public FsmBool UnlinkOnExit = true;
		public FsmFloat StartWaveProgress = 1.0f;
		public FsmFloat EndWaveProgress = 0.0f;

		public override void OnEnter () {
			base.OnEnter();
			
			EncounterManager.LinkWave(WaveObject.Value as Wave, StartWaveProgress.Value, EndWaveProgress.Value);

			if(!UnlinkOnExit.Value)
			{
				Finish();
			}
		}

		public override void OnExit() {
			base.OnExit ();

			if(UnlinkOnExit.Value)
			{
				EncounterManager.UnlinkWave();
			}
		}
	}
}
