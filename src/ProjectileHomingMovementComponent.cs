/*
 * Steers a projectile toward an enemy entity. After TimeTilltargetLock it scores living entities
 * of other teams by a distance weight that favours targets ahead. It re-scores them every
 * TargetLockUpdateInterval and whenever the target dies. On each authority fixed step it moves by
 * _currentSpeed while bending that velocity and its rotation toward the target.
 */
using System.Collections;

using UnityEngine;

[RequireComponent(typeof(ZENMERENTransformView))]
public class ProjectileHomingMovementComponent : NetworkedProjectileSubComponent
{
    public float SpeedWhenHoming = 30f;
    public float SpeedBeforeTargetLock = 20f;
    public float Acceleration = 20f;
    
    public float TimeTilltargetLock = 0.5f;
    public float TargetLockUpdateInterval = 0.5f;
    
    public float RotationSpeed = 10f;
    public float RotationAcceleration = 10f;
    
    public float MaxDistanceForTargetlock = 15f;
    public float ForwardPriority = 2f;
    public float StickyTargetPriority = 2f;

    public bool IgnoreEnvironment = false;

    public bool UpdateTargetOnTargetDeath = true;

    public FXDescription OnTargetFoundFX = null;

    private CoreEntity _currentTargetLock = null;

    private Rigidbody2D rgbd2D;

    /// <summary>
    /// World-space velocity. It starts along the facing at SpeedBeforeTargetLock, and once homing
    /// it is clamped to SpeedWhenHoming.
    /// </summary>
    private Vector2 _currentSpeed = Vector2.zero;

    protected override void StartAuthority()
    {
        base.StartAuthority();

        _currentSpeed = transform.right * SpeedBeforeTargetLock;
        StartCoroutine(HandleTargetLockRoutine());
    }

    protected override void FixedUpdateAuthority()
    {
        base.FixedUpdateAuthority();

        if (rgbd2D)
        {
            rgbd2D.MovePosition(rgbd2D.position + _currentSpeed * Time.fixedDeltaTime);
        }
        else
        {
            // Move the Missile
            transform.position += (Vector3)_currentSpeed * Time.fixedDeltaTime;
        }

        // Without a lock the projectile keeps flying straight at its current velocity.
        if (!_currentTargetLock) return;

        Vector2 directionToTarget;
        // Aims at the target's SensePosition when it has an AimingComponent, otherwise at its
        // PivotPosition, as CalculateDistanceWeight also does.
        if (_currentTargetLock.HasAimingComponent)
        {
            directionToTarget = _currentTargetLock.AimingComponent.SensePosition - (Vector2)transform.position;
        }
        else
        {
            directionToTarget = _currentTargetLock.PivotPosition - (Vector2)transform.position;
        }
        
        directionToTarget.Normalize();

        // Rotate to face Target
        float rotZ = Mathf.Acos(directionToTarget.x) * Mathf.Rad2Deg * (directionToTarget.y < 0 ? -1 : 1);
        // rotZ is the direction's angle in degrees: acos of x gives 0 to 180 and the sign of y
        // picks the side, so (0,-1) gives -90. The Lerp closes a fraction fixedDeltaTime times
        // RotationSpeed of the gap each step.
        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(0, 0, rotZ), Time.fixedDeltaTime * RotationSpeed);

