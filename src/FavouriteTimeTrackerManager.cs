/*
 * Owns one lazily created instance holding the four favourite trackers and exposes them through
 * static members. Every static entry goes through Initialize, which on first use builds the
 * trackers, wires each tracker's update event to SaveTrackers and loads saved data. A single
 * tracker update therefore saves all four trackers. Characters reach the hat, clan and weapon
 * trackers through the player's character-assignment event.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "FavouriteTimeTrackerManager", menuName = "Custom/Stats/Favourite time tracker manager")]
public class FavouriteTimeTrackerManager : ScriptableObject
{
    /// <summary>
    /// Created at runtime with CreateInstance rather than loaded from an asset.
    /// </summary>
    protected static FavouriteTimeTrackerManager _instance;

    private FavouriteHatTimeTracker _hatTimeTracker;
    private FavouriteClanTimeTracker _clanTimeTracker;
    private FavouriteWeaponCategoryTimeTracker _weaponCategoryTimeTracker;
    private FavouriteVersusMapPlayCountTracker _versusMapPlayCountTracker;

    /// <summary>
    /// Forces initialization, so the first read also loads saved totals.
    /// </summary>
    public static HatDescription FavouriteHat
    {
        get
        {
            return Initialize()._hatTimeTracker.FavouriteHat();
        }
    }

    public static CharacterClanId FavouriteClan
    {
        get
        {
            return Initialize()._clanTimeTracker.FavouriteClan();
        }
    }

    public static WeaponCategory FavouriteWeaponCategory
    {
        get
        {
            return Initialize()._weaponCategoryTimeTracker.FavouriteWeaponCategory();
        }
    }

    public static LevelDescription FavouriteVersusLevel
    {
        get
        {
            return Initialize()._versusMapPlayCountTracker.FavouriteVersusLevel();
        }
    }

    public static void Init()
    {
        //Just initialize the instance
        Initialize();
    }
    private static FavouriteTimeTrackerManager Initialize()
    {
        if (_instance == null)
        {
            // The instance is stored before LoadTrackers runs because LoadTrackers calls
            // Initialize again; with _instance still null that call would recurse endlessly.
            _instance = CreateInstance<FavouriteTimeTrackerManager>();
            // Tracker constructors fill their tables and subscribe to the level-end event, and the
            // trackers must exist before loading calls into them.
            _instance.InitializeTrackers();
            LoadTrackers();
        }
        return _instance;
    }

    private void InitializeTrackers()
    {
        _hatTimeTracker = new FavouriteHatTimeTracker();
        _hatTimeTracker.OnHatTimerUpdatedEvent += SaveTrackers;

        _clanTimeTracker = new FavouriteClanTimeTracker();
        _clanTimeTracker.OnClanTimerUpdatedEvent += SaveTrackers;

        _weaponCategoryTimeTracker = new FavouriteWeaponCategoryTimeTracker();
        _weaponCategoryTimeTracker.OnWeaponTimerUpdatedEvent += SaveTrackers;

        _versusMapPlayCountTracker = new FavouriteVersusMapPlayCountTracker();
        _versusMapPlayCountTracker.OnPlayCountUpdatedEvent += SaveTrackers;
    }

    public static void RegisterPlayer(ZENMERENPlayer player)
    {
        Initialize().RegisterPlayer_Internal(player);
    }
    private void RegisterPlayer_Internal(ZENMERENPlayer player)
    {
        // The versus map tracker is not hooked here since it reads the current level at level end
        // rather than following characters.
        player.OnAssignedPlayerCharacter += _hatTimeTracker.RegisterPlayerCharacter;
        player.OnAssignedPlayerCharacter += _clanTimeTracker.RegisterPlayerCharacter;
        player.OnAssignedPlayerCharacter += _weaponCategoryTimeTracker.RegisterPlayerCharacter;
    }

    public static void SaveTrackers()
    {
        Initialize().SaveTrackers_Internal();
    }
    private void SaveTrackers_Internal()
    {
        // Saving writes every tracker, whichever one raised its update event.
        _hatTimeTracker.SaveHatEquipTimes();
        _clanTimeTracker.SaveClanEquipTimes();
        _weaponCategoryTimeTracker.SaveWeaponEquipTimes();
        _versusMapPlayCountTracker.SaveVersusLevelsPlayCount();
    }

    public static void LoadTrackers()
    {
        Initialize().LoadTrackers_Internal();
    }
    private void LoadTrackers_Internal()
    {
        _hatTimeTracker.LoadHatEquipTimes();
        _clanTimeTracker.LoadClanEquipTimes();
        _weaponCategoryTimeTracker.LoadWeaponEquipTimes();
        _versusMapPlayCountTracker.LoadVersusLevelPlayCount();
    }

    public static void ResetTrackers()
    {
        Initialize().ResetTrackers_Internal();
    }
    private void ResetTrackers_Internal()
    {
        // Each reset zeroes its totals and saves immediately, overwriting the stored data.
        _hatTimeTracker.ResetHatEquipTimes();
        _clanTimeTracker.ResetClanEquipTimes();
        _weaponCategoryTimeTracker.ResetWeaponEquipTimes();
        _versusMapPlayCountTracker.ResetVersusLevelsPlayCount();
    }
}
