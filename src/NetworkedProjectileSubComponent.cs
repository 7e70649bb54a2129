/*
 * Base for networked projectile parts. Awake caches the ProjectileComponents on this object and
 * its parents, and notes whether the nearest one is networked. SetOwner only stores the owner and
 * the weapon.
 */
using UnityEngine;

public class NetworkedProjectileSubComponent : ZENMERENNetworkBehaviour
{
    protected ProjectileComponent[] _projectileCollection;
    protected ProjectileComponent _projectileSelf;
    protected bool _isNetworkedProjectile;
    public Weapon Weapon { get; protected set; }
    public CoreEntity Owner { get; protected set; }

    protected virtual void Awake()
    {
        _projectileCollection = GetComponentsInParent<ProjectileComponent>();
        _projectileSelf = GetComponentInParent<ProjectileComponent>();
        _isNetworkedProjectile = _projectileSelf is NetworkedProjectileComponent;
    }

    
    public virtual void SetOwner(CoreEntity newOwner, Weapon weapon)
    {
        Owner = newOwner;
        Weapon = weapon;
    }
}