        // The velocity turns gradually: with Acceleration 20 and a 0.02 s step, 0.4 is added
        // toward the target each step before clamping to SpeedWhenHoming.
        _currentSpeed = Vector2.ClampMagnitude(_currentSpeed + Acceleration * Time.fixedDeltaTime * directionToTarget, SpeedWhenHoming);
    }

    private IEnumerator HandleTargetLockRoutine()
    {
        // Waits until the parent projectile is known, since the scoring reads its Owner's team.
        while (!_projectileSelf)
        {
            yield return null;
        }
        
        yield return new WaitForSeconds(TimeTilltargetLock);

        SetTargetLock(FindClosestSenseposition());
        
        // A non-positive interval leaves only the first lock. After that the target changes only
        // through the death callback.
        while (TargetLockUpdateInterval > 0)
        {
            yield return new WaitForSeconds(TargetLockUpdateInterval);

            SetTargetLock(FindClosestSenseposition());
        }
    }

    public void SetTargetLock(CoreEntity target)
    {
        if (target == _currentTargetLock)
        {
            return;
        }

        // The death subscription moves from the old target to the new one, so only the current
        // target's death triggers a new search.
        if (UpdateTargetOnTargetDeath)
        {
            if (_currentTargetLock)
            {
                _currentTargetLock.HealthComponent.OnDeathEvent -= UpdateTarget;
            }

            if (target)
            {
                target.HealthComponent.OnDeathEvent += UpdateTarget;
            }
        }
        _currentTargetLock = target;
        
        if (OnTargetFoundFX != null && OnTargetFoundFX.HasContent())
        {
            OnTargetFoundFX.SpawnFX(transform.position, transform.rotation);
        }
    }

    private void UpdateTarget(HealthComponent context, CoreEntity source, EDamageType killingDamageType)
    {
        SetTargetLock(FindClosestSenseposition());
    }

    /// <summary>
    /// Returns the CoreEntity with the highest weighted score, or null, if no valid target was found
    /// </summary>
    /// <returns></returns>
    public CoreEntity FindClosestSenseposition()
    {
        // The death callback can arrive after this component is destroyed, and a destroyed Unity
        // object tests false.
        if (!this) return null;

        // The current target's weight is divided by StickyTargetPriority, so with 2 a rival must
        // score under half its weight to take over. With no target, the bar is
        // MaxDistanceForTargetlock squared.
        float bestWeightedDistance = (_currentTargetLock ? 
            CalculateDistanceWeight(_currentTargetLock) / StickyTargetPriority : 
            MaxDistanceForTargetlock * MaxDistanceForTargetlock);

        // Keeps the current target as the starting choice only while it is still alive and has a
        // health component.
        CoreEntity optimal = CalculateDistanceWeight(_currentTargetLock) < float.MaxValue ? _currentTargetLock : null;
        
        foreach (var team in EnumValueCollections.ENTITY_TEAMS)
        {
            // Ignore entities of the owner's team
            if (team == _projectileSelf.Owner.EntityTeam)
                continue;

            // Ignore Environment
            if (team == EntityTeam.ET_TEAM_0_Environment)
                continue;

            GetBestTargetFromList(team, ref bestWeightedDistance, ref optimal);
        }

        // Environment entities are considered only when nothing is locked and IgnoreEnvironment is
        // off.
        if (!_currentTargetLock && !IgnoreEnvironment)
        {
            GetBestTargetFromList(EntityTeam.ET_TEAM_0_Environment, ref bestWeightedDistance, ref optimal);
        }

        return optimal;
    }

    public void GetBestTargetFromList(EntityTeam team, ref float weightedDistance, ref CoreEntity optimal)
    {
        foreach (var coreEntity in CoreEntity.All[team])
        {
            // Exclude all entities without healthcomponent
            if (!coreEntity.HasHealthComponent)
                continue;

            // Exclude all dead entities (they need to have a health component to be ignored here)
            if (coreEntity.HealthComponent.CurrentHealth <= 0)
                continue;

            // Calculate a weight that takes the forward cone into account
            float distanceWeight = CalculateDistanceWeight(coreEntity);

            if (distanceWeight < weightedDistance)
            {
                weightedDistance = distanceWeight;
                optimal = coreEntity;
            }

        }
    }

    public float CalculateDistanceWeight(CoreEntity entity)
    {
        // If the entity is null, consider it extremely distant
        if (!entity || !entity.HasHealthComponent || entity.HealthComponent.CurrentHealth <= 0)
        {
            return float.MaxValue;
        }

        Vector2 directionToTarget;
        if (entity.HasAimingComponent)
        {
            directionToTarget = entity.AimingComponent.SensePosition - (Vector2)transform.position;
        }
        else
        {
            directionToTarget = entity.PivotPosition - (Vector2)transform.position;
        }
        
        float angle = Vector2.Angle(directionToTarget.normalized, transform.right); // Calculate the angle between the directionToTarget and the projectile's forward direction

        // Squared distance is divided by a factor that goes from ForwardPriority straight ahead
        // down to 1 directly behind. With ForwardPriority 2, a target 4 units ahead weighs 16/2 =
        // 8, at 90 degrees about 10.7, and behind 16.
        return directionToTarget.sqrMagnitude / Mathf.Lerp(ForwardPriority, 1f, angle / 180f);
    }

    /// <summary>
    /// Removes the death subscription so a dying target does not call back into this destroyed
    /// component.
    /// </summary>
    protected void OnDestroy()
    {
        if (_currentTargetLock)
        {
            _currentTargetLock.HealthComponent.OnDeathEvent -= UpdateTarget;
        }
    }
}
