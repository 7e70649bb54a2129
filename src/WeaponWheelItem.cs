/*
 * One slot of the weapon wheel. LinkWeapon shows the weapon's sprite and ammo, and Highlight
 * equips that weapon on the owner, plays the hover sound and tints the sprite. UnHighlight only
 * restores the tint.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WeaponWheelItem : MonoBehaviour
{
    public Image WeaponImage;
    public TextMeshProUGUI WeaponAmmo;

    public Color NormalColor;
    public Color HighlightColor;

    [Header("Sound")]
    public FXDescription OnHoverFX;

    protected CoreEntity _owner;
    protected Weapon _linkedWeapon;

    public void LinkWeapon(Weapon weapon, CoreEntity owner)
    {
        _linkedWeapon = weapon;
        _owner = owner;

        if (WeaponImage)
        {
            WeaponImage.sprite = weapon.WeaponSprite;
            WeaponImage.color = NormalColor;
        }


        if (WeaponAmmo)
        {
            // A finite clip reads as clip ammo over clip size, for example "3 / 12"; an infinite
            // clip shows the infinity sign.
            if (!weapon.InfiniteClipSize)
            {
                WeaponAmmo.text = weapon.AmmoInClip.ToString() + " / " + weapon.ClipSize.ToString();
            }
            else
            {
                WeaponAmmo.text = "∞";
            }
        }
    }

    public void Highlight()
    {
        // Hovering alone equips the weapon, and UnHighlight does not undo it.
        _owner.WeaponManagerComponent.EquipWeapon(_linkedWeapon);
        
        if (OnHoverFX != null && OnHoverFX.HasContent())
        {
            OnHoverFX.SpawnFX(this.transform.position, this.transform.rotation, null);
        }

        if (WeaponImage)
        {
            WeaponImage.color = HighlightColor;
        }
    }

    public void UnHighlight()
    {
        if (WeaponImage)
        {
            WeaponImage.color = NormalColor;
        }
    }
}
