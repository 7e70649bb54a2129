/*
 * Explodes with the projectile's owner on impact, on destruction, or both, as the two flags
 * choose. Each explosion first tags its damage with the owned weapon hash.
 */
using UnityEngine;

public class ProjectileExplosionHandler : ProjectileSubComponent
{
    public bool ExplodeOnDestroy = true;
    public bool ExplodeOnImpact = false;
    public ExplosionDescription Explosion;
    
    /// <summary>
    /// explodes on destroy of a projectile
    /// </summary>
    protected void Start()
    {
        if (ExplodeOnImpact)
            _projectileSelf.OnImpact += OnImpact;

        if (ExplodeOnDestroy)
            _projectileSelf.OnProjectileDestroy += OnProjectileDestroy;
    }

    /// <summary>
    /// will explode on impact
    /// </summary>
    public void OnImpact(HealthComponentProxy impactedProxy, ProjectileComponent impactSource, Vector2 impactPoint, Vector2 impactNormal, FXSurfaceType surfaceType, int layer)
    {
        Explosion.Damage.DamageWeaponHash = _ownedWeaponHash;
        Explosion.Explode(impactPoint, impactNormal, Owner);
    }

    private void OnProjectileDestroy(ProjectileComponent projectile)
    {
        Explosion.Damage.DamageWeaponHash = _ownedWeaponHash;
        // A destroy explosion has no surface, so it uses the object's position and world up as its
        // normal.
        Explosion.Explode(transform.position, Vector2.up, Owner);
    }

    private void OnDestroy()
    {
        if (_projectileSelf)
        {
            _projectileSelf.OnProjectileDestroy -= OnProjectileDestroy;
        }
    }

    /// <summary>
    /// Only the destroy handler is re-added here, matching OnDestroy, which removes only that one.
    /// </summary>
    public override void ForceStart()
    {
        if (ExplodeOnDestroy)
            _projectileSelf.OnProjectileDestroy += OnProjectileDestroy;
    }
}
