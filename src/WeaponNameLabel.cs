/*
 * Shows the linked weapon's name by setting its localization term on the Localize component.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(I2.Loc.Localize))]
public class WeaponNameLabel : WeaponUIComponent
{
    public override void OnLinkWeapon(Weapon weapon)
    {
        GetComponent<I2.Loc.Localize>().SetTerm(weapon.Name.mTerm);
    }
}
