/*
 * Central list of the string keys under which values are stored through SaveData, plus one key
 * that changes with the game mode.
 */
using UnityEngine;

public class SaveDataDefines
{
    /// <summary>
    /// Resolves on each access, so versus and campaign loadouts are kept under separate keys.
    /// </summary>
    public static string SavedWeaponLoadout
    {
        get
        {
            if (GameSettings.IsVersus)
            {
                return SavedWeaponLoadoutVersus;
            }
            else
            {
                return SavedWeaponLoadoutCampaign;
            }
        }
    }
        
    public static readonly string SelectedCampaignMapID = "SelectedCampaignMap";
    public static readonly string SelectedVersusMapID = "SelectedVersusMap";
    public static readonly string SelectedDifficulty = "SelectedDifficulty";

    public static readonly string LastActiveCheckpoint = "LastActiveCheckpoint";
    public static readonly string FirstTime = "FirstTime";
    public static readonly string Playtime = "Playtime";
    public static readonly string Currency = "Currency";
    public static readonly string UnlockedWeapons = "UnlockedWeapons";
    public static readonly string UnlockedHats = "UnlockedHats";
    public static readonly string CompletedLevels = "CompletedLevels";

    public static readonly string SavedWeaponLoadoutCampaign = "WeaponLoadout";
    public static readonly string SavedWeaponLoadoutVersus = "WeaponLoadoutVersus";
    public static readonly string SavedActiveWeapon = "CurrentActiveWeapon";
    public static readonly string SavedStikkBombAmmoRemaining = "StikkBombAmmoRemaining";
    public static readonly string SavedCharacterClass = "CharacterClass";
    public static readonly string SavedCharacterClan = "CharacterClan";
    public static readonly string SavedCharacterHatIndex = "CharacterHat";

    public static readonly string SavedStats = "SavedStats";
    public static readonly string SavedAchievements = "SavedAchievements";
        
    public static readonly string HatTimeTracker = "HatTimeTracker";
    public static readonly string ClanTimeTracker = "ClanTimeTracker";
    public static readonly string VersusMapPlayCountTracker = "VersusMapPlayCountTracker";
    public static readonly string WeaponCategoryTimeTracker = "WeaponCategoryTimeTracker";
        
    // Options
    public static readonly string Options_Gore = "GoreEnabled";
    /// <summary>
    /// Options stores toggles under the ToggleOptions member names, such as Gore, not under keys
    /// like this one.
    /// </summary>
    public static readonly string Options_Subtitles = "SubtitlesEnabled";
    public static readonly string Options_Language = "SelectedLanguage";

    /// <summary>
    /// Read by Options to decide whether a resolution was saved, and written on first load from the
    /// monitor's resolution.
    /// </summary>
    public static readonly string Options_ResolutionWidth = "SelectedResolutionWidth";
    public static readonly string Options_ResolutionHeight = "SelectedResolutionHeight";
    /// <summary>
    /// Derived from type names, so renaming FullScreenMode or FramerateSetting changes the key and
    /// loses the saved value.
    /// </summary>
    public static readonly string Options_WindowMode = $"EnumDropdown_{typeof(FullScreenMode)}";
    public static readonly string Options_Vsync = "VsyncEnabled";
    public static readonly string Options_MaxFramerate = "MaxFramerate";
    /// <summary>
    /// Interpolating a Type gives its full name, so this key is EnumDropdown_FramerateSetting,
    /// while the window-mode key above carries the UnityEngine namespace.
    /// </summary>
    public static readonly string Options_Framerate = $"EnumDropdown_{typeof(FramerateSetting)}";
    /// <summary>
    /// Options saves volumes under the AudioTypes member names, such as Master, not under these
    /// keys.
    /// </summary>
    public static readonly string Options_MasterVolume = "MasterVolume";
    public static readonly string Options_MusicVolume = "MusicVolume";
    public static readonly string Options_SoundEffectsVolume = "SoundEffectsVolume";
    public static readonly string Options_BackgroundVolume = "BackgroundVolume";
    public static readonly string Options_VoiceVolume = "VoiceVolume";

    /// <summary>
    /// Keys under which room creation choices are stored.
    /// </summary>
    public readonly static string RoomCreation_Public = "RoomPublic";
    public readonly static string RoomCreation_Versus = "RoomVersus";
    public readonly static string RoomCreation_Hotjoin = "RoomHotjoin";
    public readonly static string RoomCreation_RoomName = "RoomRoomName";

    public static readonly string SelectedRegion = "SelectedRegion";
    public static readonly string SelectedVersusSetting = "SelectedVersusSetting";
    
    /// <summary>
    /// Read and written by SaveData.Init and re-stamped by DeleteAll; its stored value decides
    /// whether saved data is kept.
    /// </summary>
    public static readonly string SaveDataVersion = "SaveDataVersion";
}
