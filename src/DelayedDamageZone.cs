/*
 * While an entity with an air component is inside, it uses air with this zone given as the source,
 * and it stops when the entity leaves.
 */
using UnityEngine;

public class DelayedDamageZone : EntityTrigger
{
    protected override void TriggerEntered(CoreEntity charComp)
    {
        if (charComp.HasAirComponent)
        {
            charComp.AirComponent.StartUsingAir(this);
        }
    }

    protected override void TriggerLeft(CoreEntity charComp)
    {
        if (charComp.HasAirComponent)
        {
            charComp.AirComponent.StopUsingAir(this);
        }
    }
}
