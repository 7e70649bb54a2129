/*
 * Enables or disables input for every local player that has an InputComponent. It also sets the
 * canvas, either to CanvasEnabled when OverrideCanvasEnabled is set or else to InputEnabled. With
 * ResetOnExit, the action stays unfinished, and OnExit applies the inverse of the same values
 * instead of restoring earlier states.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Input)]
    public class SetLocalPlayerInputEnabledAction : FsmStateAction
    {
        public FsmBool InputEnabled = false;
        public FsmBool OverrideCanvasEnabled = false;
        [HideIf("CanvasOverrideDisabled")]
        public FsmBool CanvasEnabled = false;
        public FsmBool ResetOnExit = false;

        public override void OnEnter()
        {
            base.OnEnter();

            foreach (var player in GameManager.LocalPlayers)
            {
                // Null players and players without an input component are skipped.
                if(player && player.InputComponent)
                {
                    if (InputEnabled.Value)
                        player.InputComponent.EnableInput();
                    else
                        player.InputComponent.DisableInput();
                }
            }

            if (OverrideCanvasEnabled.Value)
                CanvasManager.SetCanvasEnabled(CanvasEnabled.Value);
            else
                CanvasManager.SetCanvasEnabled(InputEnabled.Value);
            
            // Staying unfinished with ResetOnExit keeps the action active until the state is left.
            if(!ResetOnExit.Value)
                Finish();
        }

        public override void OnExit()
        {
            base.OnExit();
            
            if(!ResetOnExit.Value) return;

            foreach (var player in GameManager.LocalPlayers)
            {
                if(player && player.InputComponent)
                {
                    // Inverted from entry. Example: InputEnabled false without override disables
                    // input and canvas on entry and enables both on exit.
                    if (!InputEnabled.Value)
                        player.InputComponent.EnableInput();
                    else
                        player.InputComponent.DisableInput();
                }
            }

            if (OverrideCanvasEnabled.Value)
                CanvasManager.SetCanvasEnabled(!CanvasEnabled.Value);
            else
                CanvasManager.SetCanvasEnabled(!InputEnabled.Value);

        }

        /// <summary>
        /// Used by HideIf to hide CanvasEnabled while the override is off.
        /// </summary>
        protected bool CanvasOverrideDisabled()
        {
            return !OverrideCanvasEnabled.Value;
        }
    }
}
