/*
 * Keeps a start button enabled only while the players span at least two clans, listing problems in
 * an optional text field. It watches every player's clan-change event, subscribing at Awake and on
 * join, and unsubscribing on leave and on destroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
[RequireComponent(typeof(UnityEngine.UI.Button))]
public class VersusValidation : MonoBehaviour
{
    protected Button _button;
    public TMPro.TMP_Text _errorDisplay;

    void Awake()
    {
        _button = GetComponent<Button>();
        foreach (var player in GameManager.Players)
        {
            if (!player)
                continue;
            player.Loadout.OnUpdatedCharacterClan += OnChangedClan;
        }

        GameManager.OnPlayerJoined += OnPlayerJoined;
        GameManager.OnPlayerLeft += OnPlayerLeft;
    }

    private void OnPlayerLeft(ZENMERENPlayer spawnedPlayer)
    {
        spawnedPlayer.Loadout.OnUpdatedCharacterClan -= OnChangedClan;
    }

    private void OnPlayerJoined(ZENMERENPlayer spawnedPlayer)
    {
        spawnedPlayer.Loadout.OnUpdatedCharacterClan += OnChangedClan;
    }

    /// <summary>
    /// Validation runs only on clan changes, not on joins, leaves or at start.
    /// </summary>
    private void OnChangedClan(CharacterClanId newClan)
    {
        CheckErrors();
    }

    /// <summary>
    /// Null players are ignored and the rest grouped by clan; e.g. three players all in one clan
    /// give one group, so the button is disabled, as it is with no players at all.
    /// </summary>
    private void CheckErrors()
    {
        List<string> errors = new List<string>();

        // check that at least two teams are active
        if (GameManager.Players.Where(player => player).GroupBy(player => player.Loadout.Clan).Count() <= 1)
            errors.Add("Not enough teams");

        if (_errorDisplay)
        {
            _errorDisplay.text = "";
            foreach (var error in errors)
                _errorDisplay.text += $"- {error}\n";
        }

        // An empty error list is the only case that enables the button.
        _button.interactable = errors.Count <= 0;
    }

    private void OnDestroy()
    {
        foreach (var player in GameManager.Players)
        {
            if (!player)
                continue;
            player.Loadout.OnUpdatedCharacterClan -= OnChangedClan;
        }

        GameManager.OnPlayerJoined -= OnPlayerJoined;
        GameManager.OnPlayerLeft -= OnPlayerLeft;
    }
}
