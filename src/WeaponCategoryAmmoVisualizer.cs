/*
 * Ammo display bound to the equipped weapon of one configured category rather than to the active
 * weapon. It follows that weapon's clip changes until it is unlinked.
 */
using UnityEngine;

public class WeaponCategoryAmmoVisualizer : AmmoVisualizer
{
    public WeaponCategory WeaponCategory = WeaponCategory.PhysicsProjectile;

    public override void SetOwner(CoreEntity owner)
    {
        base.SetOwner(owner);

        _linkedWeapon = _weaponManagerComponent.GetEquippedWeapon(WeaponCategory);
        // Nothing to hook or draw if no weapon of this category is equipped.
        if (!_linkedWeapon)
        {
            return;
        }
        _linkedWeapon.OnChangeAmmoInClip += UpdateAmmo;

        // Runs the handler once at link time instead of waiting for the first clip change.
        UpdateAmmo(0, 0);
    }

    public override void UnlinkOwner()
    {
        if (!Owner)
        {
            return;
        }

        if (_linkedWeapon)
        {
            _linkedWeapon.OnChangeAmmoInClip -= UpdateAmmo;
        }

        base.UnlinkOwner();
    }
}
