/*
 * A master toggle over registered WeaponToggles. Switching it sets every member's isOn silently
 * and calls SetWeaponEnabled with the opposite value. It then asks only the first member to update
 * the weapon loadout once. Any member change recomputes the master as "all members on", set
 * without notification so no loop of events starts.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;

[RequireComponent(typeof(Toggle))]
public class ToggleCollection : ToggleSFX, IPointerEnterHandler, IPointerExitHandler
{
    protected List<WeaponToggle> _toggleCollection = new List<WeaponToggle>();
    protected Toggle _toggle;

    private void Awake()
    {
        _toggle = GetComponent<Toggle>();
        _toggle.onValueChanged.AddListener(ValueChanged);

        // Members already in the list at Awake get the listener here; later ones get it in
        // RegisterToggleToCollection.
        foreach (WeaponToggle toggles in _toggleCollection)
        {
            toggles.Toggle.onValueChanged.AddListener(CheckToggleValue);
        }
    }

    public void RegisterToggleToCollection(WeaponToggle newToggle)
    {
        _toggleCollection.Add(newToggle);
        newToggle.Toggle.onValueChanged.AddListener(CheckToggleValue);
        CheckToggleValue(newToggle.Toggle.isOn);
    }

    private void ValueChanged(bool value)
    {
        foreach (WeaponToggle toggles in _toggleCollection)
        {
            // Silent so that CheckToggleValue does not run once per member.
            toggles.Toggle.SetIsOnWithoutNotify(value);
            toggles.SetWeaponEnabled(!value);
        }

        // Needs at least one member, and updates the loadout once through the first member only.
        _toggleCollection[0].UpdateWeaponLoadout();
        PlaySFX(SFXReferenceOnClick);
    }

    private void CheckToggleValue(bool value)
    {
        // e.g. 3 members with 2 on leaves the master off; an empty collection counts as all on.
        _toggle.SetIsOnWithoutNotify(_toggleCollection.All(toggle => toggle.Toggle.isOn));
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        PlaySFX(SFXReferenceOnHover);
    }

    public void OnPointerExit(PointerEventData eventData)
    {

    }
}
