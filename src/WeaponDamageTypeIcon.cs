/*
 * Sets the image sprite to the one mapped for the linked weapon's displayed damage type.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class WeaponDamageTypeIcon : WeaponUIComponent
{
    public WeaponUIDamagetypeSpriteDictionary DamageTypeSprites = new WeaponUIDamagetypeSpriteDictionary();

    public override void OnLinkWeapon(Weapon weapon)
    {
        GetComponent<Image>().sprite = DamageTypeSprites[weapon.UIDisplayDamageType];
    }
}
