/*
 * Plays the ClipsToPlay cutscenes through CutsceneNetworkManager in a coroutine, then finishes the
 * action and sends EventOnFinished.
 */
using System.Collections;
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{

[ActionCategory("Cutscenes")]
public class PlayCutscenes : FsmStateAction
{
	public FsmBool UnpauseAfterCutscene = false;

	public Cutscene[] ClipsToPlay;

	public FsmEvent EventOnFinished;

	public override void OnEnter()
	{
		base.OnEnter();
		if (ClipsToPlay != null)
		{
			StartCoroutine(Play());
		}
		else
		{
			Debug.LogWarning("Assigned clip is empty");
		}
	}

	protected IEnumerator Play()
	{
		// This is a static setting on the manager, so it is set right before each playback.
		CutsceneNetworkManager.UnpauseAfterCutscenes = UnpauseAfterCutscene.Value;
		yield return CutsceneNetworkManager.PrepareAndPlayCutscene(ClipsToPlay);
		Finish();
		base.Fsm.Event(EventOnFinished);
	}
}
}
