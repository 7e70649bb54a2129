/*
 * On entry, kills any entity that has a health component, using the physical damage type.
 */
using UnityEngine;

public class KillZone : EntityTrigger
{
    protected override void EntityEntered(CoreEntity entity)
    {
        base.EntityEntered(entity);

        if (entity.HasHealthComponent)
        {
            entity.HealthComponent.Kill(EDamageType.EDT_Physical);
        }
    }
}
