/*
 * Turns 2D physics contacts on a projectile into impact calls on every ProjectileComponent in its
 * parent chain. Awake decides whether the collider is a trigger, and SetOwner moves the object
 * onto a team projectile layer. Trigger and collision callbacks each resolve a contact point and
 * normal, then HandleCollision filters the hit. The per-object sets drop duplicate callbacks and
 * are emptied by a coroutine after the physics step and the frame end. The entity set lasts until
 * ResetForReuse, so each entity is hit only once unless multihits are allowed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class RigidbodyCollisionComponent : ProjectileSubComponent
{
    [Header("Impact Filter")]
    public bool ImpactWithEnvironment = true;
    public bool ImpactWithEntities = true;
    [Header("Piercing hit settings")]
    public bool PenetratingHitCanMultihitEntity;

    protected bool _isNetworked;
    protected HashSet<CoreEntity> _hitEntities = new HashSet<CoreEntity>();
    protected HashSet<GameObject> _hitEntitiesCollision = new HashSet<GameObject>();
    protected HashSet<GameObject> _hitEntitiesTrigger = new HashSet<GameObject>();
    
    private static RaycastHit2D[] Hit_Cache = new RaycastHit2D[32];

    protected override void Awake()
    {
        base.Awake();

        ProjectileDestroyComponent destroyComponent = GetComponentInParent<ProjectileDestroyComponent>();
        if (ImpactWithEntities)
        {
            // The collider stays solid only when the destroy component ends the projectile on its
            // first hit; without a destroy component it becomes a trigger.
            GetComponentInParent<Collider2D>().isTrigger = destroyComponent ? (destroyComponent.DestroyAfterPenetratingHits != 1) : true;
        }
        // When both filters are on, this assignment runs last, so the wall-hit setting decides.
        if (ImpactWithEnvironment)
        {
            GetComponentInParent<Collider2D>().isTrigger = destroyComponent ? (destroyComponent.DestroyAfterWallHits != 1) : true;
        }

    }

    public override void SetOwner(CoreEntity newOwner, Weapon weapon)
    {
        base.SetOwner(newOwner, weapon);
        if (ImpactWithEntities)
        {
            // A weapon that can hit allies puts the projectile on the environment team's
            // projectile layer; otherwise the owner's team layer is used.
            if (weapon as ProjectileWeapon && (weapon as ProjectileWeapon).CanHitAllies)
            {
                gameObject.layer = PhysicsDefines.GetTeamProjectileLayer(EntityTeam.ET_TEAM_0_Environment);
            }   
            else if(newOwner)
            {
                gameObject.layer = PhysicsDefines.GetTeamProjectileLayer(newOwner.EntityTeam);
            }
        }
    }

    public void RegisterHitEntity(CoreEntity hitEntity)
    {
        _hitEntities.Add(hitEntity);
        // Switching to a trigger lets the projectile pass through instead of colliding physically
        // after an entity is registered.
        GetComponentInParent<Collider2D>().isTrigger = true;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision == null || _hitEntitiesTrigger.Contains(collision.gameObject) || collision.gameObject.layer == PhysicsDefines.WaterLayer)
        {
            return;
        }

        _hitEntitiesTrigger.Add(collision.gameObject);
        CoroutineAssistant.AssistCoroutine(WaitUntilEndOfFrameToGoStale());

        // These are fallbacks for when no cast result matches the struck rigidbody: the
        // projectile's own position, and a normal facing back along its heading.
        Vector2 normal = -transform.right;
        Vector2 impactPoint = transform.position;

        // The cast uses a zero direction and the shared 32-entry buffer to list bodies touching
        // the projectile, so the real contact point on the struck body can be found.
        int count = GetComponent<Rigidbody2D>().Cast(Vector2.zero, Hit_Cache);

        for (int i = 0; i < count; i++)
        {
            if (Hit_Cache[i].rigidbody == collision.attachedRigidbody)
            {
                impactPoint = Hit_Cache[i].point;
                normal = Hit_Cache[i].normal;
                break;
            }
        }

        HandleCollision(collision, impactPoint, normal);
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (_hitEntitiesCollision.Contains(collision.gameObject)  || collision.gameObject.layer == PhysicsDefines.WaterLayer)
        {
            return;
        }

        _hitEntitiesCollision.Add(collision.gameObject);
        CoroutineAssistant.AssistCoroutine(WaitUntilEndOfFrameToGoStale());

        var impactPoint = collision.GetContact(0).point;
        var normal = collision.GetContact(0).normal;

        HandleCollision(collision.collider, impactPoint, normal);
    }

    private void HandleCollision(Collider2D collider, Vector2 impactPoint, Vector2 impactNormal)
    {
        int layer = collider.gameObject.layer;

        HealthComponentProxy healthComponentProxy = collider.GetComponent<HealthComponentProxy>();

        if (healthComponentProxy)
        {
            if (!PenetratingHitCanMultihitEntity)
            {
                CoreEntity entity = healthComponentProxy.HealthComponent.CoreEntity;
                if (_hitEntities.Contains(entity))
                {
                    return;
                }
                _hitEntities.Add(entity);
            }
            // Non-penetrable targets are reported with the impassable layer instead of the
            // collider's own layer.
            if (healthComponentProxy.CanBePenetrated == false)
            {
                layer = PhysicsDefines.ImpassableLayer;
            }
            
        }

        FXSurface surface = collider.GetComponent<FXSurface>();
        
        if (_isNetworked)
        {
            if (!DamageDescription.IsValidHit(healthComponentProxy, 
                _projectileSelf.Owner ? _projectileSelf.Owner.photonView : GetComponent<Photon.Pun.PhotonView>()))
            {
                return;
            }
        }
        
        // A hit with a health proxy needs ImpactWithEntities, and anything without one counts as
        // environment and needs ImpactWithEnvironment.
        bool canHitOrIsEnvironment = (healthComponentProxy && ImpactWithEntities) || 
                                     (healthComponentProxy == null && ImpactWithEnvironment);
        
        if (canHitOrIsEnvironment)
        {
            foreach (var pc in _projectileCollection)
            {
                pc.DoOnImpact(healthComponentProxy, _projectileSelf, impactPoint, impactNormal, layer, surface);
            }
        }
    }

    protected IEnumerator WaitUntilEndOfFrameToGoStale()
    {
        // The sets stay filled through the next physics step and the end of the frame, which
        // covers repeated callbacks within that step.
        yield return new WaitForFixedUpdate();
        yield return new WaitForEndOfFrame();

        _hitEntitiesCollision.Clear();
        _hitEntitiesTrigger.Clear();
    }

    public override void ResetForReuse()
    {
        base.ResetForReuse();
        
        _hitEntities.Clear();
        _hitEntitiesCollision.Clear();
        _hitEntitiesTrigger.Clear();
    }
}
