/*
 * Spawns child projectiles when the parent projectile impacts. Networked prefabs are created by
 * the owner's local client; prefabs without a PhotonView come from a pool built in Awake. The
 * impact handler picks a spawn position and base angle, checks that the hit layer or target
 * matches the enabled flags, and calls SpawnProjectile once per child with an alternating random
 * spread. SpawnProjectile creates or reuses a projectile, can copy this entity's team and facing,
 * sets the owner, activates it, and can register the struck entity so the child skips it.
 */
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;

public class SpawnProjectilesOnImpact : ProjectileSubComponent
{
    public bool PassEntityTeam;

    public bool OnImpactWithEntity = true;
    
    public bool OnImpactWithEnvironment = true;

    public bool OverrideLayer = true;

    public int AmountOfProjectiles = 5;

    public ProjectileComponent ProjectilePrefab;

    public float SpreadAngle;

    public float InheritedVelocityMultiplier = 0.3f;
    
    [Header("Physics projectiles")]
    [SerializeField]
    protected float _minVelocity = 10;
    [SerializeField]
    protected float _maxVelocity = 15;
    [SerializeField]
    protected Vector2 _velocityDirectionalMultiplier = Vector2.one;
    
    [Header("Spawn position settings")] 
    public SpawnPositionMethodEnum SpawnPositionMethod;
    public float RelativeSpawnOffset;
    public SpawnRotationMethodEnum SpawnRotationMethod;
    [Space]
    public bool PassOnHitEntities = true;

    protected List<ProjectileComponent> _spawnedSubProjectiles = new List<ProjectileComponent>();

    protected override void Awake()
    {
        base.Awake();

        // The pool is filled only when the parent is not networked; SpawnProjectile draws from it
        // for prefabs without a PhotonView.
        if (!_isNetworkedProjectile)
        {
            InstantiateSubProjectiles();
        }

        _projectileSelf.OnImpact += (impactedProxy, impactSource, impactPos, impactNormal, surfaceType, hitLayer) =>
        {
            Vector2 projectilePosition;

            switch (SpawnPositionMethod)
            {
                case SpawnPositionMethodEnum.Impact:
                    // The offset runs along the surface normal, so a positive RelativeSpawnOffset
                    // moves the spawn point off the surface.
                    projectilePosition = impactPos + impactNormal * RelativeSpawnOffset;
                    break;
                default:
                    projectilePosition = transform.position;
                    if (GetComponent<PhysicsComponent>())
                    {
                        // The offset scales the velocity vector rather than a unit direction, so
                        // the distance grows with speed; velocity (10,0) with offset 0.1 spawns 1
                        // unit ahead.
                        projectilePosition += GetComponent<PhysicsComponent>().GetVelocity() * RelativeSpawnOffset;
                    }
                    else
                    {
                        projectilePosition += (Vector2)transform.right * RelativeSpawnOffset;
                    }
                    break;
            }

            float angle = 0.0f;
            StartingFacingDirection newAimingDirection = StartingFacingDirection.Left;
            
            switch (SpawnRotationMethod)
            {
                case SpawnRotationMethodEnum.Impact:
                    angle = Mathf.Acos(impactNormal.x) * Mathf.Rad2Deg * (impactNormal.y < 0.0f ? -1 : 1);
                    break;
                case SpawnRotationMethodEnum.Transform:
                    if (GetComponent<PhysicsComponent>())
                    {
                        // impactNormal is replaced by the travel direction here, which also
                        // changes the normal that SpawnProjectile uses for inherited velocity.
                        impactNormal = GetComponent<PhysicsComponent>().GetVelocity().normalized;
                        angle = Mathf.Acos(impactNormal.x) * Mathf.Rad2Deg * (impactNormal.y < 0.0f ? -1 : 1);
                    }
                    else
                    {
                        angle = Mathf.Acos(transform.right.x) * Mathf.Rad2Deg * (transform.right.y < 0.0f ? -1 : 1);   
                    }
                    break;
                case SpawnRotationMethodEnum.FacingDirection:
                    if (GetComponent<PhysicsComponent>())
                    {
                        impactNormal = GetComponent<PhysicsComponent>().GetVelocity().normalized;
                        // This mode keeps the angle at zero and only sets the facing passed to the
                        // children; the direction stays Left without a physics component.
                        newAimingDirection = impactNormal.x < 0.0f ? StartingFacingDirection.Left : StartingFacingDirection.Right;
                    }
                    break;
            }

            // && binds tighter than ||, so this spawns for a wall or platform hit when
            // OnImpactWithEnvironment is set, or for any entity hit when OnImpactWithEntity is
            // set.
            if ((hitLayer == PhysicsDefines.ImpassableLayer || hitLayer == PhysicsDefines.TwoWayPassableLayer) &&
                OnImpactWithEnvironment || impactedProxy && OnImpactWithEntity)
            {
                for (int i = 0; i < AmountOfProjectiles; i++)
                {
                    var rand = Random.Range(0.0f, 1.0f);
                    if (i % 2 == 0)
                    {
                        rand = -rand;
                    }

                    // Each child lies within half of SpreadAngle of the base angle, on alternating
                    // sides; a 30-degree spread allows up to ±15 degrees.
                    Quaternion spreadAngle = Quaternion.Euler(0.0f, 0.0f, angle + rand * (SpreadAngle / 2.0f));
                    SpawnProjectile(projectilePosition, spreadAngle, impactNormal, impactedProxy?.HealthComponent.CoreEntity, newAimingDirection);
                }
            }
        };
    }

