/*
 * Eases an object's rotation from its current rotation to the rotation of a target object, built
 * on the EaseFsmAction base. OnEnter copies both rotations into the base's fromFloats and toFloats
 * arrays as x, y, z, w components. OnUpdate calls the base update, then writes resultFloats back
 * as the object's rotation. When finishAction is seen, the rotation snaps to the target and the
 * action finishes on the following update.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.AnimateVariables)]
    public class EaseRotateObject : EaseFsmAction
    {
        [RequiredField]
        public FsmOwnerDefault ObjectToRotate;
        [RequiredField]
        public FsmGameObject TargetRotation;

        /// <summary>
        /// Both rotations are captured once on entry, so later moves of TargetRotation do not
        /// change the goal.
        /// </summary>
        FsmQuaternion _fromRotation;
        FsmQuaternion _toRotation;
        private bool _finishInNextStep;
        
        public override void Reset()
        {
            _fromRotation = null;
            _toRotation = null;
            _finishInNextStep = false;
        }
        
        public override void OnEnter()
        {
            base.OnEnter();
            GameObject go = Fsm.GetOwnerDefaultTarget(ObjectToRotate);

            _fromRotation = go.transform.rotation;
            _toRotation = TargetRotation.Value.transform.rotation;
            
            fromFloats = new float[4];
            fromFloats[0] = _fromRotation.Value.x;
            fromFloats[1] = _fromRotation.Value.y;
            fromFloats[2] = _fromRotation.Value.z;
            fromFloats[3] = _fromRotation.Value.w;

            // q and -q describe the same rotation. A negative dot product means the target is
            // negated, so component-wise easing takes the shorter arc. Example: from (0,0,0,1) to
            // (0,0,0,-1), the dot is -1, so toFloats becomes (0,0,0,1) and the object does not
            // spin.
            float sign = Quaternion.Dot(_fromRotation.Value, _toRotation.Value) < 0f ? -1f : 1f;
            toFloats = new float[4];
            toFloats[0] = sign * _toRotation.Value.x;
            toFloats[1] = sign * _toRotation.Value.y;
            toFloats[2] = sign * _toRotation.Value.z;
            toFloats[3] = sign * _toRotation.Value.w;

            // resultFloats starts at the current rotation, so the first write in OnUpdate does not
            // jump.
            resultFloats = new float[4];
            resultFloats[0] = _fromRotation.Value.x;
            resultFloats[1] = _fromRotation.Value.y;
            resultFloats[2] = _fromRotation.Value.z;
            resultFloats[3] = _fromRotation.Value.w;
            _finishInNextStep = false;

        }
		
        public override void OnUpdate()
        {
            base.OnUpdate();

            GameObject go = Fsm.GetOwnerDefaultTarget(ObjectToRotate);
            go.transform.rotation = new Quaternion(resultFloats[0],resultFloats[1],resultFloats[2],resultFloats[3]);
            
            // Set on the previous update; here the action finishes and then sends finishEvent, if
            // one is assigned.
            if (_finishInNextStep)
            {
                Finish();
                if (finishEvent != null) Fsm.Event(finishEvent);
            }

            if (!finishAction || _finishInNextStep) return;

            // Snaps to the exact target on the first update where finishAction is set, and defers
            // Finish by one update.
            go.transform.rotation = _toRotation.Value;
            _finishInNextStep = true;
        }
    }
}
