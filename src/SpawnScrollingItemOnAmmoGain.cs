/*
 * Spawns a scrolling UI item under this object each time the equipped weapon of the chosen
 * category gains ammo in its clip. SetOwner finds that weapon through the owner's weapon manager
 * and subscribes to its clip change event. UnlinkOwner and OnDestroy both unsubscribe and clear
 * the weapon reference, so the handler is not left attached to the weapon.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpawnScrollingItemOnAmmoGain : OwnedEntityUI
{
    public UIScrollingItem ScrollingItemPrefab;
    public WeaponCategory WeaponCategory = WeaponCategory.PhysicsProjectile;

    protected Weapon _linkedWeapon;

    public override void SetOwner(CoreEntity owner)
    {
        base.SetOwner(owner);

        if(owner && owner.HasWeaponManagerComponent)
        {
            _linkedWeapon = owner.WeaponManagerComponent.GetEquippedWeapon(WeaponCategory);
            // Nothing to hook if no weapon of this category is equipped.
            if (_linkedWeapon) _linkedWeapon.OnChangeAmmoInClip += OnAmmoChanged;
        }
    }

    private void OnAmmoChanged(int ammoChange, int slot)
    {
        // Only a positive change spawns an item; spending ammo or a zero change shows nothing.
        if (ammoChange > 0)
        {
            Instantiate(ScrollingItemPrefab, transform);
        }
    }

    public override void UnlinkOwner()
    {
        if (_linkedWeapon)
        {
            _linkedWeapon.OnChangeAmmoInClip -= OnAmmoChanged;
            _linkedWeapon = null;
        }
        base.UnlinkOwner();
    }

    private void OnDestroy()
    {
        // Destruction can happen without UnlinkOwner, so the unsubscribe is repeated here.
        if (_linkedWeapon)
        {
            _linkedWeapon.OnChangeAmmoInClip -= OnAmmoChanged;
            _linkedWeapon = null;
        }
    }
}
