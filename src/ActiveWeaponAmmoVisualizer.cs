using UnityEngine;

/// <summary> Ammo visualizer that links to the currently active weapon </summary>
public class ActiveWeaponAmmoVisualizer : AmmoVisualizer
{
    /// <summary>
    /// Linking this entity's weapon manager's Ammo-Event to this Ammo Visualizer.
    /// Also link the weapon slot change event.
    /// </summary>
    public override void SetOwner(CoreEntity owner)
    {
        base.SetOwner(owner);

        // Linking to the default slots on this weapon manager
        _linkedWeapon = _weaponManagerComponent.DefaultActiveWeapon;
        // Only slot 0 is watched, so ammo and weapon changes in other slots are ignored.
        _weaponManagerComponent.OnSwitchWeapons[0] += OnSwitchWeapons;
        _weaponManagerComponent.OnAmmoChanged[0] += UpdateAmmo;
        // Calling this once straight away draws the starting ammo before any event fires; both
        // arguments are unused by UpdateAmmo. A character linked before its first equip has no
        // weapon to draw yet.
        if (_linkedWeapon)
            UpdateAmmo(0, 0);
    }

    /// <summary> Switching the ammo visualizer if switching weapons </summary>
    private void OnSwitchWeapons(Weapon oldWeapon, Weapon newWeapon, int slot)
    {
        _linkedWeapon = newWeapon;
    }

    /// <summary>
    /// Unlinking this weapon manager's ammo event.
    /// Also, unlink the weapon slot change event.
    /// </summary>
    public override void UnlinkOwner()
    {
        // Double checking that the references were actually set up before removing them
        if (!Owner)
            return;

        _weaponManagerComponent.OnAmmoChanged[0] -= UpdateAmmo;
        _weaponManagerComponent.OnSwitchWeapons[0] -= OnSwitchWeapons;
        // The base call clears the owner last, because the unsubscribe above still needs it.
        base.UnlinkOwner();
    }
}
