/*
 * Records the owner's default active weapon once, when the owner is set.
 */
using UnityEngine;

public class WeaponIndicator : OwnedEntityUI
{
    protected Weapon _activeWeapon;

    public override void SetOwner(CoreEntity owner)
    {
        base.SetOwner(owner);

        _activeWeapon = owner.WeaponManagerComponent.DefaultActiveWeapon;
    }
}
