/*
 * Handles entities that fall into a pit. An entity with an owner takes DamageOnTeleport and, if it
 * survives, is teleported to the target position. An entity with no owner is killed if it has
 * health, or is otherwise destroyed across the network.
 */
using UnityEngine;

public class PitfallVolume : EntityTrigger
{
    [Header("Pitfall Damage")]
    public DamageDescription DamageOnTeleport = new DamageDescription();
    [SerializeField][HideInInspector] protected Vector2 _teleportTargetPosition;
    /// <summary>
    /// The target is stored as an offset from the transform, so moving the volume moves the target
    /// with it.
    /// </summary>
    public Vector2 TeleportTargetposition
    {
        get
        {
            return ((Vector2)transform.position + _teleportTargetPosition);
        }
        set
        {
            _teleportTargetPosition = (value - (Vector2)transform.position);
        }
    }

    protected override void EntityEntered(CoreEntity entity)
    {
        base.EntityEntered(entity);

        if (entity.HasOwner)
        {
            if (entity.HasHealthComponent)
            {
                DamageOnTeleport.Hit(entity, null);

                // An entity that the damage has killed is not teleported.
                if (entity.HealthComponent.CurrentHealth <= 0)
                {
                    return;
                }
            }

            if (entity.HasPhysicsComponent)
            {
                entity.PhysicsComponent.Teleport(TeleportTargetposition, true);
            }
        }
        else
        {
            if (entity.HasHealthComponent)
            {
                entity.HealthComponent.Kill(EDamageType.EDT_Physical);
            }
            else
            {
                entity.NetworkedDestroy();
            }
        }
    }

}
