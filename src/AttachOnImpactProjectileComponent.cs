/*
 * Makes a projectile stick to whatever it strikes and removes it once that target dies or its
 * energy shield activates. Awake subscribes a handler to the projectile's OnImpact. On an entity
 * hit, the handler stores the hit health component and any parent shield, subscribes to their
 * events, parents the projectile to the hit object and disables its movement. On a hit with no
 * proxy, it only sets the speed to zero. OnDestroy unsubscribes from whichever of the two it
 * stored.
 */
using UnityEngine;

public class AttachOnImpactProjectileComponent : ProjectileSubComponent
{
    private System.Collections.Generic.List<int> _selectedSurfacesToAttachTo;
    protected HealthComponent _hitHealthComponent;
    protected EnergyShieldActiveFX _targetShield;
    public bool CanPenetrate;

    protected override void Awake()
    {
        base.Awake();
        _projectileSelf.OnImpact += (impactedProxy, impactSource, impactPos, impactNormal, surfaceType, hitLayer) =>
        {
            if(impactedProxy != null)
            {
                _hitHealthComponent = impactedProxy.HealthComponent;
                // Hitting an energy shield proxy destroys the projectile at once. A penetrable
                // proxy struck by a penetrating projectile is skipped, so the projectile keeps
                // flying.
                if (impactedProxy.IsEnergyShieldProxy)
                {
                    OnHitEntityDeath();
                    return;
                }
                if (impactedProxy.CanBePenetrated && CanPenetrate)
                    return;
                _hitHealthComponent.OnDeathEvent += OnHitEntityDeath;
                _targetShield = impactedProxy.GetComponentInParent<EnergyShieldActiveFX>();
                if (_targetShield)
                {
                    _targetShield.OnEnergyShieldActivated += OnHitEntityDeath;
                }
                transform.SetParent(impactedProxy.transform);
                ProjectileMovementComponent projectileMovement = null;
                // The assignment inside the condition fetches and tests the component in one step.
                // Disabling it keeps the projectile parented and still.
                if (projectileMovement = GetComponent<ProjectileMovementComponent>())
                {
                    projectileMovement.enabled = false;
                }
            }
            else
            {
                var projectileMovement = GetComponent<ProjectileMovementComponent>();
                if(projectileMovement != null)
                {
                    projectileMovement.Speed = 0;
                }
            }
        };
    }
    /// <summary>
    /// This parameterless overload matches the shield event and forwards to the death handler with
    /// null arguments, which the handler does not read.
    /// </summary>
    private void OnHitEntityDeath()
    {
        OnHitEntityDeath(null, null, EDamageType.EDT_Physical);
    }

    private void OnHitEntityDeath(HealthComponent context, CoreEntity source, EDamageType killingDamageType)
    {
        if (_projectileSelf)
        {
            _projectileSelf.DestroyProjectile();
        }
    }
    private void OnDestroy()
    {
        if (_hitHealthComponent)
        {
            _hitHealthComponent.OnDeathEvent -= OnHitEntityDeath;
        }
        if (_targetShield)
        {
            _targetShield.OnEnergyShieldActivated -= OnHitEntityDeath;
        }

    }
}
