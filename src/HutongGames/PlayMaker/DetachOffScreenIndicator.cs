/*
 * Destroys the game object of the first OffScreenIndicator found on the target or its children
 * when the state is entered, then finishes.
 */
using System;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public class DetachOffScreenIndicator : FsmStateAction
    {
        public FsmOwnerDefault Target;

        public override void OnEnter()
        {
            base.OnEnter();

            var original = Fsm.GetOwnerDefaultTarget(Target);
            var found = original?.GetComponentInChildren<OffScreenIndicator>();
            // If the indicator sits on the target itself, the target object is what gets
            // destroyed.
            var indicator = found ? found.gameObject : null;

            if (indicator)
            {
                UnityEngine.Object.Destroy(indicator);    
            }
            
            Finish();
        }
    }
}
