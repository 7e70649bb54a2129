using UnityEngine;

public class WeaponMod : ScriptableObject
{
    public delegate void StartWantToFireEvent();
    public delegate void StopWantToFireEvent(bool force);

    /// <summary>
    /// Added to the boxcast angle, so a zero direction angle still gives a box turned by this many
    /// degrees.
    /// </summary>
    protected const float BOXCAST_ROTATION_OFFSET = 45f;
    protected Weapon _ownerWeapon;
    protected CoreEntity _owner;

    /// <summary>
    /// Raised by subclasses to signal the fire start to listeners; it stays null unless something
    /// subscribes.
    /// </summary>
    public WeaponMod.StartWantToFireEvent OnStartWantToFireOverrideEvent;
    public WeaponMod.StopWantToFireEvent OnStopWantToFireOverrideEvent;

    /// <summary>
    /// Resolves to slot 0 while no owner weapon has been set, so a mod read before SetOwner still
    /// yields a usable slot.
    /// </summary>
    public int WeaponSlot => _ownerWeapon ? _ownerWeapon.WeaponSlot : 0;

    /// <summary>
    /// Must run before any Activate or Update call, since subclasses read both fields without null
    /// checks.
    /// </summary>
    public virtual void SetOwner(Weapon weapon, CoreEntity entity)
    {
        _ownerWeapon = weapon;
        _owner = entity;
    }

    /// <summary>
    /// This is called on when this weapon mod has been equipped (so you should subscribe to events, listen for input etc now), ONLY FOR THE OWNER. 
    /// This is called only on authority clients.
    /// </summary>
    public virtual void ActivateWeaponModAuthority() { }

    /// <summary>
    /// This is called on when this weapon mod has been equipped (so you should subscribe to events, listen for input etc now), ONLY FOR THE OWNER and THEIR TEAM. 
    /// This is called only on remote clients.
    /// </summary>
    public virtual void ActivateWeaponModClient() { }

    /// <summary>
    /// This is called on when this weapon mod has been unequipped (so you should unsubscribe to events, stop listening for input etc now), ONLY FOR THE OWNER.
    /// This is called only on authority clients.
    /// </summary>
    public virtual void DisableWeaponModAuthority() { }

    /// <summary>
    /// This is called on when this weapon mod has been unequipped (so you should unsubscribe to events, stop listening for input etc now), ONLY FOR THE OWNER and THEIR TEAM.
    /// This is called only on remote clients.
    /// </summary>
    public virtual void DisableWeaponModClient() { }

    /// <summary>
    /// This is called every frame for player using this weapon mod, ONLY ON THE CONTROLLING AUTHORITY.
    /// This is called only on authority clients.
    /// </summary>
    public virtual void UpdateAuthority() { }

    /// <summary>
    /// This is called every frame for player using this weapon mod, ONLY ON FOR THE OWNER and THEIR TEAM. 
    /// This is called only on remote clients.
    /// </summary>
    public virtual void UpdateClient() { }

    /// <summary>
    /// Override this to return true if you want to override the StopWantToFire() function for the player with the weapon attached to.
    /// </summary>
    public virtual bool OverridesWantFire => false;

    /// <summary>
    /// Override this to return true if you want to override the aimline for the player with the weapon attached to.
    /// </summary>
    public virtual bool OverridesAimline => false;

    /// <summary>
    /// Only reached for mods whose OverridesWantFire returns true.
    /// </summary>
    public virtual void StartWantToFireOverride() { }

    public virtual void StopWantToFireOverride(bool force) { }

    /// <summary>
    /// The base returns a fresh empty list on every call, so callers may keep or change it freely.
    /// </summary>
    public virtual System.Collections.Generic.List<Vector3> AimlineOverride() { return new System.Collections.Generic.List<Vector3>(); }
}
