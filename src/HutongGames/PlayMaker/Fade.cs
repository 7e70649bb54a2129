/*
 * Plays a full fade on entering the state. It instantiates a fade prefab under the UI canvas and
 * starts it with the fade in, fade out and stay durations. When the fade reports completion, the
 * action finishes and sends FinishEvent. A prefab that is missing or has no FadeToImage is
 * replaced by the global default.
 */
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public class Fade : FsmStateAction
    {
        [Header("Prefab")]
        [Tooltip("Uses fade to black when prefab is not valid")]
        public FsmGameObject FadePrefab;
        [Tooltip("Event to send after the fade is completed.")]
        public FsmEvent FinishEvent;
        
        [Header("Fade settings")]
        public FsmFloat FadeInTime;
        public FsmFloat FadeOutTime;
        public FsmFloat StayFadedDuration;

        public override void OnEnter()
        {
            base.OnEnter();

            GameObject prefab = FadePrefab.Value;
            if (!prefab || prefab.GetComponent<FadeToImage>() == null)
            {
                prefab = ZENMERENGlobalSettings.DefaultFadeToBlack;
            }

            var fadeImage = Object.Instantiate(prefab, CanvasManager.GetCanvasTransform())?.GetComponent<FadeToImage>();
            // Without a FadeToImage on the instance, the action neither finishes nor sends its
            // event.
            if (fadeImage)
            {
                fadeImage.StartFade(FadeInTime.Value, FadeOutTime.Value, StayFadedDuration.Value);
                // Finish is subscribed before FadeCompleted, so the action is finished before
                // FinishEvent is sent.
                fadeImage.OnFadeCompleted += Finish;
                fadeImage.OnFadeCompleted += FadeCompleted;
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
