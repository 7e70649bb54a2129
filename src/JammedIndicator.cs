/*
 * Shows the required Image only while the active weapon is disabled, applying the current state in
 * SetOwner and following OnWeaponDisabled afterward.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class JammedIndicator : WeaponIndicator
{
    protected Image _indicator;

    public override void SetOwner(CoreEntity owner)
    {
        base.SetOwner(owner);
        _activeWeapon.OnWeaponDisabled += UpdateJammedIndicator;
        _indicator = GetComponent<Image>();
        UpdateJammedIndicator(_activeWeapon.Disabled);
    }

    protected void UpdateJammedIndicator(bool disabled)
    {
        _indicator.enabled = disabled;
    }
}
