/*
 * Base for behaviours on a projectile. Awake finds the nearest parent ProjectileComponent and all
 * of them up the hierarchy. SetOwner records the firing entity and weapon, and ResetForReuse
 * clears them for pooled reuse.
 */
using UnityEngine;

public class ProjectileSubComponent : MonoBehaviour, IImplementResetting
{
    public Weapon Weapon
    {
        get;
        protected set;
    }
    
    public CoreEntity Owner
    {
        get;
        protected set;
    }


    protected ProjectileComponent[] _projectileCollection;
    protected ProjectileComponent _projectileSelf;
    protected int _ownedWeaponHash = -1;
    protected bool _isNetworkedProjectile;
    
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

        // A null weapon leaves the previous hash in place, which is -1 after a reset.
        if (weapon != null)
        {
            _ownedWeaponHash = weapon.UniqueHash;
        }
    }

    public virtual void ResetForReuse()
    {
        Owner = null;
        Weapon = null;
        _ownedWeaponHash = -1;
    }

    public virtual void ForceAwake()
    {
        
    }

    public virtual void ForceStart()
    {
        
    }
}
