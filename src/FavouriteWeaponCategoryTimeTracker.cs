/*
 * Accumulates how long local characters hold each weapon category and reports the category with
 * the most time. Registration stamps the character and listens for weapon switches and death. A
 * switch credits the time since the stamp to the category of the weapon being put away. Death or
 * level end credit it to the default active weapon's category and drop the character. Each credit
 * raises the update event, and totals persist as JSON.
 */
using System.Collections.Generic;
using UnityEngine;

public class FavouriteWeaponCategoryTimeTracker
{
    /// <summary>
    /// Total seconds per weapon category, seeded from the ranged, melee and grenade lists.
    /// </summary>
    private WeaponCategoryFloatDictionary _weaponEquipTimes = new WeaponCategoryFloatDictionary();

    private Dictionary<CoreEntity, float> _playerWeaponEquipTimes = new Dictionary<CoreEntity, float>();

    public delegate void OnWeaponTimerUpdated();
    public OnWeaponTimerUpdated OnWeaponTimerUpdatedEvent;

    public FavouriteWeaponCategoryTimeTracker()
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
        _playerWeaponEquipTimes.Add(player, Time.time);
        // Only the index-0 switch event is subscribed.
        player.WeaponManagerComponent.OnSwitchWeapons[0] += OnEquip;
        player.HealthComponent.OnDeathEvent += OnDeath;
    }

    protected void FillInitialDictionary()
    {
        // Several weapons can share a category, so the ContainsKey checks keep one zero entry per
        // category.
        foreach (Weapon weapon in ZENMERENGlobalSettings.AllWeapons)
        {
            if (!_weaponEquipTimes.ContainsKey(weapon.Category))
            {
                _weaponEquipTimes.Add(weapon.Category, 0.0f);
            }
        }

        foreach (Weapon meleeWeapon in ZENMERENGlobalSettings.AllMeleeWeapons)
        {
            if (!_weaponEquipTimes.ContainsKey(meleeWeapon.Category))
            {
                _weaponEquipTimes.Add(meleeWeapon.Category, 0.0f);
            }
        }

        foreach (var grenade in ZENMERENGlobalSettings.AllGrenades)
        {
            if (!_weaponEquipTimes.ContainsKey(grenade.Category))
            {
                _weaponEquipTimes.Add(grenade.Category, 0.0f);
            }
        }
    }

    public void SaveWeaponEquipTimes()
    {
        SaveData.SetString(SaveDataDefines.WeaponCategoryTimeTracker, JsonUtility.ToJson(_weaponEquipTimes));
    }

    public void LoadWeaponEquipTimes()
    {
        WeaponCategoryFloatDictionary loadedData = JsonUtility.FromJson<WeaponCategoryFloatDictionary>(SaveData.GetString(SaveDataDefines.WeaponCategoryTimeTracker));
        if (loadedData == null)
        {
            return;
        }

        foreach (KeyValuePair<WeaponCategory, float> weaponEquipTimePair in loadedData)
        {
            if (_weaponEquipTimes.ContainsKey(weaponEquipTimePair.Key))
            {
                _weaponEquipTimes[weaponEquipTimePair.Key] = weaponEquipTimePair.Value;
            }
        }
    }

    private void OnQuit()
    {
        foreach (CoreEntity player in new List<CoreEntity>(_playerWeaponEquipTimes.Keys))
        {
            if (player)
            {
                // Passing true removes the character inside RegisterWeaponTime, which is why the
                // keys are copied first.
                RegisterWeaponTime(player, player.WeaponManagerComponent.DefaultActiveWeapon, true);
            }
        }
    }

    private void OnEquip(Weapon oldWeapon, Weapon newWeapon, int slot)
    {
        // The character is found from the new weapon's owner; with no new weapon the player is
        // null and nothing is credited.
        CoreEntity player = newWeapon ? newWeapon.Owner : null;
        RegisterWeaponTime(player, oldWeapon);
    }

    private void OnDeath(HealthComponent context, CoreEntity source, EDamageType killingDamageType)
    {
        // Untracked characters are ignored so that non-local or already removed characters add no
        // time.
        if (!context || !_playerWeaponEquipTimes.ContainsKey(context.CoreEntity))
        {
            return;
        }

        RegisterWeaponTime(context.CoreEntity, context.WeaponManagerComponent.DefaultActiveWeapon, true);
    }

    private void RegisterWeaponTime(CoreEntity player, Weapon weapon, bool removePlayer = false)
    {
        if (!weapon || !player || !_playerWeaponEquipTimes.ContainsKey(player))
        {
            return;
        }

        // An unlisted category only restarts the interval, discarding the time since the last
        // stamp.
        if (!_weaponEquipTimes.ContainsKey(weapon.Category))
        {
            _playerWeaponEquipTimes[player] = Time.time;
            return;
        }
        // E.g. stamped at 30 s and switching away at 45 s adds 15 s to the old weapon's category.
        _weaponEquipTimes[weapon.Category] += Time.time - _playerWeaponEquipTimes[player];
        OnWeaponTimerUpdatedEvent?.Invoke();
        _playerWeaponEquipTimes[player] = Time.time;
        if (removePlayer)
        {
            _playerWeaponEquipTimes.Remove(player);
        }
    }

    public void ResetWeaponEquipTimes()
    {
        foreach (WeaponCategory weaponCategory in new List<WeaponCategory>(_weaponEquipTimes.Keys))
        {
            _weaponEquipTimes[weaponCategory] = 0.0f;
        }

        SaveWeaponEquipTimes();
    }

    public WeaponCategory FavouriteWeaponCategory()
    {
        // Ties keep the first category found, and all-zero totals yield WeaponCategory.None.
        float favouriteEquipTime = 0.0f;
        WeaponCategory favouriteWeaponCategory = WeaponCategory.None;
        foreach (var weaponEquiTimePair in _weaponEquipTimes)
        {
            if (weaponEquiTimePair.Value > favouriteEquipTime)
            {
                favouriteEquipTime = weaponEquiTimePair.Value;
                favouriteWeaponCategory = weaponEquiTimePair.Key;
            }
        }

        return favouriteWeaponCategory;
    }
}
