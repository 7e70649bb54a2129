/*
 * Eases an object's local scale from its current value to the local scale of a target object,
 * built on the EaseFsmAction base. OnEnter loads x, y, z into the base's from, to and result
 * arrays. OnUpdate calls the base update and applies resultFloats as the local scale. When
 * finishAction is set, the scale snaps to the target and the action finishes one update later.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.AnimateVariables)]
    public class EaseScaleObject : EaseFsmAction
    {
        [RequiredField]
        public FsmOwnerDefault ObjectToScale;
        [RequiredField]
        public FsmGameObject TargetScale;

        FsmVector3 _fromScale;
        FsmVector3 _toScale;
        private bool _finishInNextStep;
        
        public override void Reset()
        {
            _fromScale = null;
            _toScale = null;
            _finishInNextStep = false;
        }
        
        public override void OnEnter()
        {
            base.OnEnter();
            GameObject go = Fsm.GetOwnerDefaultTarget(ObjectToScale);

            // Both scales are read once on entry, so later changes to the target do not change the
            // goal.
            _fromScale = go.transform.localScale;
            _toScale = TargetScale.Value.transform.localScale;

            
            fromFloats = new float[3];
            fromFloats[0] = _fromScale.Value.x;
            fromFloats[1] = _fromScale.Value.y;
            fromFloats[2] = _fromScale.Value.z;

            toFloats = new float[3];
            toFloats[0] = _toScale.Value.x;
            toFloats[1] = _toScale.Value.y;
            toFloats[2] = _toScale.Value.z;

            // resultFloats starts at the current scale, so the first update does not jump.
            resultFloats = new float[3];
            resultFloats[0] = _fromScale.Value.x;
            resultFloats[1] = _fromScale.Value.y;
            resultFloats[2] = _fromScale.Value.z;

            _finishInNextStep = false;

        }
		
        public override void OnUpdate()
        {
            base.OnUpdate();

            GameObject go = Fsm.GetOwnerDefaultTarget(ObjectToScale);
            go.transform.localScale = new Vector3(resultFloats[0],resultFloats[1],resultFloats[2]);

            // Set on the previous update; the action finishes now and then sends finishEvent, if
            // any.
            if (_finishInNextStep)
            {
                Finish();
                if (finishEvent != null) Fsm.Event(finishEvent);
            }

            if (!finishAction || _finishInNextStep) return;

            // Snaps to the exact target scale the first time finishAction is set, and defers
            // Finish to the next update.
            go.transform.localScale = _toScale.Value;
            _finishInNextStep = true;
        }
    }
}
