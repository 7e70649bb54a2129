/*
 * Sets the Localize term to the name of the weapon that WeaponInfoSubcomponent passes in. A null
 * weapon leaves the previous name showing.
 */
using I2.Loc;
using UnityEngine;

[RequireComponent(typeof(Localize))]
public class InfoPanelSelectedWeaponLabel : WeaponInfoSubcomponent
{
    protected Localize _localizeComponent;

    protected override void Awake()
    {
        _localizeComponent = GetComponent<Localize>();
        base.Awake();
    }

    protected override void UpdateWeapon(Weapon weapon)
    {
        if (weapon)
        {
            _localizeComponent.SetTerm(weapon.Name.mTerm);
        }
    }
}
