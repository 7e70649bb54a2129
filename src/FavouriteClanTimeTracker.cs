/*
 * Accumulates how long local characters play as each clan and reports the clan with the most time.
 * Registration stamps a start time per character. Death or level end credits the elapsed time to
 * the owner's current loadout clan, re-stamps or drops the character, and raises the update event.
 * Totals persist as JSON under one save key, and loading only overwrites clans that the initial
 * fill already listed.
 */
using System.Collections.Generic;
using UnityEngine;

public class FavouriteClanTimeTracker
{
    /// <summary>
    /// Total seconds per clan, keyed by every clan in the global clan descriptions.
    /// </summary>
    private ClanFloatDictionary _clanEquipTimes = new ClanFloatDictionary();

    /// <summary>
    /// Time.time at which each tracked character's current interval began.
    /// </summary>
    private Dictionary<CoreEntity, float> _playerClanEquipTimes = new Dictionary<CoreEntity, float>();

    public delegate void OnClanTimerUpdated();
    public OnClanTimerUpdated OnClanTimerUpdatedEvent;

    public FavouriteClanTimeTracker()
    {
        FillInitialDictionary();

        LevelManager.OnLevelEnded += OnQuit;
    }

    public void RegisterPlayerCharacter(CoreEntity player)
    {
        if (!player.IsLocal)
        {
            return;
        }
        // Dictionary.Add throws if the same entity is registered again while still tracked.
        _playerClanEquipTimes.Add(player, Time.time);
        player.HealthComponent.OnDeathEvent += OnDeath;
    }

    protected void FillInitialDictionary()
    {
        foreach (var clanDescriptionPair in GlobalReferences.CharacterClanDescriptions)
        {
            if (!_clanEquipTimes.ContainsKey(clanDescriptionPair.Key))
            {
                _clanEquipTimes.Add(clanDescriptionPair.Key, 0.0f);
            }
        }
    }

    public void SaveClanEquipTimes()
    {
        SaveData.SetString(SaveDataDefines.ClanTimeTracker, JsonUtility.ToJson(_clanEquipTimes));
    }

    public void LoadClanEquipTimes()
    {
        ClanFloatDictionary loadedData = JsonUtility.FromJson<ClanFloatDictionary>(SaveData.GetString(SaveDataDefines.ClanTimeTracker));
        // A null parse leaves the in-memory totals untouched.
        if (loadedData == null)
        {
            return;
        }

        foreach (KeyValuePair<CharacterClanId, float> clanEquipTimePair in loadedData)
        {
            if (_clanEquipTimes.ContainsKey(clanEquipTimePair.Key))
            {
                _clanEquipTimes[clanEquipTimePair.Key] = clanEquipTimePair.Value;
            }
        }
    }

    private void OnQuit()
    {
        // Iterates a copy of the keys because entries are removed inside the loop.
        foreach (CoreEntity player in new List<CoreEntity>(_playerClanEquipTimes.Keys))
        {
            ZENMERENPlayer owner = player.Owner;
            if (player)
            {
                RegisterClanTime(player);
                _playerClanEquipTimes.Remove(player);
            }
        }
    }

    private void OnDeath(HealthComponent context, CoreEntity source, EDamageType killingDamageType)
    {
        if (!context)
        {
            return;
        }

        RegisterClanTime(context.CoreEntity);
        _playerClanEquipTimes.Remove(context.CoreEntity);
    }

    private void RegisterClanTime(CoreEntity player)
    {
        if (!player || !_playerClanEquipTimes.ContainsKey(player))
        {
            return;
        }

        ZENMERENPlayer owner = player.Owner;
        if (!owner)
        {
            return;
        }

        CharacterClanId clan = owner.Loadout.Clan;
        if (_clanEquipTimes.ContainsKey(clan))
        {
            // Example: stamped at 10 s and dying at 70 s, the clan gains 60 s.
            _clanEquipTimes[clan] += Time.time - _playerClanEquipTimes[player];
            OnClanTimerUpdatedEvent?.Invoke();
        }

        // Re-stamping even for an untracked clan means that interval is dropped rather than
        // carried over.
        _playerClanEquipTimes[player] = Time.time;
    }

    public void ResetClanEquipTimes()
    {
        foreach (CharacterClanId playerClan in new List<CharacterClanId>(_clanEquipTimes.Keys))
        {
            _clanEquipTimes[playerClan] = 0.0f;
        }

        SaveClanEquipTimes();
    }

    public CharacterClanId FavouriteClan()
    {
        // Strictly greater keeps the first clan on ties, and with all totals at zero the fallback
        // clan is returned.
        float favouriteEquipTime = 0.0f;
        CharacterClanId favouriteClan = CharacterClanId.Clan_BadMoons;
        foreach (var clanEquipTimePair in _clanEquipTimes)
        {
            if (clanEquipTimePair.Value > favouriteEquipTime)
            {
                favouriteEquipTime = clanEquipTimePair.Value;
                favouriteClan = clanEquipTimePair.Key;
            }
        }

        return favouriteClan;
    }
}
