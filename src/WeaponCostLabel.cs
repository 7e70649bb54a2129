/*
 * Shows a weapon's cost as a number, or a localized term in its place.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(I2.Loc.Localize))]
[RequireComponent(typeof(TMP_Text))]
public class WeaponCostLabel : WeaponUIComponent
{
    [SerializeField]
    protected I2.Loc.LocalizedString _unlockedTerm;
    [SerializeField]
    protected I2.Loc.LocalizedString _lockedTerm;

    public override void OnLinkWeapon(Weapon weapon)
    {
        // Check if we are locked before showing our value
        if (!ProfileManager.HasUnlockedWeaponCategory(weapon.Category))
        {
            GetComponent<I2.Loc.Localize>().SetTerm(_lockedTerm);
            return;
        }
        else if (ProfileManager.HasUnlockedWeapon(weapon))
        {
            GetComponent<I2.Loc.Localize>().SetTerm(_unlockedTerm);
            return;
        }
        // Writes the number directly into the text rather than through the Localize component.
        GetComponent<TMP_Text>().text = weapon.Value.ToString();
    }
}
