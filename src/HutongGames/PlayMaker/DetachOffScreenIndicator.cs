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
            // Removes the first OffScreenIndicator found under the target, including inactive-free
            // children only as GetComponentInChildren finds them.
            var indicator = original?.GetComponentInChildren<OffScreenIndicator>().gameObject;

            if (indicator)
            {
                UnityEngine.Object.Destroy(indicator);    
            }
            
            Finish();
        }
    }
}
