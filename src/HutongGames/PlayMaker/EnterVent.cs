/*
 * Teleports the entity to the vent position plus Entry, shifted in x by VentEntraceOffset.x times
 * the negated Facing value, then aims at the unshifted entry point.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;


namespace HutongGames.PlayMaker
{
    public  class EnterVent : VentAction<AimingComponent>
    {
        protected override void OnValidatedEnterVent()
        {
            var enter = (Vector2)_vent.transform.position;
            enter += _vent.Entry;
            enter.x += VentEntraceOffset.x * -(int) _vent.Facing;
            enter.y += VentEntraceOffset.y;
            _owner.PhysicsComponent.Teleport(enter, true);
            _component.AimAtTarget((Vector2)_vent.transform.position + _vent.Entry, 0);
        }
    }
}
