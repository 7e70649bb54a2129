/*
 * Waits until LoadingScreen.IsVisible is false, then sends OnLoadingWindowClosed and finishes.
 */
using UnityEngine;
namespace HutongGames.PlayMaker
{
    [ActionCategory(ActionCategory.Timing)]
    public class WaitUntillLoadingWindowClosedAction : FsmStateAction
    {
        public FsmEvent OnLoadingWindowClosed;

        public override void OnEnter()
        {
            base.OnEnter();
            // Sometimes we enter the state after the event happens, so we can instantly check
            if (!LoadingScreen.IsVisible)
            {
                // This entry check always runs, so a window that is already closed sends the event
                // without waiting for an update.
                Fsm.Event(OnLoadingWindowClosed);
                Finish();
                return;
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            // Polled on every update while the state stays active.
            if (!LoadingScreen.IsVisible)
            {
                Fsm.Event(OnLoadingWindowClosed);
                Finish();
            }
        }
    }
}
