/*
 * Turns PhysicsComponent collision events into projectile impacts. Landing, wall and ceiling
 * events each route to CollideWithEnvironment with the matching Impact flag. That method calls
 * DoOnImpact on every projectile in _projectileCollection when the hit is an entity proxy with
 * ImpactOnEntity set, or when the flag allows an environment impact. SetOwner picks the physics
 * layer from ImpactOnEntity, the weapon's ally setting and the owner's team. It also makes the
 * collider a trigger unless a destroy component allows exactly one penetrating hit.
 * _registeredDelegates decides whether Awake and ForceAwake subscribe to the physics events.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(PhysicsComponent))]
[RequireComponent(typeof(ProjectileComponent))]
public class EntityPhysicsCollisionProjectileComponent : ProjectileSubComponent
{
    [Header("Collide states")]
    public bool ImpactOnEntity = true;
    public bool ImpactOnWallCollision = true;
    public bool ImpactOnCeilingCollision = true;
    public bool ImpactOnLanding = true;

    [Header ("Piercing hit settings")]
    public bool PenetratingHitCanMultihitEntity;
    /// <summary>
    /// Entities already impacted. Repeated impacts on the same entity are blocked unless
    /// PenetratingHitCanMultihitEntity is set.
    /// </summary>
    protected HashSet<CoreEntity> _hitEntities = new HashSet<CoreEntity>();

    protected bool _registeredDelegates;
    protected PhysicsComponent _physicsComponent;


    protected override void Awake()
    {
        base.Awake();
        _physicsComponent = GetComponent<PhysicsComponent>();
        if (_physicsComponent && !_registeredDelegates)
        {
            _physicsComponent.OnLanded += (hitCollider, collisionNormal, velocity, impactPos) => { CollideWithEnvironment(hitCollider, collisionNormal, ImpactOnLanding, impactPos); };
            _physicsComponent.OnHitWall += (hitCollider, collisionNormal, velocity, impactPos) => { CollideWithEnvironment(hitCollider, collisionNormal, ImpactOnWallCollision, impactPos); };
            _physicsComponent.OnHitCeiling += (hitCollider, collisionNormal, velocity, impactPos) => { CollideWithEnvironment(hitCollider, collisionNormal, ImpactOnCeilingCollision, impactPos); };
            _registeredDelegates = true;
        }
    }

    public override void SetOwner(CoreEntity newOwner, Weapon weapon)
    {
        // A missing owner or weapon leaves the layer and collider untouched.
        if(newOwner == null || weapon == null)
        {
            return;
        }
        base.SetOwner(newOwner, weapon);
        if (ImpactOnEntity)
        {
            // Ally-hitting weapons use the environment team's projectile layer instead of the
            // owner's team layer.
            if ((weapon as ProjectileWeapon) != null && ((ProjectileWeapon)weapon).CanHitAllies)
            {
                gameObject.layer = PhysicsDefines.GetTeamProjectileLayer(EntityTeam.ET_TEAM_0_Environment);
            }
            else
            {
                gameObject.layer = PhysicsDefines.GetTeamProjectileLayer(Owner.EntityTeam);
            }
        }
        else
        {
            gameObject.layer = PhysicsDefines.PhysicsObjectLayer;
        }
        if (_physicsComponent)
        {
            _physicsComponent.UpdateLayermasks();
        }

        var collider = GetComponentInParent<Collider2D>();
        if (collider)
        {
            var projectileDestroyComponent = GetComponentInParent<ProjectileDestroyComponent>();
            // Without a destroy component the collider is always a trigger. With one, it is solid
            // only when DestroyAfterPenetratingHits is 1.
            collider.isTrigger = projectileDestroyComponent
                ? projectileDestroyComponent.DestroyAfterPenetratingHits != 1 
                : true;
        }
    }

    private void CollideWithEnvironment(Collider2D hitCollider, Vector2 collisionNormal, bool canImpactAgainstEnvironment, Vector2 impactPos)
    {
        var hitProxy = hitCollider?.GetComponent<HealthComponentProxy>();
        if (ImpactOnEntity && hitProxy && !PenetratingHitCanMultihitEntity)
        {            
            var health = hitProxy.HealthComponent;
            CoreEntity entity = health.CoreEntity;
            // HashSet.Add returns false for an entity already hit, so later contacts with it are
            // dropped.
            if (!_hitEntities.Add(entity))
            {
                return;
            }
        }
        // An entity hit goes ahead even when the environment flag is false; a hit on anything else
        // needs the flag.
        if ((ImpactOnEntity && hitProxy) || canImpactAgainstEnvironment)
        {            
            foreach (var projectile in _projectileCollection)
            {
                // A null collider passes a null proxy and surface, and layer -1.
                projectile.DoOnImpact(
                    hitCollider?.GetComponent<HealthComponentProxy>(),
                    _projectileSelf,
                    impactPos,
                    collisionNormal,
                    hitCollider ? hitCollider.gameObject.layer : -1,
                    hitCollider?.GetComponent<FXSurface>());
            }
        }
    }
    /// <summary>
    /// Lets other code mark an entity as already hit so CollideWithEnvironment skips it.
    /// </summary>
    public void RegisterHitEntity(CoreEntity hitEntity)
    {
        _hitEntities.Add(hitEntity);
    }

    public override void ResetForReuse()
    {
        base.ResetForReuse();
        _hitEntities.Clear();
        // Clearing the flag lets ForceAwake subscribe again when the projectile is reused.
        _registeredDelegates = false;
    }
    public override void ForceAwake()
    {
        base.ForceAwake();
        if (_physicsComponent && !_registeredDelegates)
        {
            _physicsComponent.OnLanded += (hitCollider, collisionNormal, velocity, impactPos) => { CollideWithEnvironment(hitCollider, collisionNormal, ImpactOnLanding, impactPos); };
            _physicsComponent.OnHitWall += (hitCollider, collisionNormal, velocity, impactPos) => { CollideWithEnvironment(hitCollider, collisionNormal, ImpactOnWallCollision, impactPos); };
            _physicsComponent.OnHitCeiling += (hitCollider, collisionNormal, velocity, impactPos) => { CollideWithEnvironment(hitCollider, collisionNormal, ImpactOnCeilingCollision, impactPos); };
            _registeredDelegates = true;
        }
    }
}
