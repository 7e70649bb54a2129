/*
 * Teleports the entity to the vent position plus Exit, shifted in x by VentEntraceOffset.x times
 * the negated Facing value, then aims one unit further in that same x direction.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;


namespace HutongGames.PlayMaker
{
    public  class LeaveVent : VentAction<AimingComponent>
    {
        protected override void OnValidatedEnterVent()
        {
            var exit = (Vector2)_vent.transform.position;
            exit += _vent.Exit;
            exit.x += VentEntraceOffset.x * -(int) _vent.Facing;
            exit.y += VentEntraceOffset.y;
            
            _owner.PhysicsComponent.Teleport(exit, true);
            _component.AimAtTarget(exit + new Vector2((int) _vent.Facing * -1, 0), 0);
        }
    }
}
