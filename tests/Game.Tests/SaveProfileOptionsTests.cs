using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Issue 12: the save data store, profile progress, reset, game selection and options, through the
/// game's own classes on the engine stand-in.
/// </summary>
public class SaveProfileOptionsTests : GameTest
{
    private static readonly string SavePath = Path.Combine(DataPath, "savedData.sav");

    private readonly LevelDescription _level1 = Level("level-1");
    private readonly LevelDescription _level2 = Level("level-2");
    private readonly LevelDescription _versus1 = Level("versus-1");
    private readonly LevelDescription _versus2 = Level("versus-2");
    private readonly Weapon _startingShoota;
    private readonly Weapon _boughtSlugga;
    private readonly HatDescription _startingHat;
    private readonly HatDescription _boughtHat;

    public SaveProfileOptionsTests()
    {
        _startingShoota = MakeWeapon("shoota", 101, WeaponCategory.Shoota);
        _boughtSlugga = MakeWeapon("slugga", 202, WeaponCategory.Slugga);
        _startingHat = MakeHat(0);
        _boughtHat = MakeHat(1);

        LevelCollection levels = ScriptableObject.CreateInstance<LevelCollection>();
        SetField(levels, "_campaignLevels", new List<LevelDescription> { _level1, _level2 });
        SetField(levels, "_versusLevels", new List<LevelDescription> { _versus1, _versus2 });

        ZENMERENGlobalSettings settings = ScriptableObject.CreateInstance<ZENMERENGlobalSettings>();
        SetField(settings, "_allWeapons", new List<Weapon> { _startingShoota, _boughtSlugga });
        SetField(settings, "_unlockedStartingWeapons", new List<Weapon> { _startingShoota });
        SetField(settings, "_unlockedStartingHats", new List<HatDescription> { _startingHat });

        GGWPUNWeaponReferenceManager weapons = ScriptableObject.CreateInstance<GGWPUNWeaponReferenceManager>();
        GGWPUNWeaponReferenceManager.IntHashWeaponDescriptionDictionary weaponReferences = new GGWPUNWeaponReferenceManager.IntHashWeaponDescriptionDictionary();
        foreach (Weapon weapon in new[] { _startingShoota, _boughtSlugga })
        {
            weaponReferences[weapon.UniqueHash] = new GGWPUNWeaponReferenceManager.WeaponDescription { WeaponCategory = weapon.Category, AssetReference = new AssetReferenceT<Weapon>(weapon.name) };
            AddressablesStandIn.Register(weapon.name, weapon);
        }
        SetField(weapons, "_dicWeaponReferences", weaponReferences);

        PUNHatReferenceManager hats = ScriptableObject.CreateInstance<PUNHatReferenceManager>();
        SetField(hats, "_collection", new List<HatDescription> { _startingHat, _boughtHat });

        ManagerReferences references = ScriptableObject.CreateInstance<ManagerReferences>();
        Reference(references, "_levelCollectionAssetReference", "LevelCollection", levels);
        Reference(references, "_globalSettingsAssetReference", "GlobalSettings", settings);
        Reference(references, "_WeaponReferenceManagerAssetReference", "WeaponReferences", weapons);
        Reference(references, "_hatReferenceManagerAssetReference", "HatReferences", hats);
        AchievementManager achievements = ScriptableObject.CreateInstance<AchievementManager>();
        SetField(achievements, "_achievements", new List<AchievementItem>());
        StatManager stats = ScriptableObject.CreateInstance<StatManager>();
        SetField(stats, "_stats", new List<StatItem>());
        Reference(references, "_achievementManagerAssetReference", "AchievementManager", achievements);
        Reference(references, "_statManagerAssetReference", "StatManager", stats);
        VersusSettingsLibrary versusSettings = ScriptableObject.CreateInstance<VersusSettingsLibrary>();
        versusSettings.AllVersusSettings = new VersusSettingsObjectDictionary();
        foreach (VersusMode mode in Enum.GetValues(typeof(VersusMode)))
        {
            versusSettings.AllVersusSettings[mode] = ScriptableObject.CreateInstance<VersusSettings>();
        }
        Reference(references, "_versusSettingsLibraryAssetReference", "VersusSettingsLibrary", versusSettings);
        Reference(references, "_globalReferencesAssetReference", "GlobalReferences", ScriptableObject.CreateInstance<GlobalReferences>());
        ResourcesStandIn.Register("ManagerReferences", references);

        GameSettings.IsVersus = false;
        NewStart();
    }

    // ---------- 1. Save data store ----------

    [Fact]
    public void SaveData_WrittenValuesComeBackFromTheFileOnTheNextStart()
    {
        Assert.True(File.Exists(SavePath));
        SaveData.SetInt("Lives", 3);
        SaveData.SetFloat("Volume", 0.25f);
        SaveData.SetString("Name", "Gork");
        SaveData.SetBool("Flag", false);
        SaveData.WriteSaveData();

        NewStart();

        Assert.Equal(3, SaveData.GetInt("Lives", -1));
        Assert.Equal(0.25f, SaveData.GetFloat("Volume", -1));
        Assert.Equal("Gork", SaveData.GetString("Name", "none"));
        Assert.False(SaveData.GetBool("Flag", true));
    }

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

