/*
 * Shows the indicator of the equipped weapon in one category. Unlike the base, it does not
 * subscribe to weapon switches.
 */
using UnityEngine;

public class WeaponCategoryUIIndicator : WeaponUIIndicatorHandler
{
    public WeaponCategory WeaponCategory = WeaponCategory.PhysicsProjectile;

    protected override void InitIndicator(CoreEntity owner)
    {
        InstantiateIndicator(_weaponManagerComponent.GetEquippedWeapon(WeaponCategory));
    }
}
