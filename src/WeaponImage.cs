/*
 * Shows the linked weapon's sprite on the attached Image.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class WeaponImage : WeaponUIComponent
{
    public override void OnLinkWeapon(Weapon weapon)
    {
        GetComponent<Image>().sprite = weapon.WeaponSprite;
    }
}
