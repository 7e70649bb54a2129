/*
 * Listens to ammo changes on the weapon's slot and calls ReEquipCurrentWeapon on the owner's
 * weapon manager once the weapon's total remaining ammo is zero or less.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Custom/WeaponMods/UnequipOnAmmoEmpty")]
public class UnequipOnAmmoEmpty : WeaponMod
{

    public override void ActivateWeaponModAuthority()
    {
        base.ActivateWeaponModAuthority();
        _owner.WeaponManagerComponent.OnAmmoChanged[_ownerWeapon.WeaponSlot] += UnequipWeapon;
    }

    private void UnequipWeapon(int ammoChange, int slot)
    {
        // The change value is ignored; only the remaining total decides.
        if (_ownerWeapon.TotalAmmoRemaining <= 0)
        {
            _owner.WeaponManagerComponent.ReEquipCurrentWeapon();
        }
    }

    public override void DisableWeaponModAuthority()
    {
        base.DisableWeaponModAuthority();
        _owner.WeaponManagerComponent.OnAmmoChanged[_ownerWeapon.WeaponSlot] -= UnequipWeapon;
    }
}
