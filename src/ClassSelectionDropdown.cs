/*
 * Dropdown that lets a lobby player's owner pick a character class. OnEnable rebuilds the options
 * from the CharacterClassId names in declaration order. It binds to the LobbyPlayer's owner now if
 * one is set, and again whenever one is assigned. LoadCharacterClass then routes every change into
 * that owner's loadout.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TMP_Dropdown))]
public class ClassSelectionDropdown : MonoBehaviour
{
    protected ZENMERENPlayer _owner;
    protected TMP_Dropdown _dropDown;

    void OnEnable()
    {
        _dropDown = GetComponent<TMP_Dropdown>();

        List<TMP_Dropdown.OptionData> newOptions = new List<TMP_Dropdown.OptionData>();

        _dropDown.ClearOptions();
        foreach (CharacterClassId classId in Enum.GetValues(typeof(CharacterClassId)))
        {
            newOptions.Add(new TMP_Dropdown.OptionData(classId.ToString()));
        }
        _dropDown.AddOptions(newOptions);

        if (transform.GetComponentInParent<LobbyPlayer>().Owner)
        {
            LoadCharacterClass(transform.GetComponentInParent<LobbyPlayer>().Owner);
        }

        transform.GetComponentInParent<LobbyPlayer>().OwnerAssignedEvent += LoadCharacterClass;
    }

    void LoadCharacterClass(ZENMERENPlayer owner)
    {
        if (owner == _owner)
        {
            return;
        }

        if (!owner.IsLocal)
        {
            // Non-local owners hide the dropdown, but the binding below still runs.
            gameObject.SetActive(false);
        }

        _owner = owner;

        PlayerLoadoutManager playerLoadout = _owner.Loadout;
        if (!playerLoadout)
        {
            Debug.LogWarning("Cannot find a playerLoadout on the player");
            return;
        }

        // Clearing first drops a listener left from an earlier owner.
        _dropDown.onValueChanged.RemoveAllListeners();
        _dropDown.onValueChanged.AddListener(delegate (int changedValue)
        {
            // The dropdown index is cast straight to a class id, so it matches the option list
            // only while the enum values run 0, 1, 2 and so on.
            playerLoadout.SetSelectedClass((CharacterClassId)_dropDown.value);
        });

        _dropDown.value = (int)playerLoadout.CharacterClass;
    }
}