    private void InstantiateSubProjectiles()
    {
        for (int i = 0; i < AmountOfProjectiles; i++)
        {
            if (ProjectilePrefab != null)
            {
                // The pooled copies are created without a parent, so they do not follow this
                // projectile's transform.
                GameObject clone = Instantiate(ProjectilePrefab.gameObject);
                ProjectileComponent proja = clone.GetComponent<ProjectileComponent>();
                proja.Pooled = true;
                _spawnedSubProjectiles.Add(proja);
                clone.SetActive(false);
            }
        }
    }

    protected void SpawnProjectile(Vector2 position, Quaternion angle, Vector2 normal, CoreEntity hitEntity, StartingFacingDirection direction)
    {
        ProjectileComponent newProjectile = null;
        
        Vector2 dir = angle * Vector2.right;

        if (ProjectilePrefab != null)
        {
            bool isNetworkedProjectile = ProjectilePrefab.GetComponent<PhotonView>() != null;
            if (isNetworkedProjectile && Owner && Owner.IsLocal)
            {
                // physicsprojectiles have a manual launch function, they don't like photon view synced position
                if (ProjectilePrefab.GetComponent<PhysicsProjectileComponent>())
                {
                    newProjectile = GGWPUNUtility.PUNInstantiate(ProjectilePrefab, position, Quaternion.identity);
                    // The random speed is multiplied per axis by _velocityDirectionalMultiplier;
                    // direction (1,0), speed 12 and multiplier (1,0.5) give (12,0).
                    Vector2 velocity = dir * (Random.Range(_minVelocity,_maxVelocity) * _velocityDirectionalMultiplier);
                    if (GetComponent<PhysicsComponent>())
                    {
                        Vector2 inheritedVelocity = GetComponent<PhysicsComponent>().GetVelocity();
                        // Rotating the normal by -90 degrees gives the surface tangent, and only
                        // the parent's velocity along it is added, scaled by
                        // InheritedVelocityMultiplier. Example: normal (0,1), parent velocity
                        // (10,-5) and multiplier 0.3 add (3,0).
                        Vector2 normalInverted = new Vector2(normal.y, -normal.x);
                        velocity += Vector2.Dot(inheritedVelocity, normalInverted) * normalInverted * InheritedVelocityMultiplier;
                    }

                    newProjectile.GetComponent<PhysicsProjectileComponent>().Launch(position, velocity);
                }
                else
                {
                    newProjectile = GGWPUNUtility.PUNInstantiate(ProjectilePrefab, position, angle);
                    // Prefabs already on ProjectileAllLayer keep that layer; the others move to
                    // the owner's team projectile layer.
                    if (OverrideLayer && newProjectile.gameObject.layer != PhysicsDefines.ProjectileAllLayer)
                    {
                        newProjectile.gameObject.layer = 
                            PhysicsDefines.GetTeamProjectileLayer(Owner.EntityTeam);
                    }
                }
            }
            else if(isNetworkedProjectile == false)
            {
                // This takes the first inactive pooled copy; when every copy is active, nothing
                // spawns for this call.
                newProjectile = _spawnedSubProjectiles.FirstOrDefault(projectileComponent => projectileComponent != null && !projectileComponent.gameObject.activeInHierarchy);

                if (newProjectile)
                {
                    if (dir.x < 0.0f && newProjectile)
                    {
                        newProjectile.transform.localScale.Scale(new Vector3(-1,1,1));
                    }

                    newProjectile.transform.position = position;
                    newProjectile.transform.rotation = angle;
                    newProjectile.ResetForReuse();
                }
            }
        }

        // newProjectile is still null here when there is no prefab, when a networked prefab's
        // owner is not local, or when the pool has no free copy.
        if (newProjectile == null)
        {
            return;
        }

        if (PassEntityTeam)
        {
            // The team comes from a CoreEntity on this same object, not from Owner.
            CoreEntity parentEntity = GetComponent<CoreEntity>();
            CoreEntity newEntity = newProjectile.GetComponent<CoreEntity>();
            if (parentEntity != null && newEntity != null)
            {
                newEntity.ChangeTeam(parentEntity.EntityTeam);
                if (newEntity.HasAimingComponent)
                {
                    newEntity.AimingComponent.SetStartFacingDirection(direction);
                }
            }
        }

        newProjectile?.SetOwner(Owner, Weapon);

        if (!newProjectile.gameObject.activeInHierarchy)
        {
            newProjectile.gameObject.SetActive(true);
        }

        // Registering the hit entity also switches each child's collision collider to a trigger.
        if (PassOnHitEntities)
        {
            // pass the entity we just hit on to the sub-projectiles so they don't hit it again
            if (hitEntity)
            {
                foreach (var rbComp in newProjectile.GetComponentsInChildren<RigidbodyCollisionComponent>())
                {
                    rbComp.RegisterHitEntity(hitEntity);
                }

                foreach (var epccComp in newProjectile.GetComponentsInChildren<EntityPhysicsCollisionProjectileComponent>())
                {
                    epccComp.RegisterHitEntity(hitEntity);
                }
            }
        }
    }
}
