/*
 * Fades out the FadeToImage already under the UI canvas instead of creating one. On completion it
 * finishes the action and sends FinishEvent.
 */
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public class FadeOut : FsmStateAction
    {
        [Tooltip("Event to send after the fade is completed.")]
        public FsmEvent FinishEvent;
        
        public FsmFloat FadeOutTime;

        public override void OnEnter()
        {
            base.OnEnter();
            
            var fadeImage = CanvasManager.GetCanvasTransform()?.GetComponentInChildren<FadeToImage>();
            // When no fade image exists, the action finishes at once.
            if (fadeImage)
            {
                fadeImage.StartFadeOut(FadeOutTime.Value);
                fadeImage.OnFadeCompleted += Finish;
                fadeImage.OnFadeCompleted += FadeCompleted;
            }
            else
            {
                // This follows the same order as the completion path, so the next state receives
                // FinishEvent either way.
                Finish();
                FadeCompleted();
            }
        }

        private void FadeCompleted()
        {
            if (FinishEvent != null)
            {
                Fsm.Event(FinishEvent);
            }
        }
    }
}
