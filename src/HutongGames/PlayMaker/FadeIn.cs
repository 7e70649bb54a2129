/*
 * Creates a fade image under the UI canvas and runs only its fade in on entering the state. On
 * completion it finishes and sends FinishEvent. A prefab that is missing or lacks FadeToImage
 * falls back to the global default.
 */
using System;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public class FadeIn : FsmStateAction
    {
        [Header("Prefab")]
        [Tooltip("Uses fade to black when prefab is not valid")]
        public FsmGameObject FadePrefab;
        [Tooltip("Event to send after the fade is completed.")]
        public FsmEvent FinishEvent;
        
        public FsmFloat FadeInTime;

        public override void OnEnter()
        {
            base.OnEnter();

            GameObject prefab = FadePrefab.Value;
            if (!prefab || prefab.GetComponent<FadeToImage>() == null)
            {
                prefab = ZENMERENGlobalSettings.DefaultFadeToBlack;
            }

            var fadeImage = UnityEngine.Object.Instantiate(prefab, CanvasManager.GetCanvasTransform())?.GetComponent<FadeToImage>();
            // Without a FadeToImage on the instance, the action neither finishes nor sends its
            // event.
            if (fadeImage)
            {
                fadeImage.StartFadeIn(FadeInTime.Value);
                // Delegates run in the order they were added, so Finish comes before the event is
                // sent.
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
