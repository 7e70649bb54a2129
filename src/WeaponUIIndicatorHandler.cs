/*
 * Shows the UI indicator prefab of the local player's active weapon and swaps it on every switch
 * reported by the first OnSwitchWeapons entry. The IOwnedEntityUI components in each indicator get
 * the owner on creation and are unlinked before the indicator is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeaponUIIndicatorHandler : OwnedEntityUI
{
    protected WeaponManagerComponent _weaponManagerComponent;
    protected GameObject _currentIndicator;
    public List<WeaponCategory> IgnoredCategories = new List<WeaponCategory>();

    public override void SetOwner(CoreEntity owner)
    {
        base.SetOwner(owner);

        // Without a weapon manager only this component is removed; for a non-local owner the whole
        // object goes.
        if (!owner.HasWeaponManagerComponent)
        {
            Debug.LogWarning(owner.name + ": No WeaponManager to add the visualizer to");
            Destroy(this);
            return;
        }

        if (!owner.IsLocalPlayer)
        {
            Destroy(this.gameObject);
            return;
        }

        _weaponManagerComponent = owner.WeaponManagerComponent;

        InitIndicator(owner);
    }

    protected virtual void InitIndicator(CoreEntity owner)
    {
        _weaponManagerComponent.OnSwitchWeapons[0] += ChangeWeaponIndicator;

        InstantiateIndicator(_weaponManagerComponent.DefaultActiveWeapon);
    }

    protected void ChangeWeaponIndicator(Weapon oldWeapon, Weapon newWeapon, int slot)
    {
        InstantiateIndicator(newWeapon);
    }

    protected void InstantiateIndicator(Weapon weapon)
    {
        if (_currentIndicator)
        {
            // Destroy takes effect at the end of the frame, so the old indicator's children are
            // unlinked explicitly right away.
            foreach (IOwnedEntityUI e in _currentIndicator.GetComponentsInChildren<IOwnedEntityUI>())
            {
                e.UnlinkOwner();
            }
            Destroy(_currentIndicator);
        }

        // The old indicator is already gone at this point, so a missing or ignored weapon, or one
        // without an indicator prefab, leaves nothing shown.
        if (!weapon || IgnoredCategories.Contains(weapon.Category))
        {
            return;
        }
        else if(weapon.UI_Indicator)
        {
            _currentIndicator = Instantiate(weapon.UI_Indicator, transform);
            if (_currentIndicator)
            {
                foreach (IOwnedEntityUI e in _currentIndicator.GetComponentsInChildren<IOwnedEntityUI>())
                {
                    e.SetOwner(Owner);
                }
            }
        }
    }
}
