/*
 * Waits until Cutscenes.IsPlaying is false, then sends OnCutscenesEnded and finishes.
 */
using UnityEngine;
namespace HutongGames.PlayMaker
{
    [ActionCategory(ActionCategory.Timing)]
    public class WaitUntilCutscenesEndedAction : FsmStateAction
    {
        public FsmEvent OnCutscenesEnded;
        public FsmBool CheckOnEnter = false;

        public override void OnEnter()
        {
            base.OnEnter();
            // Sometimes we enter the state after the event happens, so we can instantly check
            if (CheckOnEnter.Value && !Cutscenes.IsPlaying)
            {
                // Without CheckOnEnter, the first check happens only in OnUpdate, so an already
                // finished cutscene is reported one update later.
                Fsm.Event(OnCutscenesEnded);
                Finish();
                return;
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            // Polled on every update while the state is active.
            if (!Cutscenes.IsPlaying)
            {
                Fsm.Event(OnCutscenesEnded);
                Finish();
            }
        }
    }
}
