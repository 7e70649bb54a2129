/*
 * Accumulates play time per hat for local characters and picks the hat with the most. Each
 * character is stamped with Time.time on registration. Death or level end adds the time since the
 * stamp to the owner's selected hat, raises the update event and drops the character. Totals are
 * saved as JSON, and loading only updates hats the initial fill already listed.
 */
using System.Collections.Generic;
using UnityEngine;

public class FavouriteHatTimeTracker
{
    /// <summary>
    /// Total seconds per hat description, pre-filled with zero for every non-null hat in the
    /// reference list.
    /// </summary>
    private HatDescFloatDictionary _hatEquipTimes = new HatDescFloatDictionary();

    private Dictionary<CoreEntity, float> _playerHatEquipTimes = new Dictionary<CoreEntity, float>();

    public delegate void OnHatTimerUpdated();
    public OnHatTimerUpdated OnHatTimerUpdatedEvent;

    public FavouriteHatTimeTracker()
    {
        FillInitialDictionary();

        LevelManager.OnLevelEnded += OnQuit;
    }

    public void RegisterPlayerCharacter(CoreEntity player)
    {
        if(!player.IsLocal)
        {
            return;
        }
        // Dictionary.Add throws if this entity is already being tracked.
        _playerHatEquipTimes.Add(player, Time.time);
        player.HealthComponent.OnDeathEvent += OnDeath;
    }

    protected void FillInitialDictionary()
    {
        foreach (HatDescription hatDesc in PUNHatReferenceManager.All)
        {
            // Null entries in the reference list are skipped so they never become keys.
            if (!hatDesc)
            {
                continue;
            }

            if (!_hatEquipTimes.ContainsKey(hatDesc))
            {
                _hatEquipTimes.Add(hatDesc, 0.0f);
            }
        }
    }

    public void SaveHatEquipTimes()
    {
        SaveData.SetString(SaveDataDefines.HatTimeTracker, JsonUtility.ToJson(_hatEquipTimes));
    }

    public void LoadHatEquipTimes()
    {
        HatDescFloatDictionary loadedData = JsonUtility.FromJson<HatDescFloatDictionary>(SaveData.GetString(SaveDataDefines.HatTimeTracker));
        if (loadedData == null)
        {
            return;
        }

        foreach (KeyValuePair<HatDescription, float> hatEquipTimePair in loadedData)
        {
            if (_hatEquipTimes.ContainsKey(hatEquipTimePair.Key))
            {
                _hatEquipTimes[hatEquipTimePair.Key] = hatEquipTimePair.Value;
            }
        }
    }

    private void OnQuit()
    {
        // A copy of the keys is needed because entries are removed while looping.
        foreach (CoreEntity player in new List<CoreEntity>(_playerHatEquipTimes.Keys))
        {
            if (player)
            {
                RegisterHatTime(player);
                _playerHatEquipTimes.Remove(player);
            }
        }
    }

    private void OnDeath(HealthComponent context, CoreEntity source, EDamageType killingDamageType)
    {
        if (!context)
        {
            return;
        }

        RegisterHatTime(context.CoreEntity);
        _playerHatEquipTimes.Remove(context.CoreEntity);
    }

    private void RegisterHatTime(CoreEntity player)
    {
        if (!player || !_playerHatEquipTimes.ContainsKey(player))
        {
            return;
        }

        ZENMERENPlayer owner = player.Owner;
        if (!owner)
        {
            return;
        }

        HatDescription hatDesc = owner.Loadout.SelectedHat;
        // No time is credited when no hat is selected or the hat is unlisted, but the stamp below
        // still resets.
        if (hatDesc && _hatEquipTimes.ContainsKey(hatDesc))
        {
            // E.g. a stamp of 5 s and a current time of 125 s adds 120 s.
            _hatEquipTimes[hatDesc] += Time.time - _playerHatEquipTimes[player];
            OnHatTimerUpdatedEvent?.Invoke();
        }
        _playerHatEquipTimes[player] = Time.time;
    }

    public void ResetHatEquipTimes()
    {
        foreach (HatDescription playerHat in new List<HatDescription>(_hatEquipTimes.Keys))
        {
            _hatEquipTimes[playerHat] = 0.0f;
        }

        SaveHatEquipTimes();
    }

    public HatDescription FavouriteHat()
    {
        float favouriteEquipTime = 0.0f;
        HatDescription favouriteHat = null;
        foreach (var playerHatPair in _hatEquipTimes)
        {
            // Only strictly larger totals win, so ties keep the earlier hat and all-zero totals
            // return null.
            if (playerHatPair.Value > favouriteEquipTime)
            {
                favouriteEquipTime = playerHatPair.Value;
                favouriteHat = playerHatPair.Key;
            }
        }

        return favouriteHat;
    }
}
