/*
 * Adds a ColorControl to the entity's color controller with a blend time on entering the state.
 * When RevertOnExit is set, it removes that control again with its own blend time when the state
 * exits. A missing control or controller logs a warning and finishes without applying anything.
 * Without revert, the action finishes right after applying.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public class ColorControlAction : AbstractEntityAction<AnimationComponent>
    {
        public ColorControl NewColor;
        public FsmFloat AddBlendTime = 0f;
        public FsmFloat RemoveBlendTime = 0f;
        public FsmBool RevertOnExit = false;

        protected override void OnValidatedEnter()
        {
            if (NewColor == null)
            {
                Debug.LogWarning("Tried to apply a null ColorControl on entity: " + _owner.name);
                Finish();
                return;
            }
            if (_component.ColorController == null)
            {
                Debug.LogWarning("Entity does not have a color controller but you still tried to access it: " + _owner.name);
                Finish();
                return;
            }

            _component.ColorController.AddActiveColor(NewColor, AddBlendTime.Value);
            
            // With revert requested, the action is left unfinished so the state stays on it until
            // exit.
            if (!RevertOnExit.Value)
            {
                Finish();
            }
        }

        public override void OnExit ()
        {
            base.OnExit();
            
            // The controller is checked again here on its own, independent of what enter did.
            if (RevertOnExit.Value && _component.ColorController != null)
            {
               _component.ColorController.RemoveActiveColor(NewColor, RemoveBlendTime.Value); 
            }
        }
    }
}
