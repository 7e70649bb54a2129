/*
 * Moves the entity toward the ground below a vent's entry point. StartMovement finds the
 * VentEntrance and offsets the point in x in the same way the vent actions do. It cancels Entry.y
 * so the height is the vent's own plus the offset y. It then raycasts down up to 100 units onto
 * the floor layers and moves to the hit point.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public class MoveToVent : MoveToTarget
    {
        protected VentEntrance _vent;
        public FsmGameObject VentObject;
        protected Vector2 VentEntraceOffset = new Vector2(3, 0);

        public override void StartMovement()
        {
            if (VentObject != null && VentObject.Value != null)
                _vent = VentObject.Value.GetComponent<VentEntrance>();
            if (_vent == null)
            {
                return;
            }

            var target = (Vector2)_vent.transform.position;
            target += _vent.Entry;
            target.x += VentEntraceOffset.x * -(int) _vent.Facing;
            target.y += VentEntraceOffset.y - _vent.Entry.y;

            float raycastRange = 100f;
            var hit = Physics2D.Raycast(target, Vector2.down, raycastRange, PhysicsDefines.GetFloorLayerMask());
            if (hit)
            {
                // A hit at zero distance keeps the unprojected point.
                if (hit.distance > Mathf.Epsilon)
                    target = hit.point;
            }
            else if (!hit)
            {
                Debug.LogWarning("Trying to move to a target that does not have ground underneath (casted for " +
                                 raycastRange + " units)");
                OnFailedToPathToTarget();
            }

            _component.MoveToTarget(target, true);
            DoAim();
        }
    }
}
