/*
 * When StartAuthority runs, hooks the subclass's OnExplodeEffect to the
 * PhysicsProjectileComponent's OnImpact event, so the effect runs with each reported impact.
 */
using Spine.Unity;
using UnityEngine;

public abstract class StikkBombEffect : ZENMERENNetworkBehaviour
{
    protected ProjectileComponent _stikkbombProjectile;

    protected override void StartAuthority()
    {
        base.StartAuthority();

        _stikkbombProjectile = GetComponent<PhysicsProjectileComponent>();
        _stikkbombProjectile.OnImpact += OnExplodeEffect;
    }

    protected abstract void OnExplodeEffect(HealthComponentProxy impactedProxy, ProjectileComponent impactSource, Vector2 impactPos, Vector2 impactNormal, FXSurfaceType surfaceType, int hitLayer);
}
