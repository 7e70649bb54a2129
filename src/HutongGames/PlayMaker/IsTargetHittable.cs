/*
 * Tests whether the AimingComponent can hit a target point, taken from a GameObject's CoreEntity
 * sense position or else TargetPos, from a source point at FROMObject's or the owner's position
 * plus LocalOffset, and sends OnHittable or OnNotHittable, repeating the test on each update when
 * EveryFrame is set.
 */
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public class IsTargetHittable : AbstractEntityAction<AimingComponent>
    {
        public FsmGameObject TargetObject;
        public FsmVector2 TargetPos;

        public FsmGameObject FROMObject;
        public FsmVector2 LocalOffset;

        public FsmEvent OnHittable;
        public FsmEvent OnNotHittable;

        public FsmBool OUTHittableState;
        public FsmBool EveryFrame;

        protected Vector2 _pos;
        protected Vector2 _targetPos;
        protected override void OnValidatedEnter()
        {
            //Is given Target an object in itself?
            if (TargetObject.Value != null)
            {
                var c = TargetObject.Value.GetComponent<CoreEntity>();
                // The target object needs a CoreEntity with an AimingComponent, since entry reads
                // its sense position.
                _targetPos = c.AimingComponent.SensePosition;
            }
            else //if not check if an explicit position was given
            {
                _targetPos = TargetPos.Value;
            }

            //is the FROM point explicitly stated?
            if (FROMObject.Value != null)
            {
                _pos = FROMObject.Value.transform.position;
            }
            else //if not default to the owner
            {
                _pos = _owner.transform.position;
            }
            
            // The offset is added once, in world space, after the source point is chosen.
            _pos += LocalOffset.Value;
            CheckHittableState();

            if (!EveryFrame.Value)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            if (TargetObject.Value != null)
            {
                // Updates read the target's transform position, not the sense position used on
                // entry; the source point stays as computed on entry.
                _targetPos = TargetObject.Value.transform.position;
            }
            
            CheckHittableState();
        }

        protected void CheckHittableState()
        {
            if (_component.IsTargetHittableFromPoint(_targetPos, _pos))
            {
                Fsm.Event(OnHittable);
            }
            else
            {
                Fsm.Event(OnNotHittable);
            }
        }
    }
}
