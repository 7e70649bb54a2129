/*
 * Shows the text only once the linked weapon is unlocked in the profile or bought, and hides it
 * otherwise.
 */
using UnityEngine;
using TMPro;
[RequireComponent(typeof(TMP_Text))]
public class WeaponBoughtLabel : WeaponUIComponent
{
    private TMP_Text _boughtText;
    public override void OnLinkWeapon(Weapon weapon)
    {
        // OnWeaponBought depends on this being set here, so OnLinkWeapon must run first.
        _boughtText = this.GetComponent<TMP_Text>();
        _boughtText.enabled = ProfileManager.HasUnlockedWeapon(weapon);

    }
    protected override void OnWeaponBought()
    {
        _boughtText.enabled = true;
    }
}
