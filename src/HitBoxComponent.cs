/*
 * Handles hit detection for a projectile. Trigger or collision callbacks find a contact point and
 * normal, filter out repeat entity hits, deal ImpactDamage and then raise the projectile's impact.
 * This component also listens to that impact to set off an optional explosion. Damage is scaled by
 * lifetime on each hit and then permanently reduced by PenetratingDamageFalloff. _isStale lets
 * only one contact through per frame: the first callback clears it, and a coroutine sets it again
 * at the end of the frame.
 */
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(ProjectileComponent))]
public class HitBoxComponent : MonoBehaviour
{
    [Header("Damage information")]
    public DamageDescription ImpactDamage;
    public float PenetratingDamageFalloff = 0.5f;
    public float MaxLifeTimeEfficiencyMultiplier = 1.0f;
    public bool PenetratingHitCanMultihitEntity;

    [Header("Explosion information")]
    public bool HasExplosion;
    public ExplosionDescription Explosion;

    protected bool _isNetworked;
    protected ProjectileComponent _projectile;
    protected HashSet<CoreEntity> _hitEntities = new HashSet<CoreEntity>();
    protected void Awake()
    {
        _projectile = GetComponent<ProjectileComponent>();
        _isNetworked = (_projectile as NetworkedProjectileComponent) != null;
        var destroyComponent = GetComponent<ProjectileDestroyComponent>();
        var collider = GetComponent<Collider2D>();
        // The collider is a trigger when there is no destroy component or it allows more than one
        // penetrating hit. Otherwise it is solid, so OnCollisionEnter2D reports the hits.
        collider.isTrigger = destroyComponent ? destroyComponent.DestroyAfterPenetratingHits > 1 : true;
    }
    protected void Start()
    {
        _projectile.OnImpact += OnImpact;
    }

    protected bool _isStale = true;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (!_isStale)
        {
            return;
        }
        _isStale = false;
        StartCoroutine(WaitUntilEndOfFrameToGoStale());
        // Fallback contact is the object's position, with a normal opposite its right axis. It is
        // used when the cast finds no hit on the collider's rigidbody.
        Vector2 contactPoint = transform.position;
        Vector2 contactNormal = -transform.right;
        // Results go into the shared static Hit_Cache, and at most 32 are read.
        int totalHits = GetComponent<Rigidbody2D>().Cast(Vector2.zero, Hit_Cache);
        for (int i = 0; i < totalHits; i++)
        {
            // Matching by rigidbody picks the cast hit that belongs to the collider that fired the
            // trigger.
            if (Hit_Cache[i].rigidbody == collision.attachedRigidbody)
            {
                contactPoint = Hit_Cache[i].point;
                contactNormal = Hit_Cache[i].normal;
                break;
            }
        }
        HandleCollision(collision, contactPoint, contactNormal);
    }
    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (!_isStale)
        {
            return;
        }
        _isStale = false;
        StartCoroutine(WaitUntilEndOfFrameToGoStale());
        Vector2 contactPoint = collision.GetContact(0).point;
        Vector2 contactNormal = collision.GetContact(0).normal;
        HandleCollision(collision.collider, contactPoint, contactNormal);
    }
    private void HandleCollision(Collider2D collider, Vector2 impactPoint, Vector2 impactNormal)
    {
        int layer = collider.gameObject.layer;
        var impactedProxy = collider.GetComponent<HealthComponentProxy>();
        if (impactedProxy)
        {
            if (!PenetratingHitCanMultihitEntity)
            {
                var health = impactedProxy.HealthComponent;
                CoreEntity entity = health.CoreEntity;
                if (_hitEntities.Contains(entity))
                {
                    //Adding return to not allow multi-hit.
                    return;
                }
                _hitEntities.Add(entity);
            }
            // A proxy that cannot be penetrated reports the impassable layer instead of its own.
            if (!impactedProxy.CanBePenetrated)
            {
                layer = PhysicsDefines.ImpassableLayer;
            }
        }
        var surface = collider.GetComponent<FXSurface>();
        DoImpact(impactedProxy, impactPoint, impactNormal, layer, surface);
    }
    private void DoImpact(HealthComponentProxy hitProxy, Vector2 impactPoint, Vector2 impactNormal, int layer, FXSurface surface)
    {
        float previousDamage = ImpactDamage.Damage;
        float previousKnockback = ImpactDamage.KnockbackPower;
        if (MaxLifeTimeEfficiencyMultiplier != 1)
        {
            // Lerps from the full value at lifetime 0 to the value times the multiplier at 1. A
            // ProjectileLifeTimeComponent must be present whenever the multiplier is not 1.
            ImpactDamage.Damage = Mathf.Lerp(previousDamage, previousDamage * MaxLifeTimeEfficiencyMultiplier, GetComponent<ProjectileLifeTimeComponent>().NormalizedLifetime);
            ImpactDamage.KnockbackPower = Mathf.Lerp(previousKnockback, previousKnockback * MaxLifeTimeEfficiencyMultiplier, GetComponent<ProjectileLifeTimeComponent>().NormalizedLifetime);
        }
        // Non-networked projectiles always raise the impact. Networked ones raise it only when Hit
        // returns true, and they use the projectile's own PhotonView when there is no owner.
        if (!_isNetworked)
        {
            ImpactDamage.Hit(hitProxy, _projectile.Owner ? _projectile.Owner.photonView : null, _projectile.Direction, Vector2.zero);
            _projectile.DoOnImpact(hitProxy, GetComponent<ProjectileComponent>(), impactPoint, impactNormal, layer, surface);
        }
        else
        {
            if (ImpactDamage.Hit(hitProxy, _projectile.Owner ? _projectile.Owner.photonView : GetComponent<PhotonView>(), _projectile.Direction, Vector2.zero))
            {
                _projectile.DoOnImpact(hitProxy, GetComponent<ProjectileComponent>(), impactPoint, impactNormal, layer, surface);
            }
        }

        // The serialized ImpactDamage itself is reduced. With falloff 0.5, damage 40 becomes 20
        // after the first hit and 10 after the second, and nothing here restores it.
        ImpactDamage.Damage = previousDamage * PenetratingDamageFalloff;
        ImpactDamage.KnockbackPower = previousKnockback * PenetratingDamageFalloff;
    }
    public void OnImpact(HealthComponentProxy impactedProxy, ProjectileComponent impactSource, Vector2 impactPoint, Vector2 impactNormal, FXSurfaceType surfaceType, int layer)
    {
        if (HasExplosion)
        {
            Explosion.Explode(impactPoint, impactNormal, _projectile.Owner);
        }
    }

    protected IEnumerator WaitUntilEndOfFrameToGoStale()
    {
        _isStale = false;
        yield return new WaitForEndOfFrame();
        _isStale = true;
    }

    /// <summary>
    /// Static, so all hit boxes share this buffer.
    /// </summary>
    private static RaycastHit2D[] Hit_Cache = new RaycastHit2D[32];
    private void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(transform.position, Explosion.Radius);
    }
}
