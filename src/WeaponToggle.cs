/*
 * A toggle for one weapon in the versus weapon selection, where on means the weapon is left out of
 * the usable list. SetWeapon shows the weapon sprite and sets the starting state without firing
 * the change event. A user change then adds or removes the weapon in the usable list, raises
 * OnValueChange, updates each player's versus loadout and syncs the settings to the room.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class WeaponToggle : ToggleSFX, IPointerEnterHandler, IPointerExitHandler
{
    public Toggle Toggle { get; protected set; }

    public Weapon Weapon;

    protected VersusSettings _currentSettings;

    private void Awake()
    {
        Toggle = GetComponent<Toggle>();
        Toggle.onValueChanged.AddListener(ToggleChanged);

        _currentSettings = VersusSettingsLibrary.GetCurrentSettings();
    }

    public void SetWeapon(Weapon weapon)
    {
        Weapon = weapon;
        Toggle.image.sprite = weapon.WeaponSprite;

        // Inverted: a usable weapon starts off and an excluded one starts on; SetIsOnWithoutNotify
        // keeps ToggleChanged from running here.
        Toggle.SetIsOnWithoutNotify(VersusSettingsLibrary.GetUsableWeapons().Contains(Weapon) == false);
    }

    public void ToggleChanged(bool value)
    {
        PlaySFX(SFXReferenceOnClick);

        // The value is negated because on means the weapon is excluded.
        SetWeaponEnabled(value == false);
        UpdateWeaponLoadout();
    }

    /// <summary>
    /// Called when the toggle is enabled or disabled through the UI, adds or removes the weapon from the usable weapons
    /// </summary>
    public void SetWeaponEnabled(bool enabled)
    {
        // The Contains checks keep duplicates out of the list and make repeated calls with the
        // same value harmless.
        List<Weapon> usableWeapons = VersusSettingsLibrary.GetUsableWeapons();
        if (enabled == false && usableWeapons.Contains(Weapon))
        {
            usableWeapons.Remove(Weapon);
        }
        else if (enabled && usableWeapons.Contains(Weapon) == false)
        {
            usableWeapons.Add(Weapon);
        }
    }

    public void UpdateWeaponLoadout()
    {
        VersusSettings.OnValueChange?.Invoke();

        foreach (var player in GameManager.Players)
        {
            if (player)
            {
                ProfileManager.UpdateVersusWeaponLoadout(player, Weapon);
            }
        }

        _currentSettings.SyncValues();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        PlaySFX(SFXReferenceOnHover);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
       
    }
}
