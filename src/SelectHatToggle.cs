/*
 * Toggle for one hat, using the HatDescriptionUIContainer on the same object. Once the description
 * is known, either at Start or later through the event, the toggle is interactable only if the hat
 * is unlocked, and it is switched on if the hat is the owner's current one. Selecting it, or
 * turning it on, sets the owner's selected hat.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(HatDescriptionUIContainer))]
public class SelectHatToggle : UIToggle, ISelectHandler
{
    protected HatDescriptionUIContainer _hatDescriptionUIContainer;

    private void Start()
    {
        _hatDescriptionUIContainer = GetComponent<HatDescriptionUIContainer>();
        if (_hatDescriptionUIContainer.LinkedDescription)
        {
            OnLinkHatDescription(_hatDescriptionUIContainer.LinkedDescription);
            // If a description is already linked at Start, no subscription is made, so later
            // relinks are not followed.
            return;
        }
        _hatDescriptionUIContainer.OnLinkedHatDescription += OnLinkHatDescription;
    }

    private void OnLinkHatDescription(HatDescription desc)
    {
        bool unlocked = ProfileManager.IsHatUnlocked(desc);
        _toggle.interactable = unlocked;
        if (unlocked)
        {
            LobbyPlayer playerOwner = GetComponentInParent<LobbyPlayer>();
            if (!playerOwner)
            {
                return;
            }
            if (playerOwner.Owner.Loadout.SelectedHat == desc)
            {
                _toggle.isOn = true;
            }
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        // OnValueChanged is called directly so the hat is applied even if isOn was already true,
        // in which case setting it raises no change.
        _toggle.isOn = true;
        OnValueChanged(true);
    }

    protected override void OnValueChanged(bool value)
    {
        // Turning the toggle off does nothing, so only turning one on changes the selection.
        if (!value)
        {
            return;
        }

        LobbyPlayer playerOwner = GetComponentInParent<LobbyPlayer>();
        // The container is null until Start has run, so a selection before that is ignored.
        if (playerOwner && _hatDescriptionUIContainer)
        {
            playerOwner.Owner.Loadout.SetSelectedHat(_hatDescriptionUIContainer.LinkedDescription);
        }
    }

    private void OnDestroy()
    {
        if (_hatDescriptionUIContainer)
        {
            _hatDescriptionUIContainer.OnLinkedHatDescription -= OnLinkHatDescription;
        }
    }
}
