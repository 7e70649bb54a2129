/*
 * Spawns each configured death object when the entity dies. It subscribes to the health
 * component's death event in PreStartClient and pregenerates the pieces there. On death, it passes
 * the entity's transform, its current velocity and any explosion knockback to every description.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(HealthComponent))]
public class SpawnObjectOnDeath : EntitySubComponent
{
    [Header("Object instantiation settings", order = 1)]
    public List<DeathObjectDescription> ObjectsToSpawnOnDeath = new List<DeathObjectDescription>();
    
    protected override void PreStartClient()
    {
        base.PreStartClient();

        if (!HasHealthComponent)
        {
            return;
        }
        
        HealthComponent.OnDeathEvent += OnDeath;
            
        foreach (DeathObjectDescription spawnerDescription in ObjectsToSpawnOnDeath)
        {
            spawnerDescription.PregeneratePieces();
        }
    }

    void OnDeath(HealthComponent context, CoreEntity source, EDamageType killingDamageType)
    {
        float explosionKnockbackToAdd = 0;
        Vector2 velocityToApply = Vector2.zero;
        
        // Takes the knockback from an ExplodeOnDeath component on the same object, so the spawned
        // pieces can share the explosion's push; without one the knockback stays 0.
        if (GetComponent<ExplodeOnDeath>())
        {
            explosionKnockbackToAdd = GetComponent<ExplodeOnDeath>()._explosion.Damage.KnockbackPower;
        }

        if (HasPhysicsComponent)
        {
            velocityToApply = PhysicsComponent.GetVelocity();
        }
        
        foreach (DeathObjectDescription spawnerDescription in ObjectsToSpawnOnDeath)
        {
            // A null entry ends the loop, so no entries after it are spawned.
            if (spawnerDescription == null)
            {
                return;
            }
            
            spawnerDescription.SpawnObjects(transform, velocityToApply, explosionKnockbackToAdd);
        }
    }
    
    void OnDestroy()
    {
        if (HasHealthComponent)
        {
            HealthComponent.OnDeathEvent -= OnDeath;
        }
    }
}