        Assert.Equal(2, SaveData.GetInt(SaveDataDefines.SaveDataVersion, 0));
        Assert.Equal(wiped ? 0 : 7, SaveData.GetInt("Progress", 0));
    }

    // ---------- 2. Profile progress ----------

    [Fact]
    public void Profile_ProgressComesBackAfterAWriteAndANewStart()
    {
        ProfileManager.LoadProfileProgress();
        ProfileManager.AddCurrency(50);
        Assert.True(ProfileManager.RemoveCurrency(20));
        ProfileManager.UnlockWeapon(_boughtSlugga);
        ProfileManager.UnlockHat(_boughtHat);
        GameSettings.SelectedDifficulty = Difficulty.Hard;
        ProfileManager.CompleteCampaignLevel(_level1);
        GGWPUNLevelLoadManager.ActiveScene = _level1.Scene;
        CollectablePickup pickup = new GameObject("Teeth").AddComponent<CollectablePickup>();
        SetField(pickup, "_uniqueID", 5);
        ProfileManager.RegisterCollectedPickup(pickup);
        WeaponLoadout loadout = new WeaponLoadout(new[] { WeaponCategory.Shoota, WeaponCategory.Slugga });
        loadout[WeaponCategory.Slugga] = _boughtSlugga;
        ProfileManager.SaveWeaponLoadout(loadout, 2);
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

        Assert.False(ProfileManager.RemoveCurrency(11));
        Assert.Equal(10, ProfileManager.Currency);
        Assert.True(ProfileManager.RemoveCurrency(10));
        Assert.Equal(0, ProfileManager.Currency);
    }

    [Fact]
    public void Profile_UnreadableOrUnknownSavedEntriesAreSkippedAndTheFirstLevelStaysUnlocked()
    {
        SaveData.SetString(SaveDataDefines.UnlockedWeapons, "x|999|202");
        SaveData.SetString(SaveDataDefines.UnlockedHats, "|7|1");

        ProfileManager.LoadProfileProgress();

        Assert.Contains(_boughtSlugga, ProfileManager.UnlockedWeapons);
        Assert.True(ProfileManager.IsHatUnlocked(_boughtHat));
        Assert.True(ProfileManager.IsLevelUnlocked(_level1));
        Assert.False(ProfileManager.IsLevelUnlocked(_level2));
    }

    [Fact]
    public void Profile_PlayersWithoutTheirOwnLoadoutTakePlayerOnesAndShortSavedArraysArePadded()
    {
        WeaponLoadout first = new WeaponLoadout(new[] { WeaponCategory.Shoota, WeaponCategory.Slugga });
        first[WeaponCategory.Slugga] = _boughtSlugga;
        ProfileManager.LoadProfileProgress();
        ProfileManager.SaveWeaponLoadout(first, 0);
        SaveData.SetString(SaveDataDefines.SavedCharacterClass, JsonArrayHelper.ToJson(new[] { CharacterClassId.BeastSnagga }));
        SaveData.SetString(SaveDataDefines.SavedCharacterHatIndex, JsonArrayHelper.ToJson(new[] { 1, 0 }));
        SaveData.WriteSaveData();

        NewStart();
        ProfileManager.LoadProfileProgress();

        Assert.Equal(_boughtSlugga, ProfileManager.SavedWeaponLoadout[3][WeaponCategory.Slugga]);
        Assert.Equal(_startingShoota, ProfileManager.SavedWeaponLoadout[3][WeaponCategory.Shoota]);
        Assert.Equal(new[] { CharacterClassId.BeastSnagga, default(CharacterClassId), default(CharacterClassId), default(CharacterClassId) }, ProfileManager.SavedCharacterClassArray);
        Assert.Equal(new[] { 1, 0, -1, -1 }, ProfileManager.SavedHatIndices);
    }

    // ---------- 3. Reset ----------

    [Fact]
    public void Reset_ProgressButtonClearsTheProfileAndUnlocksTheFirstLevelAgain()
    {
        PhotonOffline();
        MakeProgress();
        Button button = UiObject<ResetProgressButton>("ResetProgress").GetComponent<Button>();
        EngineLoop.RunFrame();

        button.onClick.Invoke();
        SaveData.WriteSaveData();
        NewStart();
        ProfileManager.LoadProfileProgress();

        AssertProgressCleared();
    }

    [Fact]
    public void Reset_ProgressOnOpenWindowClearsTheProfileWhenItStarts()
    {
        PhotonOffline();
        MakeProgress();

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

        confirm.onClick.Invoke();
        Assert.Equal(4, Checkpoint.LastActivatedCheckpointID);

        confirm.OnSelect(null);
        EngineLoop.RunFrames(5);
        confirm.onClick.Invoke();
        Assert.Equal(-1, Checkpoint.LastActivatedCheckpointID);
    }

    [Fact]
    public void Reset_UnlockedWeaponsToCampaignDropsTheVersusWeapons()
    {
        ProfileManager.LoadProfileProgress();
        ProfileManager.MakeUsableVersusWeaponsAvailable();
        Assert.Contains(_boughtSlugga, ProfileManager.UnlockedWeapons);

        new GameObject("Store").AddComponent<ResetUnlockedWeaponsToCampaign>();

        Assert.Equal(new[] { _startingShoota }, ProfileManager.UnlockedWeapons);
    }

    // ---------- 4. Game selection ----------

    [Fact]
    public void GameSettings_SelectionsAreSavedAndRestoredOnTheNextStart()
    {
        GameSettings.SelectedCampaignLevel = _level2;
        GameSettings.SelectedVersusLevel = _versus2;
        GameSettings.SelectedDifficulty = Difficulty.Hard;
        GameSettings.SelectedVersusMode = VersusMode.Juggernaut;
        SaveData.WriteSaveData();

        NewStart();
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
        GameSettings.SelectedCampaignLevel = _level2;

        Assert.Equal(_versus2, GameSettings.SelectedVersusLevel);
        Assert.Equal(_level2, GameSettings.SelectedCampaignLevel);
        Assert.Equal(_level2, GameSettings.SelectedLevel);
    }

    [Fact]
    public void GameSettings_UnknownOrMissingSavedLevelsFallBackToTheFirstLevels()
    {
        SaveData.SetString(SaveDataDefines.SelectedCampaignMapID, "removed-level");
        SaveData.DeleteKey(SaveDataDefines.SelectedVersusMapID);
        ForgetGameSettings();

        GameSettings.LoadGameSettings();

        Assert.Equal("level-1", GameSettings.SelectedCampaignLevel.UniqueID);
        Assert.Equal("versus-1", GameSettings.SelectedVersusLevel.UniqueID);
        Assert.Equal(Difficulty.Normal, GameSettings.SelectedDifficulty);
    }

    // ---------- helpers shared by the tests ----------

    /// <summary>
    /// A new start of the game: the in-memory save data, PlayerPrefs and unlocks are gone, and
    /// SaveData.Init reads the file again.
    /// </summary>
    private static void NewStart()
    {
        ProfileManager.UnlockedWeapons.Clear();
        ProfileManager.UnlockedHatCollection.Clear();
        Array.Clear(ProfileManager.SavedWeaponLoadout, 0, 4);
        foreach (string name in new[] { "_savedIntData", "_savedFloatData", "_savedStringData" })
        {
            ((System.Collections.IDictionary)typeof(SaveData).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        }
        PlayerPrefs.DeleteAll();
        SaveData.IsDirty = false;
        SaveData.Init();
    }

    /// <summary>
    /// Progress of every kind that a reset clears, kept in the save file.
    /// </summary>
    private void MakeProgress()
    {
        ProfileManager.LoadProfileProgress();
        ProfileManager.AddCurrency(40);
        ProfileManager.UnlockWeapon(_boughtSlugga);
        ProfileManager.UnlockHat(_boughtHat);
        ProfileManager.CompleteCampaignLevel(_level1);
        ProfileManager.UnlockLevel(_level2);
        Checkpoint.LastActivatedCheckpointID = 3;
        GameSettings.SelectedCampaignLevel = _level2;
        SaveData.WriteSaveData();
    }

    private void AssertProgressCleared()
    {
        Assert.Equal(0, ProfileManager.Currency);
        Assert.Equal(new[] { _startingShoota }, ProfileManager.UnlockedWeapons);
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
        foreach (string name in new[] { "_selectedCampaignLevel", "_selectedVersusLevel", "_selectedLevel" })
        {
            typeof(GameSettings).GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).SetValue(null, null);
        }
        typeof(GameSettings).GetField("_selectedDifficulty", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Difficulty.Normal);
        typeof(GameSettings).GetField("_selectedVersusMode", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, VersusMode.DeathMatch);
    }

    private static LevelDescription Level(string id)
    {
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
        hat.VisibleInStore = true;
        return hat;
    }

    private static void Reference(ManagerReferences references, string field, string key, UnityEngine.Object asset)
    {
        FieldInfo info = typeof(ManagerReferences).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic);
        SetField(references, field, Activator.CreateInstance(info.FieldType, key));
        AddressablesStandIn.Register(key, asset);
    }

    /// <summary>
    /// Sets a serialized field as the engine does when it loads an asset or a prefab.
    /// </summary>
    private static void SetField(object target, string name, object value)
    {
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (field != null)
            {
                field.SetValue(target, value);
                return;
            }
        }
        throw new MissingFieldException(target.GetType().Name, name);
    }
}
