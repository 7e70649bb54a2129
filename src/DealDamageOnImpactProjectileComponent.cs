/*
 * Applies impact damage to entities the projectile hits, subscribing to its OnImpact in Start. A
 * working copy of ImpactDamage is scaled by lifetime on each hit and then reduced, so a
 * penetrating shot weakens with every hit. ResetForReuse restores the copy and clears the hit
 * memory for pooled reuse. With HasSecondaryDamage set, a repeat hit on the same entity applies
 * SecondaryDamage instead.
 */
using System.Collections.Generic;
using UnityEngine;

public class DealDamageOnImpactProjectileComponent : ProjectileSubComponent
{
    public DamageDescription ImpactDamage;
    public float PenetratingDamageFalloff = 0.5f;
    public float MaxLifeTimeEfficiencyMultiplier = 1.0f;
    private DamageDescription _modifiedDamage;
    public bool HasSecondaryDamage;
    [HideInInspectorIfNot(nameof(HasSecondaryDamage))]
    public DamageDescription SecondaryDamage;
    protected bool _isNetworked;
    protected HashSet<CoreEntity> _impactedEntities = new HashSet<CoreEntity>();
    protected override void Awake()
    {
        base.Awake();
        // Works on a copy, so the falloff never changes the serialized ImpactDamage.
        _modifiedDamage = new DamageDescription(ImpactDamage);
        _isNetworked = (_projectileSelf as NetworkedProjectileComponent) != null;
    }
    protected void Start()
    {
        _projectileSelf.OnImpact += OnImpact;
    }

    public override void ResetForReuse()
    {
        base.ResetForReuse();
        _impactedEntities.Clear(); 
        _modifiedDamage = new DamageDescription(ImpactDamage);
    }

    public void OnImpact(HealthComponentProxy impactedProxy, ProjectileComponent impactSource, Vector2 impactPoint, Vector2 impactNormal, FXSurfaceType surfaceType, int layer)
    {
        if (!impactedProxy)
        {
            return;
        }
        // Self-hits are ignored. The Owner check stops a null owner from matching an entity.
        if (impactedProxy.HealthComponent.CoreEntity == Owner && Owner)
        {
            return;
        }

        _modifiedDamage.DamageWeaponHash = _ownedWeaponHash;

        float previousDamage = _modifiedDamage.Damage;
        float previousKnockback = _modifiedDamage.KnockbackPower;
        // Scales from full damage at NormalizedLifetime 0 to damage times the multiplier at 1.
        // With damage 20, multiplier 0.5 and lifetime 0.5, damage becomes 15. Without a lifetime
        // component, lifetime stays 0 and damage is unchanged.
        if (MaxLifeTimeEfficiencyMultiplier != 1)
        {
            var lifetime = 0f;
            if (impactSource)
            {
                var projectileLifeTime = impactSource.GetComponent<ProjectileLifeTimeComponent>();
                if (projectileLifeTime)
                {
                    lifetime = projectileLifeTime.NormalizedLifetime;
                }
            }
            _modifiedDamage.Damage = Mathf.Lerp(previousDamage, previousDamage * MaxLifeTimeEfficiencyMultiplier, lifetime);
            _modifiedDamage.KnockbackPower = Mathf.Lerp(previousKnockback, previousKnockback * MaxLifeTimeEfficiencyMultiplier, lifetime);
        }

        if (HasSecondaryDamage)
        {
            var entity = impactedProxy.HealthComponent.CoreEntity;
            if (_impactedEntities.Contains(entity))
            {
                SecondaryDamage.Hit(impactedProxy, _projectileSelf.Owner ? _projectileSelf.Owner.photonView : null, _projectileSelf.Direction, impactPoint);
                // Restores the values so the lifetime scaling does not build up across hits. A
                // secondary hit applies no falloff.
                _modifiedDamage.Damage = previousDamage;
                _modifiedDamage.KnockbackPower = previousKnockback;
                return;
            }
            else
            {
                _impactedEntities.Add(impactedProxy.HealthComponent.CoreEntity);
            }
        }
        _modifiedDamage.Hit(impactedProxy, _projectileSelf.Owner ? _projectileSelf.Owner.photonView : null, _projectileSelf.Direction, impactPoint);


        // Falloff is taken from the value before lifetime scaling. With damage 20 and falloff 0.5,
        // the next hit starts from 10.
        _modifiedDamage.Damage = previousDamage * PenetratingDamageFalloff;
        _modifiedDamage.KnockbackPower = previousKnockback * PenetratingDamageFalloff;
    }
}
