/*
 * Damages entities inside the trigger, either again every DamageInterval seconds for as long as
 * they stay or just once per entity in once-only mode. TriggerEntered hits straight away, and
 * DamageEntity then stores the next hit time in _timers. Update checks those times each frame and
 * hits again when one has passed. TriggerLeft drops the timer. In once-only mode no timer is kept,
 * and _previouslyHitEntities blocks re-hits until the entity is destroyed. The push direction of
 * every hit comes from DamageZoneDirection and DamageZoneDirectionValue.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DamageZone : EntityTrigger
{
    public DamageDescription Damage;
    /// <summary>
    /// Used only in once-only mode, so that leaving and re-entering does not hit again.
    /// </summary>
    protected List<CoreEntity> _previouslyHitEntities = new List<CoreEntity>();

    public DamageZoneDirection DamageZoneDirection = DamageZoneDirection.InDirection;
    [HideInInspector]
    public Vector2 DamageZoneDirectionValue = Vector2.zero;

    [SerializeField] protected float DamageInterval = 0.2f;
    [SerializeField] protected bool _onlyOnce = false;

    [Header("FX")]
    public FXDescription OnDamageFX;

    /// <summary>
    /// Holds the time of each entity's next hit; an entity is in it only while it is inside and
    /// repeated damage applies.
    /// </summary>
    protected Dictionary<CoreEntity, float> _timers = new Dictionary<CoreEntity, float>();

    private void Update()
    {
        // The keys are copied first because DamageEntity rewrites entries of _timers inside this
        // loop.
        foreach (CoreEntity entity in _timers.Keys.ToList())
        {
            // A key can be removed after the snapshot is taken, so it is checked again before use.
            if (_timers.ContainsKey(entity))
            {
                if (_timers[entity] <= Time.time)
                {
                    DamageEntity(entity);
                }
            }
        }
    }

    protected override void TriggerEntered(CoreEntity entity)
    {
        base.TriggerEntered(entity);

        if (!_timers.ContainsKey(entity))
        {
            // In once-only mode DamageEntity starts no timer, so the entity is hit only once.
            if (_onlyOnce)
            {
                if (!_previouslyHitEntities.Contains(entity))
                {
                    _previouslyHitEntities.Add(entity);
                    DamageEntity(entity);
                    // The entity stays in the hit list until it is destroyed, so the handler is
                    // needed to remove it then.
                    entity.OnEntityDestroy += RemoveEntityFromHitList;
                }
            }
            else
            {
                DamageEntity(entity);
                // A destroyed entity is treated as leaving, which drops its timer.
                entity.OnEntityDestroy += TriggerLeft;
            }
        }
    }

    protected void RemoveEntityFromHitList(CoreEntity entity)
    {
        if (_timers.ContainsKey(entity))
        {
            _timers.Remove(entity);
        }

        _previouslyHitEntities.Remove(entity);
        entity.OnEntityDestroy -= RemoveEntityFromHitList;
    }

    protected override void TriggerLeft(CoreEntity entity)
    {
        base.TriggerLeft(entity);

        if (_timers.ContainsKey(entity))
        {
            _timers.Remove(entity);
            entity.OnEntityDestroy -= TriggerLeft;
        }
    }

    private void DamageEntity(CoreEntity entity)
    {
        Vector2 direction = Vector2.zero;
        // Unity objects that have been destroyed compare as false, so dead entities are skipped.
        if (!entity)
        {
            return;
        }

        switch (DamageZoneDirection)
        {
            case DamageZoneDirection.AwayFromPoint:
                // With the zone at (0,0), a value of (1,0) and the entity at (3,4), this is (2,4)
                // normalized, about (0.45,0.89).
                direction = (entity.transform.position - ((Vector3)DamageZoneDirectionValue + transform.position)).normalized;
                break;
            case DamageZoneDirection.TowardsPoint:
                direction = (((Vector3)DamageZoneDirectionValue + transform.position) - entity.transform.position).normalized;
                break;
            case DamageZoneDirection.InDirection:
                direction = DamageZoneDirectionValue.normalized;
                break;
        }

        Damage.Hit(entity, null, direction);

        OnDamageFX?.SpawnFX(entity.HasAimingComponent ? entity.AimingComponent.SensePosition : (Vector2)entity.transform.position, Quaternion.identity, null);

        if (!_onlyOnce)
        {
            // With an interval of 0.2 and a hit at time 10, Update hits again on the first frame
            // at or after 10.2.
            _timers[entity] = Time.time + DamageInterval;
        }
    }
}
