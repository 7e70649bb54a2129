/*
 * Checks persistence end to end with xUnit. Values go through SaveData, ProfileManager, the reset
 * components, GameSettings and the Options controls. NewStart then simulates a restart, and each
 * test checks what comes back. The constructor builds one small world of two campaign levels, two
 * versus levels, two weapons and two hats. It registers every asset behind ManagerReferences under
 * a key so the game's own loaders find it, then performs a first NewStart. Static game state
 * outlives a single test, so a value meant to survive a restart must be written with
 * SaveData.WriteSaveData before NewStart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using TMPro;
using Xunit;

/// <summary>
/// The save data store, profile progress, reset, game selection and options, through the
/// game's own classes on the engine stand-in.
/// </summary>
public class SaveProfileOptionsTests : GameTest
{
    /// <summary>
    /// The file that SaveData reads and writes. The first fact asserts it exists before that test
    /// has written anything.
    /// </summary>
    private static readonly string SavePath = Path.Combine(DataPath, "savedData.sav");

    /// <summary>
    /// Each level's UniqueID and scene both use its name. The GameSettings tests compare restored
    /// UniqueID strings against these names.
    /// </summary>
    private readonly LevelDescription _level1 = Level("level-1");
    private readonly LevelDescription _level2 = Level("level-2");
    private readonly LevelDescription _versus1 = Level("versus-1");
    private readonly LevelDescription _versus2 = Level("versus-2");
    /// <summary>
    /// _startingShoota and _startingHat are the only starting unlocks in the global settings, so
    /// they are all that a cleared profile should hold. The bought weapon and hat appear only in
    /// the full lists.
    /// </summary>
    private readonly Weapon _startingShoota;
    private readonly Weapon _boughtSlugga;
    private readonly HatDescription _startingHat;
    private readonly HatDescription _boughtHat;

    public SaveProfileOptionsTests()
    {
        // The hashes 101 and 202 are the UniqueHash keys of the weapon dictionary. The
        // unreadable-entries test writes "202" to mean _boughtSlugga.
        _startingShoota = MakeWeapon("shoota", 101, WeaponCategory.Shoota);
        _boughtSlugga = MakeWeapon("slugga", 202, WeaponCategory.Slugga);
        // Hat indices 0 and 1. Index 1 is what the saved hat index and the "|7|1" entry refer to
        // as _boughtHat.
        _startingHat = MakeHat(0);
        _boughtHat = MakeHat(1);

        LevelCollection levels = ScriptableObject.CreateInstance<LevelCollection>();
        // List order matters. The first campaign level is the one that stays unlocked after a
        // reset, and the fallback for an unknown saved map is the first entry of each list.
        SetField(levels, "_campaignLevels", new List<LevelDescription> { _level1, _level2 });
        SetField(levels, "_versusLevels", new List<LevelDescription> { _versus1, _versus2 });

        ZENMERENGlobalSettings settings = ScriptableObject.CreateInstance<ZENMERENGlobalSettings>();
        // _allWeapons holds both weapons, but only the shoota is a starting weapon. A fresh or
        // reset profile therefore unlocks the shoota alone.
        SetField(settings, "_allWeapons", new List<Weapon> { _startingShoota, _boughtSlugga });
        SetField(settings, "_unlockedStartingWeapons", new List<Weapon> { _startingShoota });
        SetField(settings, "_unlockedStartingHats", new List<HatDescription> { _startingHat });

        GGWPUNWeaponReferenceManager weapons = ScriptableObject.CreateInstance<GGWPUNWeaponReferenceManager>();
        // Maps each weapon's UniqueHash to its category and an asset reference keyed by the
        // weapon's name. The same name is registered with AddressablesStandIn, so a reference
        // loaded from save data can resolve to the instance the test compares against.
        GGWPUNWeaponReferenceManager.IntHashWeaponDescriptionDictionary weaponReferences = new GGWPUNWeaponReferenceManager.IntHashWeaponDescriptionDictionary();
        foreach (Weapon weapon in new[] { _startingShoota, _boughtSlugga })
        {
            weaponReferences[weapon.UniqueHash] = new GGWPUNWeaponReferenceManager.WeaponDescription { WeaponCategory = weapon.Category, AssetReference = new AssetReferenceT<Weapon>(weapon.name) };
            AddressablesStandIn.Register(weapon.name, weapon);
        }
        SetField(weapons, "_dicWeaponReferences", weaponReferences);

        PUNHatReferenceManager hats = ScriptableObject.CreateInstance<PUNHatReferenceManager>();
        // Both hats are known to the hat manager. This lets saved hat indices 0 and 1 resolve,
        // while an index such as 7 has no hat.
        SetField(hats, "_collection", new List<HatDescription> { _startingHat, _boughtHat });

        ManagerReferences references = ScriptableObject.CreateInstance<ManagerReferences>();
        // Each Reference call sets one asset-reference field of ManagerReferences by its key and
        // registers the asset under that same key. The field and the asset therefore always agree.
        Reference(references, "_levelCollectionAssetReference", "LevelCollection", levels);
        Reference(references, "_globalSettingsAssetReference", "GlobalSettings", settings);
        Reference(references, "_WeaponReferenceManagerAssetReference", "WeaponReferences", weapons);
        Reference(references, "_hatReferenceManagerAssetReference", "HatReferences", hats);
        AchievementManager achievements = ScriptableObject.CreateInstance<AchievementManager>();
        // Given empty lists, so these managers have nothing to track in these tests.
        SetField(achievements, "_achievements", new List<AchievementItem>());
        StatManager stats = ScriptableObject.CreateInstance<StatManager>();
        SetField(stats, "_stats", new List<StatItem>());
        Reference(references, "_achievementManagerAssetReference", "AchievementManager", achievements);
        Reference(references, "_statManagerAssetReference", "StatManager", stats);
        VersusSettingsLibrary versusSettings = ScriptableObject.CreateInstance<VersusSettingsLibrary>();
        versusSettings.AllVersusSettings = new VersusSettingsObjectDictionary();
        // One VersusSettings per VersusMode value, so a lookup for any mode, such as Juggernaut in
        // the GameSettings test, finds an entry.
        foreach (VersusMode mode in Enum.GetValues(typeof(VersusMode)))
        {
            versusSettings.AllVersusSettings[mode] = ScriptableObject.CreateInstance<VersusSettings>();
        }
        Reference(references, "_versusSettingsLibraryAssetReference", "VersusSettingsLibrary", versusSettings);
        Reference(references, "_globalReferencesAssetReference", "GlobalReferences", ScriptableObject.CreateInstance<GlobalReferences>());
        // The ManagerReferences object is registered under its own name. The other managers are
        // reached through it.
        ResourcesStandIn.Register("ManagerReferences", references);

        // A static flag that carries over between tests. With it false, GameSettings.SelectedLevel
        // follows the campaign pick, as one test asserts.
        GameSettings.IsVersus = false;
        NewStart();
    }

    // ---------- 1. Save data store ----------

    [Fact]
    public void SaveData_WrittenValuesComeBackFromTheFileOnTheNextStart()
    {
        // The constructor's start has already produced the file, before this test writes anything.
        Assert.True(File.Exists(SavePath));
        SaveData.SetInt("Lives", 3);
        SaveData.SetFloat("Volume", 0.25f);
        SaveData.SetString("Name", "Gork");
        SaveData.SetBool("Flag", false);
        // Without this write the four values would exist only in memory, and NewStart would drop
        // them.
        SaveData.WriteSaveData();

        NewStart();

        // Each default differs from the stored value, so a read that fell back to its default
        // would fail the assert.
        Assert.Equal(3, SaveData.GetInt("Lives", -1));
        Assert.Equal(0.25f, SaveData.GetFloat("Volume", -1));
        Assert.Equal("Gork", SaveData.GetString("Name", "none"));
        Assert.False(SaveData.GetBool("Flag", true));
    }

    /// <summary>
    /// Version 2 is the current one. Stored versions 1 and 3 both differ from it, so older and
    /// newer data are wiped alike, and only a matching version keeps Progress at 7.
    /// </summary>
    [Theory]
    [InlineData(1, true)]
    [InlineData(3, true)]
    [InlineData(2, false)]
    public void SaveData_InitWipesDataOfAnotherVersionAndStampsTheCurrentOne(int storedVersion, bool wiped)
    {
        SaveData.SetInt(SaveDataDefines.SaveDataVersion, storedVersion);
        SaveData.SetInt("Progress", 7);
        SaveData.WriteSaveData();

        NewStart();

        // Whether wiped or not, the version key reads 2 after the start.
        Assert.Equal(2, SaveData.GetInt(SaveDataDefines.SaveDataVersion, 0));
        Assert.Equal(wiped ? 0 : 7, SaveData.GetInt("Progress", 0));
    }

    [Fact]
    public void SaveData_AnEmptyFileIsNotParsedAndGetsTheCurrentVersion()
    {
        // An empty file stands for a save with no content at all.
        File.WriteAllText(SavePath, "");

        NewStart();
        // Writing after the start shows that the version stamped during Init reaches the file. The
        // Contains check looks for the key's name in the file's text.
        SaveData.WriteSaveData();

        Assert.Equal(2, SaveData.GetInt(SaveDataDefines.SaveDataVersion, 0));
        Assert.Contains(SaveDataDefines.SaveDataVersion, File.ReadAllText(SavePath));
    }

    [Fact]
    public void SaveData_AReadOfAMissingKeyKeepsItsDefaultAndADeletedKeyIsGoneAfterTheNextStart()
    {
        SaveData.SetString("Doomed", "x");
        SaveData.WriteSaveData();

        // A read of a missing key does more than return the default. After the write and restart
        // below, a read with default 9 still gives 5, so this first read stored 5 under "Fresh".
        Assert.Equal(5, SaveData.GetInt("Fresh", 5));
        // DeleteKey takes effect in memory at once, and after the write the key is also absent
        // from the file.
        SaveData.DeleteKey("Doomed");
        Assert.False(SaveData.HasKey("Doomed"));
        SaveData.WriteSaveData();
        NewStart();

        Assert.Equal(5, SaveData.GetInt("Fresh", 9));
        Assert.False(SaveData.HasKey("Doomed"));
    }

    [Fact]
    public void SaveData_HasKeyAlsoFindsAKeyThatOnlyPlayerPrefsHolds()
    {
        // Written straight to PlayerPrefs, bypassing SaveData. SaveData.HasKey and GetInt both
        // fall back to it.
        PlayerPrefs.SetInt("OldKey", 4);

        Assert.True(SaveData.HasKey("OldKey"));
        Assert.Equal(4, SaveData.GetInt("OldKey", 0));
    }

    /// <summary>
    /// GetBool is true only for a stored 1. A stored 2 reads as false, and the default true is
    /// ignored whenever the key exists.
    /// </summary>
    [Theory]
    [InlineData(1, true)]
    [InlineData(0, false)]
    [InlineData(2, false)]
    public void SaveData_OnlyAStoredOneReadsAsTrue(int stored, bool expected)
    {
        SaveData.SetInt("Flag", stored);

        Assert.Equal(expected, SaveData.GetBool("Flag", true));
    }

    // ---------- 2. Profile progress ----------

    [Fact]
    public void Profile_ProgressComesBackAfterAWriteAndANewStart()
    {
        // Loading first makes the unlock lists start from the saved and starting entries before
        // anything is added.
        ProfileManager.LoadProfileProgress();
        ProfileManager.AddCurrency(50);
        // 50 added minus 20 removed leaves the 30 checked after the restart. RemoveCurrency
        // returns true because 20 does not exceed the balance.
        Assert.True(ProfileManager.RemoveCurrency(20));
        ProfileManager.UnlockWeapon(_boughtSlugga);
        ProfileManager.UnlockHat(_boughtHat);
        // Set before completing the level, so the completion records Hard.
        // LevelCompletedDifficulty returns that value later.
        GameSettings.SelectedDifficulty = Difficulty.Hard;
        ProfileManager.CompleteCampaignLevel(_level1);
        // The active scene in effect while the pickup with unique ID 5 is registered.
        GGWPUNLevelLoadManager.ActiveScene = _level1.Scene;
        CollectablePickup pickup = new GameObject("Teeth").AddComponent<CollectablePickup>();
        SetField(pickup, "_uniqueID", 5);
        ProfileManager.RegisterCollectedPickup(pickup);
        // A loadout with two category slots. Only the Slugga slot is filled, and the loadout is
        // saved for player slot 2.
        WeaponLoadout loadout = new WeaponLoadout(new[] { WeaponCategory.Shoota, WeaponCategory.Slugga });
        loadout[WeaponCategory.Slugga] = _boughtSlugga;
        ProfileManager.SaveWeaponLoadout(loadout, 2);
        // Class for player 1, clan for player 3 and hat index 1 for player 3. Each must come back
        // in the matching array position.
        ProfileManager.SaveCharacterClass(CharacterClassId.WeirdBoy, 1);
        ProfileManager.SaveCharacterClan(CharacterClanId.Clan_Goffs, 3);
        ProfileManager.SaveCharacterHatIndex(1, 3);
        SaveData.WriteSaveData();

        NewStart();
        ProfileManager.LoadProfileProgress();

        Assert.Equal(30, ProfileManager.Currency);
        Assert.True(ProfileManager.HasUnlockedWeapon(_startingShoota));
        Assert.True(ProfileManager.HasUnlockedWeapon(_boughtSlugga));
        Assert.True(ProfileManager.IsHatUnlocked(_boughtHat));
        Assert.True(ProfileManager.IsLevelComplete(_level1));
        Assert.Equal(Difficulty.Hard, ProfileManager.LevelCompletedDifficulty(_level1));
        Assert.False(ProfileManager.IsLevelComplete(_level2));
        Assert.True(ProfileManager.HasCollectedPickup(pickup));
        Assert.Equal(_boughtSlugga, ProfileManager.SavedWeaponLoadout[2][WeaponCategory.Slugga]);
        Assert.Equal(CharacterClassId.WeirdBoy, ProfileManager.SavedCharacterClassArray[1]);
        Assert.Equal(CharacterClanId.Clan_Goffs, ProfileManager.SavedCharacterClanArray[3]);
        Assert.Equal(1, ProfileManager.SavedHatIndices[3]);
    }

    [Fact]
    public void Profile_RemoveCurrencyRefusesMoreThanTheBalanceAndKeepsIt()
    {
        ProfileManager.LoadProfileProgress();
        ProfileManager.AddCurrency(10);

        // Asking for 11 from a balance of 10 is refused and leaves the balance at 10. Asking for
        // exactly 10 is allowed and leaves 0.
        Assert.False(ProfileManager.RemoveCurrency(11));
        Assert.Equal(10, ProfileManager.Currency);
        Assert.True(ProfileManager.RemoveCurrency(10));
        Assert.Equal(0, ProfileManager.Currency);
    }

    [Fact]
    public void Profile_UnreadableOrUnknownSavedEntriesAreSkippedAndTheFirstLevelStaysUnlocked()
    {
        // Entries are separated by '|'. Among the weapons, "x" is not a number and 999 matches no
        // UniqueHash, so only 202 (_boughtSlugga) is taken. Among the hats, the empty entry and 7
        // are skipped, and 1 unlocks _boughtHat.
        SaveData.SetString(SaveDataDefines.UnlockedWeapons, "x|999|202");
        SaveData.SetString(SaveDataDefines.UnlockedHats, "|7|1");

        ProfileManager.LoadProfileProgress();

        Assert.Contains(_boughtSlugga, ProfileManager.UnlockedWeapons);
        Assert.True(ProfileManager.IsHatUnlocked(_boughtHat));
        // No level was completed, yet the first campaign level is unlocked and the second is not.
        Assert.True(ProfileManager.IsLevelUnlocked(_level1));
        Assert.False(ProfileManager.IsLevelUnlocked(_level2));
    }

    [Fact]
    public void Profile_PlayersWithoutTheirOwnLoadoutTakePlayerOnesAndShortSavedArraysArePadded()
    {
        // Only player 0's loadout is saved. Its Shoota slot is never set here, so the starting
        // shoota fills it on load.
        WeaponLoadout first = new WeaponLoadout(new[] { WeaponCategory.Shoota, WeaponCategory.Slugga });
        first[WeaponCategory.Slugga] = _boughtSlugga;
        ProfileManager.LoadProfileProgress();
        ProfileManager.SaveWeaponLoadout(first, 0);
        // Arrays shorter than the four player slots. After loading, the class array is padded with
        // the enum default and the hat indices with -1.
        SaveData.SetString(SaveDataDefines.SavedCharacterClass, JsonArrayHelper.ToJson(new[] { CharacterClassId.BeastSnagga }));
        SaveData.SetString(SaveDataDefines.SavedCharacterHatIndex, JsonArrayHelper.ToJson(new[] { 1, 0 }));
        SaveData.WriteSaveData();

        NewStart();
        ProfileManager.LoadProfileProgress();

        // Player 3 has no saved loadout, so it takes player 0's: the bought slugga plus the
        // starting shoota.
        Assert.Equal(_boughtSlugga, ProfileManager.SavedWeaponLoadout[3][WeaponCategory.Slugga]);
        Assert.Equal(_startingShoota, ProfileManager.SavedWeaponLoadout[3][WeaponCategory.Shoota]);
        Assert.Equal(new[] { CharacterClassId.BeastSnagga, default(CharacterClassId), default(CharacterClassId), default(CharacterClassId) }, ProfileManager.SavedCharacterClassArray);
        Assert.Equal(new[] { 1, 0, -1, -1 }, ProfileManager.SavedHatIndices);
    }

    // ---------- 3. Reset ----------

    [Fact]
    public void Reset_ProgressButtonClearsTheProfileAndUnlocksTheFirstLevelAgain()
    {
        // Turns on PhotonNetwork offline mode before the reset component is used.
        PhotonOffline();
        MakeProgress();
        // One frame runs so the component's start-up code has run before the click.
        Button button = UiObject<ResetProgressButton>("ResetProgress").GetComponent<Button>();
        EngineLoop.RunFrame();

        button.onClick.Invoke();
        // Writing and restarting shows that the reset cleared the file as well as the in-memory
        // profile.
        SaveData.WriteSaveData();
        NewStart();
        ProfileManager.LoadProfileProgress();

        AssertProgressCleared();
    }

    [Fact]
    public void Reset_WhatIsSavedAfterAProgressResetSurvivesTheNextStart()
    {
        MakeProgress();
        Button button = UiObject<ResetProgressButton>("ResetProgress").GetComponent<Button>();
        EngineLoop.RunFrame();
        button.onClick.Invoke();

        // The reset left currency at 0, and 5 is added afterwards. Reading 5 after the restart
        // shows that progress saved after a reset is not replaced by the cleared state.
        ProfileManager.AddCurrency(5);
        SaveData.WriteSaveData();
        NewStart();
        ProfileManager.LoadProfileProgress();

        Assert.Equal(5, ProfileManager.Currency);
    }

    [Fact]
    public void Reset_ProgressOnOpenWindowClearsTheProfileWhenItStarts()
    {
        PhotonOffline();
        MakeProgress();

        // No click is involved. The window clears the profile during its first frame.
        new GameObject("ResetWindow").AddComponent<ResetProgressOnOpenWindow>();
        EngineLoop.RunFrame();
        SaveData.WriteSaveData();
        NewStart();
        ProfileManager.LoadProfileProgress();

        AssertProgressCleared();
    }

    [Fact]
    public void Reset_CheckpointButtonForgetsTheCheckpointAndTheSavedAmmo()
    {
        PhotonOffline();
        Checkpoint.LastActivatedCheckpointID = 4;
        // The ammo key for index "2" is the define with "2" appended. The checkpoint reset removes
        // that key.
        SaveData.SetInt(SaveDataDefines.SavedStikkBombAmmoRemaining + "2", 3);
        Button button = UiObject<ResetCheckpoint>("ResetCheckpoint").GetComponent<Button>();
        EngineLoop.RunFrame();

        button.onClick.Invoke();

        Assert.Equal(-1, Checkpoint.LastActivatedCheckpointID);
        Assert.False(SaveData.HasKey(SaveDataDefines.SavedStikkBombAmmoRemaining + "2"));
    }

    [Fact]
    public void Reset_CheckpointButtonWithAConfirmStepResetsOnlyOnceTheButtonIsSelected()
    {
        PhotonOffline();
        Checkpoint.LastActivatedCheckpointID = 4;
        GameObject go = new GameObject("ResetCheckpoint");
        SelectConfirmButton confirm = go.AddComponent<SelectConfirmButton>();
        go.AddComponent<ResetCheckpoint>();
        EngineLoop.RunFrame();

        // A click before the button has been selected leaves the checkpoint at 4.
        confirm.onClick.Invoke();
        Assert.Equal(4, Checkpoint.LastActivatedCheckpointID);

        // Only after OnSelect and a few frames does the next click reset the checkpoint to -1.
        confirm.OnSelect(null);
        EngineLoop.RunFrames(5);
        confirm.onClick.Invoke();
        Assert.Equal(-1, Checkpoint.LastActivatedCheckpointID);
    }

    [Fact]
    public void Reset_UnlockedWeaponsToCampaignDropsTheVersusWeapons()
    {
        ProfileManager.LoadProfileProgress();
        // Puts _boughtSlugga in the unlocked list, as the following assert confirms.
        ProfileManager.MakeUsableVersusWeaponsAvailable();
        Assert.Contains(_boughtSlugga, ProfileManager.UnlockedWeapons);

        // No frame is run. The drop to the campaign weapons has already happened when AddComponent
        // returns on the active object.
        new GameObject("Store").AddComponent<ResetUnlockedWeaponsToCampaign>();

        Assert.Equal(new[] { _startingShoota }, ProfileManager.UnlockedWeapons);
    }

    // ---------- 4. Game selection ----------

    [Fact]
    public void GameSettings_SelectionsAreSavedAndRestoredOnTheNextStart()
    {
        // Clearing the fields first ensures the values below come only from the public setters.
        ForgetGameSettings();
        GameSettings.SelectedCampaignLevel = _level2;
        GameSettings.SelectedVersusLevel = _versus2;
        GameSettings.SelectedDifficulty = Difficulty.Hard;
        GameSettings.SelectedVersusMode = VersusMode.Juggernaut;
        // The setters' values reach the file only through this write. After the restart they are
        // read back by LoadGameSettings.
        SaveData.WriteSaveData();

        NewStart();
        // The static fields survive NewStart, so they are forgotten again. That way the asserts
        // below can only be met from the saved data.
        ForgetGameSettings();
        GameSettings.LoadGameSettings();

        Assert.Equal("level-2", GameSettings.SelectedCampaignLevel.UniqueID);
        Assert.Equal("versus-2", GameSettings.SelectedVersusLevel.UniqueID);
        Assert.Equal(Difficulty.Hard, GameSettings.SelectedDifficulty);
        Assert.Equal(VersusMode.Juggernaut, GameSettings.SelectedVersusMode);
    }

    [Fact]
    public void GameSettings_VersusLevelStaysApartFromALaterCampaignPick()
    {
        GameSettings.SelectedVersusLevel = _versus2;
        // Picking a campaign level afterwards leaves the versus pick untouched. Because IsVersus
        // is false, SelectedLevel returns the campaign level.
        GameSettings.SelectedCampaignLevel = _level2;

        Assert.Equal(_versus2, GameSettings.SelectedVersusLevel);
        Assert.Equal(_level2, GameSettings.SelectedCampaignLevel);
        Assert.Equal(_level2, GameSettings.SelectedLevel);
    }

    [Fact]
    public void GameSettings_UnknownOrMissingSavedLevelsFallBackToTheFirstLevels()
    {
        // An id that matches no level, and a versus key that is missing entirely. Both fall back
        // to the first level of their list.
        SaveData.SetString(SaveDataDefines.SelectedCampaignMapID, "removed-level");
        SaveData.DeleteKey(SaveDataDefines.SelectedVersusMapID);
        ForgetGameSettings();

        GameSettings.LoadGameSettings();

        Assert.Equal("level-1", GameSettings.SelectedCampaignLevel.UniqueID);
        Assert.Equal("versus-1", GameSettings.SelectedVersusLevel.UniqueID);
        // No difficulty was saved in this test, so ForgetGameSettings' Normal is kept.
        Assert.Equal(Difficulty.Normal, GameSettings.SelectedDifficulty);
    }

    // ---------- 5. Options ----------

    [Fact]
    public void Options_ChangedControlsAreAppliedSavedOnCloseAndComeBackOnTheNextStart()
    {
        // The options window needs an input manager to exist before it runs.
        new GameObject("InputManager").AddComponent<Rewired.InputManager>();
        // Options are loaded before the controls are built, so each control starts from a loaded
        // value.
        Drain(Options.LoadAndApplyAsync());
        Toggle gore = Control<SettingsToggle, Toggle>("_option", ToggleOptions.Gore);
        Slider shake = Control<SettingsSlider, Slider>("_option", SliderOptions.CameraShakeIntensity);
        Slider music = Control<AudioSlider, Slider>("_type", AudioTypes.Music);
        TMP_Dropdown windowMode = EnumDropdown<WindowModeDropdown, FullScreenMode>();
        TMP_Dropdown framerate = EnumDropdown<FramerateDropdown, FramerateSetting>();
        TMP_Dropdown resolution = new GameObject("Resolution").AddComponent<TMP_Dropdown>();
        resolution.gameObject.AddComponent<ResolutionDropdown>();
        OptionsWindow window = new GameObject("OptionsWindow").AddComponent<OptionsWindow>();
        EngineLoop.RunFrame();

        gore.isOn = false;
        shake.value = 4;
        music.value = 0.5f;
        windowMode.value = Array.IndexOf(Enum.GetValues(typeof(FullScreenMode)), FullScreenMode.Windowed);
        framerate.value = Array.IndexOf(Enum.GetValues(typeof(FramerateSetting)), FramerateSetting.Base);
        resolution.value = 0;
        // Moving the music slider sets the FMOD music bus to 0.5 immediately, before any save.
        Assert.Equal(0.5f, BusVolume("bus:/Music"));
        // Closing the window saves the options. Nothing else in this test writes them before the
        // restart.
        window.Close();

        NewStart();
        // Clears the in-memory options, so the values checked below can only come from the file.
        Options.RestoreAllToDefault();
        Drain(Options.LoadAndApplyAsync());

        Assert.False(Options.GetToggleValue(ToggleOptions.Gore));
        Assert.Equal(4, Options.GetSliderValue(SliderOptions.CameraShakeIntensity));
        Assert.Equal(0.5f, Options.GetAudioVolume(AudioTypes.Music));
        Assert.Equal(FullScreenMode.Windowed, Options.WindowModeSetting);
        Assert.Equal(FramerateSetting.Base, Options.FramerateSetting);
        // The resolution at dropdown index 0 comes back as 1280 by 720. Windowed mode and the Base
        // framerate of 60 are applied to the screen and application.
        Assert.Equal((1280, 720), (Screen.width, Screen.height));
        Assert.Equal(FullScreenMode.Windowed, ScreenMode());
        Assert.Equal(60, Application.targetFrameRate);
    }

    [Theory]
    [InlineData("Keep", FullScreenMode.Windowed)]
    [InlineData("Revert", FullScreenMode.ExclusiveFullScreen)]
    public void Options_ApplyOrRevertAppliesAtOnceAndDecliningRevertsToTheConfirmedValue(string answer, FullScreenMode expected)
    {
        MessageBoxPrefab();
        Drain(Options.LoadAndApplyAsync());
        TMP_Dropdown windowMode = EnumDropdown<WindowModeDropdown, FullScreenMode>();
        GameObject applyObject = UiObject<ApplyOrRevertGraphicsButton>("Apply");
        // The two choices are labelled by these terms. Answer finds the button by the same term.
        SetField(applyObject.GetComponent<ApplyOrRevertGraphicsButton>(), "_messageBoxDescription", new MessageBoxDescriptionTwoOptions { Confirm = new I2.Loc.LocalizedString("Keep"), Cancel = new I2.Loc.LocalizedString("Revert") });
        EngineLoop.RunFrame();

        windowMode.value = Array.IndexOf(Enum.GetValues(typeof(FullScreenMode)), FullScreenMode.Windowed);
        // Clicking applies the window mode at once, before any answer. The assert right after the
        // click shows it.
        applyObject.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(FullScreenMode.Windowed, ScreenMode());
        EngineLoop.RunFrames(3);
        // "Keep" confirms Windowed. "Revert" goes back to ExclusiveFullScreen, the value confirmed
        // at load, and the dropdown follows.
        Answer(answer);

        Assert.Equal(expected, ScreenMode());
        Assert.Equal(expected, Options.WindowModeSetting);
        Assert.Equal(expected, windowMode.GetComponent<WindowModeDropdown>().GetCurrentValue());
    }

    [Fact]
    public void Options_SetToDefaultButtonPutsTheControlsBackToTheirDefaultsOnConfirm()
    {
        MessageBoxPrefab();
        Drain(Options.LoadAndApplyAsync());
        // Three options moved away from their defaults before the controls are created, so the
        // controls start from these values.
        Options.SetToggleValue(ToggleOptions.Subtitles, false);
        Options.SetAudioVolume(AudioTypes.Effects, 0.2f);
        Options.WindowModeSetting = FullScreenMode.Windowed;
        Toggle subtitles = Control<SettingsToggle, Toggle>("_option", ToggleOptions.Subtitles);
        Slider effects = Control<AudioSlider, Slider>("_type", AudioTypes.Effects);
        TMP_Dropdown windowMode = EnumDropdown<WindowModeDropdown, FullScreenMode>();
        GameObject defaultsObject = UiObject<SetToDefaultOptionsButton>("Defaults");
        defaultsObject.GetComponent<SetToDefaultOptionsButton>().MessageBoxDescription = new MessageBoxDescriptionTwoOptions { Confirm = new I2.Loc.LocalizedString("Yes"), Cancel = new I2.Loc.LocalizedString("No") };
        EngineLoop.RunFrame();

        defaultsObject.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(3);
        // Confirming sets the controls back to their defaults. ApplyOptions then passes them on:
        // subtitles on, effects volume 1 on the SFX bus, and ExclusiveFullScreen.
        Answer("Yes");
        Options.ApplyOptions();

        Assert.True(subtitles.isOn);
        Assert.True(Options.GetToggleValue(ToggleOptions.Subtitles));
        Assert.Equal(1f, effects.value);
        Assert.Equal(1f, BusVolume("bus:/SFX"));
        Assert.Equal(FullScreenMode.ExclusiveFullScreen, Options.WindowModeSetting);
    }

    [Fact]
    public void Options_SaveButtonOnSelectAndSaveToggleSwitchedOnSaveTheOptions()
    {
        Drain(Options.LoadAndApplyAsync());
        // Null field and option: the save toggle names no option, so no field is set.
        SaveOptionsToggle saveToggle = Control<SaveOptionsToggle, Toggle>(null, null).GetComponent<SaveOptionsToggle>();
        EngineLoop.RunFrame();
        Toggle toggle = saveToggle.GetComponent<Toggle>();
        toggle.isOn = true;

        Options.SetSliderValue(SliderOptions.MouseSensitivity, 7);
        // Switching the toggle off does not save. The stored sensitivity stays at 1, the value
        // already saved, rather than 7.
        toggle.isOn = false;
        Assert.Equal(1, SaveData.GetInt(SliderOptions.MouseSensitivity.ToString(), -1));
        // Switching it on saves the current options, so the stored value becomes 7.
        toggle.isOn = true;
        Assert.Equal(7, SaveData.GetInt(SliderOptions.MouseSensitivity.ToString(), -1));

        Options.SetSliderValue(SliderOptions.MouseSensitivity, 8);
        // Selecting the save button saves as well, turning 8 into the stored value.
        new GameObject("Save").AddComponent<SaveOptionsButton>().OnSelect(null);
        Assert.Equal(8, SaveData.GetInt(SliderOptions.MouseSensitivity.ToString(), -1));
    }

    [Fact]
    public void Options_ApplyOptionsOnDestroyHandsTheControlsValuesToOptions()
    {
        Drain(Options.LoadAndApplyAsync());
        Toggle fps = Control<SettingsToggle, Toggle>("_option", ToggleOptions.Fps);
        GameObject menu = new GameObject("Menu");
        menu.AddComponent<ApplyOptionsOnDestroy>();
        EngineLoop.RunFrame();
        fps.isOn = true;
        // Changing the control alone does not reach Options.
        Assert.False(Options.GetToggleValue(ToggleOptions.Fps));

        // Destroy takes effect at the end of the frame. Only after RunFrame has the component
        // handed the control's value on.
        UnityEngine.Object.Destroy(menu);
        EngineLoop.RunFrame();

        Assert.True(Options.GetToggleValue(ToggleOptions.Fps));
    }

    [Fact]
    public void Options_ARevertedSliderLeavesTheConfirmedValueWhenItsWindowCloses()
    {
        Drain(Options.LoadAndApplyAsync());
        Slider shake = Control<SettingsSlider, Slider>("_option", SliderOptions.CameraShakeIntensity);
        EngineLoop.RunFrame();
        // The slider's maximum is 10, the value loaded at start. Moving it to 4 and applying does
        // not make 4 the confirmed value.
        shake.value = 4;
        Options.ApplyOptions();
        // RevertSettings goes back to the confirmed 10. Destroying the slider then leaves 10 in
        // place.
        Options.RevertSettings();

        UnityEngine.Object.Destroy(shake.gameObject);
        EngineLoop.RunFrame();

        Assert.Equal(10, Options.GetSliderValue(SliderOptions.CameraShakeIntensity));
    }

    [Fact]
    public void Options_VsyncToggleLocksTheFramerateControlsAndIsAppliedAsVsync()
    {
        Drain(Options.LoadAndApplyAsync());
        TMP_Dropdown framerate = EnumDropdown<FramerateDropdown, FramerateSetting>();
        Slider customFramerate = GetField<Slider>(framerate.GetComponent<FramerateDropdown>(), "_framerateSlider");
        // Inactive so both fields are set before the toggle's start-up code runs on SetActive.
        GameObject vsyncObject = Inactive("Vsync");
        Toggle vsync = vsyncObject.AddComponent<Toggle>();
        VsyncToggle vsyncToggle = vsyncObject.AddComponent<VsyncToggle>();
        SetField(vsyncToggle, "_option", ToggleOptions.Vsync);
        SetField(vsyncToggle, "_framerateDropdown", framerate);
        vsyncObject.SetActive(true);
        EngineLoop.RunFrame();
        // With vsync off, the framerate dropdown and its custom slider are interactable.
        Assert.True(framerate.interactable);
        Assert.True(customFramerate.interactable);

        // Turning vsync on locks both framerate controls. ApplyVideoOptions then sets a vSyncCount
        // of 1.
        vsync.isOn = true;
        EngineLoop.RunFrame();
        Options.ApplyVideoOptions();

        Assert.False(framerate.interactable);
        Assert.False(customFramerate.interactable);
        Assert.Equal(1, QualitySettings.vSyncCount);
    }

    /// <summary>
    /// With vsync on, vSyncCount becomes 1 and the preset targetFrameRate of 500 is left alone.
    /// Otherwise vSyncCount is 0 and the target follows the setting: Base gives 60, Unlimited gives
    /// -1, and Custom uses the stored slider value 90.
    /// </summary>
    [Theory]
    [InlineData(true, FramerateSetting.Base, 1, 500)]
    [InlineData(false, FramerateSetting.Base, 0, 60)]
    [InlineData(false, FramerateSetting.Unlimited, 0, -1)]
    [InlineData(false, FramerateSetting.Custom, 0, 90)]
    public void Options_StartUpAppliesVsyncOrTheFrameRateSetting(bool vsync, FramerateSetting framerate, int vSyncCount, int targetFrameRate)
    {
        SaveData.SetInt(ToggleOptions.Vsync.ToString(), vsync ? 1 : 0);
        SaveData.SetInt(SaveDataDefines.Options_Framerate, (int)framerate);
        SaveData.SetInt(SliderOptions.CustomFramerate.ToString(), 90);
        // Preset to a value no row expects from the framerate setting. A row that leaves it alone
        // still shows 500.
        Application.targetFrameRate = 500;

        Drain(Options.LoadAndApplyAsync());

        Assert.Equal(vSyncCount, QualitySettings.vSyncCount);
        Assert.Equal(targetFrameRate, Application.targetFrameRate);
    }

    [Fact]
    public void Options_FirstStartTakesAndSavesTheDesktopResolution()
    {
        // The screen starts at 800 by 600. With no resolution saved, loading switches to 1920 by
        // 1080 and writes both numbers to save data.
        Screen.SetResolution(800, 600, FullScreenMode.Windowed, 60);

        Drain(Options.LoadAndApplyAsync());

        Assert.Equal((1920, 1080), (Screen.width, Screen.height));
        Assert.Equal(1920, SaveData.GetInt(SaveDataDefines.Options_ResolutionWidth, 0));
        Assert.Equal(1080, SaveData.GetInt(SaveDataDefines.Options_ResolutionHeight, 0));
    }

    [Theory]
    [InlineData(0, false)]
    [InlineData(1, true)]
    [InlineData(2, true)]
    public void Options_AnyStoredNonZeroToggleReadsAsOn(int stored, bool expected)
    {
        // Unlike SaveData.GetBool, Options counts any non-zero stored toggle as on, so 2 reads as
        // on.
        SaveData.SetInt(ToggleOptions.Gore.ToString(), stored);

        Drain(Options.LoadAndApplyAsync());

        Assert.Equal(expected, Options.GetToggleValue(ToggleOptions.Gore));
    }

    [Fact]
    public void Options_WindowModeChosenInADropdownThatSavesItsChoiceComesBackThroughOptions()
    {
        new GameObject("InputManager").AddComponent<Rewired.InputManager>();
        Drain(Options.LoadAndApplyAsync());
        // The true argument makes the dropdown save its own choice.
        TMP_Dropdown windowMode = EnumDropdown<WindowModeDropdown, FullScreenMode>(true);
        OptionsWindow window = new GameObject("OptionsWindow").AddComponent<OptionsWindow>();
        EngineLoop.RunFrame();
        windowMode.value = Array.IndexOf(Enum.GetValues(typeof(FullScreenMode)), FullScreenMode.MaximizedWindow);
        // Closing the window saves the options. The frame after it lets the close finish before
        // the restart.
        window.Close();
        EngineLoop.RunFrame();

        NewStart();
        Options.RestoreAllToDefault();
        Drain(Options.LoadAndApplyAsync());
        // A dropdown built after the restart shows the restored MaximizedWindow.
        TMP_Dropdown reopened = EnumDropdown<WindowModeDropdown, FullScreenMode>(true);
        EngineLoop.RunFrame();

        Assert.Equal(FullScreenMode.MaximizedWindow, Options.WindowModeSetting);
        Assert.Equal(FullScreenMode.MaximizedWindow, reopened.GetComponent<WindowModeDropdown>().GetCurrentValue());
    }

    [Fact]
    public void ARoomListFilterChosenInADropdownThatSavesItsChoiceComesBackAfterANewStart()
    {
        TMP_Dropdown filter = EnumDropdown<RoomlistGameTypeFilterDropdown, GameModeFilterSetting>(true);
        // The enum value is used directly as the dropdown index.
        filter.value = (int)GameModeFilterSetting.Versus;
        // The lobby filter is set back to All before the write. After the restart it can only
        // become Versus from the dropdown's saved choice.
        GGWPUNLobbyManager.GameModeFilter = GameModeFilterSetting.All;
        SaveData.WriteSaveData();

        NewStart();
        // Creating the dropdown again is what restores the lobby filter.
        EnumDropdown<RoomlistGameTypeFilterDropdown, GameModeFilterSetting>(true);
        GameModeFilterSetting restored = GGWPUNLobbyManager.GameModeFilter;
        // The static filter is reset so later tests start from All.
        GGWPUNLobbyManager.GameModeFilter = GameModeFilterSetting.All;

        Assert.Equal(GameModeFilterSetting.Versus, restored);
    }

    // ---------- helpers shared by the tests ----------

    /// <summary>
    /// A new start of the game: the in-memory save data, PlayerPrefs and unlocks are gone, and
    /// SaveData.Init reads the file again.
    /// </summary>
    private static void NewStart()
    {
        // These static lists and the loadout array outlive ReadSaveDataAgain. Without clearing
        // them, unlocks from before the restart would still show.
        ProfileManager.UnlockedWeapons.Clear();
        ProfileManager.UnlockedHatCollection.Clear();
        // Clears all four player loadout slots.
        Array.Clear(ProfileManager.SavedWeaponLoadout, 0, 4);
        ReadSaveDataAgain();
    }

    /// <summary>
    /// Progress of every kind that a reset clears, kept in the save file.
    /// </summary>
    private void MakeProgress()
    {
        ProfileManager.LoadProfileProgress();
        ProfileManager.AddCurrency(40);
        ProfileManager.UnlockWeapon(_boughtSlugga);
        // Edits player 0's loaded loadout in place, then saves that same object.
        ProfileManager.SavedWeaponLoadout[0][WeaponCategory.Slugga] = _boughtSlugga;
        ProfileManager.SaveWeaponLoadout(ProfileManager.SavedWeaponLoadout[0], 0);
        ProfileManager.UnlockHat(_boughtHat);
        ProfileManager.CompleteCampaignLevel(_level1);
        ProfileManager.UnlockLevel(_level2);
        // A checkpoint and a campaign pick other than the first are included, so the asserts can
        // show that a reset clears both.
        Checkpoint.LastActivatedCheckpointID = 3;
        GameSettings.SelectedCampaignLevel = _level2;
        SaveData.WriteSaveData();
    }

    private void AssertProgressCleared()
    {
        Assert.Equal(0, ProfileManager.Currency);
        Assert.Equal(new[] { _startingShoota }, ProfileManager.UnlockedWeapons);
        // After a reset, player 0's loadout holds only the starting shoota, and the slugga slot is
        // empty.
        Assert.Equal(_startingShoota, ProfileManager.SavedWeaponLoadout[0][WeaponCategory.Shoota]);
        Assert.Null(ProfileManager.SavedWeaponLoadout[0][WeaponCategory.Slugga]);
        Assert.Equal(new[] { _startingHat }, ProfileManager.UnlockedHatCollection);
        Assert.True(ProfileManager.IsLevelUnlocked(_level1));
        Assert.False(ProfileManager.IsLevelComplete(_level1));
        Assert.False(ProfileManager.IsLevelUnlocked(_level2));
        Assert.Equal(-1, Checkpoint.LastActivatedCheckpointID);
        Assert.Equal("level-1", GameSettings.SelectedCampaignLevel.UniqueID);
    }

    private static void PhotonOffline()
    {
        Photon.Pun.PhotonNetwork.OfflineMode = true;
    }

    private static GameObject UiObject<T>(string name) where T : Component
    {
        // The Button is added before T, so T's own code finds it when T is added.
        GameObject go = new GameObject(name);
        go.AddComponent<Button>();
        go.AddComponent<T>();
        return go;
    }

    /// <summary>
    /// The selections as a new start finds them, before LoadGameSettings.
    /// </summary>
    private static void ForgetGameSettings()
    {
        // Set by reflection rather than through GameSettings' setters, so save data is left
        // untouched. Each name is searched among public and non-public static fields.
        foreach (string name in new[] { "_selectedCampaignLevel", "_selectedVersusLevel", "_selectedLevel" })
        {
            typeof(GameSettings).GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).SetValue(null, null);
        }
        typeof(GameSettings).GetField("_selectedDifficulty", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Difficulty.Normal);
        typeof(GameSettings).GetField("_selectedVersusMode", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, VersusMode.DeathMatch);
    }

    /// <summary>
    /// The input manager that the boot creates, the canvas of the scene and the message box prefab
    /// that GlobalReferences hands out, with one button a choice labelled by its term.
    /// </summary>
    private static void MessageBoxPrefab()
    {
        new GameObject("InputManager").AddComponent<Rewired.InputManager>();
        CanvasWithSafeArea();
        GlobalReferences globalReferences = ScriptableObject.CreateInstance<GlobalReferences>();
        // The prefab's buttons are labelled by terms. Answer searches for that label.
        SetField(globalReferences, "_defaultMessageBoxPrefab", MessageBoxWithButtons(0));
        // Registered under the same "GlobalReferences" key that the constructor used for an empty
        // GlobalReferences.
        AddressablesStandIn.Register("GlobalReferences", globalReferences);
    }

    /// <summary>
    /// Presses the open message box's button labelled with the term.
    /// </summary>
    private static void Answer(string term)
    {
        // Searches every Localize component in the scene for the term, and clicks the Button in
        // the first match's parents.
        foreach (I2.Loc.Localize label in UnityEngine.Object.FindObjectsOfType<I2.Loc.Localize>())
        {
            if (label.Term == term)
            {
                label.GetComponentInParent<Button>().onClick.Invoke();
                return;
            }
        }
        // Thrown when no label has the term, for example when the box has not opened yet.
        throw new InvalidOperationException("No open message box has a button " + term);
    }

    private static void Drain(System.Collections.IEnumerator routine)
    {
        // Runs the coroutine to its end on the calling thread and ignores what it yields. A
        // yielded nested enumerator is skipped past rather than run.
        while (routine.MoveNext())
        {
        }
    }

    /// <summary>
    /// An option control as its prefab holds it: the UI control, then the settings component
    /// naming its option.
    /// </summary>
    private static TControl Control<TSetting, TControl>(string optionField, object option) where TSetting : Component where TControl : Component
    {
        // The object is created inactive, so the option field is set before the settings
        // component's start-up code runs on SetActive.
        GameObject go = Inactive(typeof(TSetting).Name);
        TControl control = go.AddComponent<TControl>();
        if (control is Slider slider)
        {
            // Audio sliders range up to 1 and other sliders up to 10. Test values such as 0.5 and
            // 4 stay within these ranges.
            slider.maxValue = option is AudioTypes ? 1 : 10;
        }
        TSetting setting = go.AddComponent<TSetting>();
        // A null field name skips the assignment, for components such as SaveOptionsToggle that
        // name no option.
        if (optionField != null)
        {
            SetField(setting, optionField, option);
        }
        go.SetActive(true);
        return control;
    }

    private static TMP_Dropdown EnumDropdown<TDropdown, TEnum>(bool saveSelectedValue = false) where TDropdown : EnumDropDown<TEnum> where TEnum : Enum
    {
        GameObject go = Inactive(typeof(TDropdown).Name);
        TMP_Dropdown dropdown = go.AddComponent<TMP_Dropdown>();
        TDropdown enumDropdown = go.AddComponent<TDropdown>();
        enumDropdown.SaveSelectedValue = saveSelectedValue;
        // Every enum value gets an empty label, so the dropdown has one entry per value in
        // declaration order.
        enumDropdown.CustomDropdownLabels = new EnumDropDown<TEnum>.CustomEnumLabel();
        foreach (TEnum value in Enum.GetValues(typeof(TEnum)))
        {
            enumDropdown.CustomDropdownLabels[value] = new I2.Loc.LocalizedString();
        }
        // FramerateDropdown also needs a custom framerate slider, which the vsync test reads back
        // through its field.
        if (enumDropdown is FramerateDropdown)
        {
            SetField(enumDropdown, "_framerateSlider", new GameObject("FramerateSlider").AddComponent<Slider>());
        }
        go.SetActive(true);
        return dropdown;
    }

    private static float BusVolume(string path)
    {
        FMODUnity.RuntimeManager.StudioSystem.getBus(path, out FMOD.Studio.Bus bus);
        // The volume is read from the bus's non-public State property, through its Volume field,
        // by reflection.
        object state = typeof(FMOD.Studio.Bus).GetProperty("State", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(bus);
        return (float)state.GetType().GetField("Volume", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(state);
    }

    private static FullScreenMode ScreenMode()
    {
        // Reads the non-public static fullScreenMode field of Screen. It holds the mode the game
        // applied.
        return (FullScreenMode)typeof(Screen).GetField("fullScreenMode", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
    }

    private static LevelDescription Level(string id)
    {
        // DevOnly is false, and the scene reference uses the same id as the level.
        return new LevelDescription { UniqueID = id, DevOnly = false, Scene = new SceneReference(id) };
    }

    private static Weapon MakeWeapon(string name, int hash, WeaponCategory category)
    {
        Weapon weapon = ScriptableObject.CreateInstance<Weapon>();
        weapon.name = name;
        weapon.UniqueHash = hash;
        weapon.Category = category;
        return weapon;
    }

    private static HatDescription MakeHat(int index)
    {
        HatDescription hat = ScriptableObject.CreateInstance<HatDescription>();
        hat.HatIndex = index;
        // Marked visible in the store, like any hat a player could buy.
        hat.VisibleInStore = true;
        return hat;
    }

    private static void Reference(ManagerReferences references, string field, string key, UnityEngine.Object asset)
    {
        // The field's type is created with the key as its only constructor argument. Each
        // asset-reference field type must therefore accept a string.
        FieldInfo info = typeof(ManagerReferences).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic);
        SetField(references, field, Activator.CreateInstance(info.FieldType, key));
        AddressablesStandIn.Register(key, asset);
    }
}
