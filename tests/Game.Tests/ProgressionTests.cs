using System;
using System.Collections.Generic;
using System.Reflection;
using Galaxy.Api;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

/// <summary>
/// Currency and collectables, the store listing, loadouts, achievements, stats, favourites and the
/// profile screen, run through the game's own classes on the engine stand-in.
/// </summary>
public class ProgressionTests : GameTest
{
    private readonly LevelDescription _campaignLevel = Level("Campaign1", false);
    private readonly LevelDescription _versusLevelA = Level("VersusA", true);
    private readonly LevelDescription _versusLevelB = Level("VersusB", true);
    private readonly List<StatItem> _stats = new List<StatItem>();
    private readonly List<AchievementItem> _achievements = new List<AchievementItem>();
    private readonly List<HatDescription> _hats = new List<HatDescription>();
    private readonly GGWPUNWeaponReferenceManager.IntHashWeaponDescriptionDictionary _weapons = new GGWPUNWeaponReferenceManager.IntHashWeaponDescriptionDictionary();

    private readonly Xunit.Abstractions.ITestOutputHelper _out;

    public ProgressionTests(Xunit.Abstractions.ITestOutputHelper output)
    {
        _out = output;
        Application.logMessageReceived += OnLog;
        NewStart();
    }

    /// <summary>
    /// A new start of the game: the engine's objects are gone, the static parts of the game hold
    /// nothing from before (no unlocks, no listeners) and the save is read back from its file.
    /// </summary>
    private static void NewStart()
    {
        EngineLoop.Reset();
        ProfileManager.UnlockedWeapons.Clear();
        ProfileManager.UnlockedHatCollection.Clear();
        typeof(ProfileManager).GetProperty("LevelProgress").SetValue(null, new ProfileManager.LevelProgressCollection());
        ProfileManager.OnCurrencyAdded = null;
        ProfileManager.OnCurrencyRemoved = null;
        ProfileManager.OnRegisterCollectablePickup = null;
        ProfileManager.OnWeaponUnlocked = null;
        ProfileManager.OnHatUnlocked = null;
        ProfileManager.OnCampaignLevelCompleted = null;
        ProfileManager.OnVersusLevelCompleted = null;
        StatManager.OnPlayerCharacterAssigned = null;
        StatManager.OnLocalPlayerCharacterAssigned = null;
        AchievementManager.OnAchievementUnlocked = null;
        LevelManager.OnLevelEnded = null;
        foreach (string name in new[] { "_savedIntData", "_savedFloatData", "_savedStringData" })
        {
            ((System.Collections.IDictionary)typeof(SaveData).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        }
        PlayerPrefs.DeleteAll();
        SaveData.IsDirty = false;
        SaveData.Init();
    }

    public override void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        base.Dispose();
    }

    private void OnLog(string message, string stackTrace, LogType type)
    {
        _out.WriteLine(type + ": " + message + (type == LogType.Exception ? "\n" + stackTrace : ""));
    }

    // ---- assets as the project holds them ----

    private static LevelDescription Level(string id, bool versus)
    {
        return new LevelDescription { UniqueID = id, LevelName = id + "_Name", Scene = new SceneReference(id), DevOnly = false };
    }

    private static T Set<T>(T target, string field, object value)
    {
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (info != null)
            {
                info.SetValue(target, value);
                return target;
            }
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }

    private T Stat<T>(string id) where T : StatItem
    {
        T stat = ScriptableObject.CreateInstance<T>();
        stat.Id = id;
        stat.name = id;
        _stats.Add(stat);
        return stat;
    }

    private AchievementItem Achievement(string id, StatItem stat, int valueToReach, HatDescription hat)
    {
        AchievementItem achievement = ScriptableObject.CreateInstance<AchievementItem>();
        achievement.Id = id;
        Set(achievement, "_linkedStat", stat);
        Set(achievement, "_valueToReach", valueToReach);
        Set(achievement, "_linkedHat", hat);
        _achievements.Add(achievement);
        return achievement;
    }

    private HatDescription Hat(string name, bool visibleInStore, int value)
    {
        HatDescription hat = ScriptableObject.CreateInstance<HatDescription>();
        hat.name = name;
        hat.Name = name;
        hat.VisibleInStore = visibleInStore;
        hat.Value = value;
        hat.SkinName = name + "_Skin";
        hat.HatIndex = _hats.Count;
        _hats.Add(hat);
        return hat;
    }

    private Weapon Weapon(string name, WeaponCategory category, int hash, bool unlockable, int value)
    {
        Weapon weapon = ScriptableObject.CreateInstance<Weapon>();
        weapon.name = name;
        weapon.Category = category;
        weapon.UniqueHash = hash;
        weapon.Unlockable = unlockable;
        weapon.Value = value;
        AddressablesStandIn.Register(name, weapon);
        _weapons[hash] = new GGWPUNWeaponReferenceManager.WeaponDescription { unlockable = unlockable, WeaponCategory = category, AssetReference = new AssetReferenceT<Weapon>(name) };
        return weapon;
    }

    /// <summary>
    /// Registers the managers' assets under the keys ManagerReferences names and loads the
    /// profile as the start does.
    /// </summary>
    private void StartGame()
    {
        ManagerReferences managerReferences = ScriptableObject.CreateInstance<ManagerReferences>();
        foreach (FieldInfo field in typeof(ManagerReferences).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
        {
            if (field.FieldType.IsGenericType)
                field.SetValue(managerReferences, Activator.CreateInstance(field.FieldType, field.FieldType.GetGenericArguments()[0].Name));
        }
        // Registered anew: what an earlier test registered under these keys is destroyed.
        AddressablesStandIn.Register("GlobalReferences", ScriptableObject.CreateInstance<GlobalReferences>());
        AddressablesStandIn.Register("ZENMERENGlobalSettings", ScriptableObject.CreateInstance<ZENMERENGlobalSettings>());
        ResourcesStandIn.Register("ManagerReferences", managerReferences);

        LevelCollection levels = ScriptableObject.CreateInstance<LevelCollection>();
        Set(levels, "_campaignLevels", new List<LevelDescription> { _campaignLevel });
        Set(levels, "_versusLevels", new List<LevelDescription> { _versusLevelA, _versusLevelB });
        AddressablesStandIn.Register("LevelCollection", levels);

        StatManager statManager = ScriptableObject.CreateInstance<StatManager>();
        Set(statManager, "_stats", new List<StatItem>(_stats));
        AddressablesStandIn.Register("StatManager", statManager);

        AchievementManager achievementManager = ScriptableObject.CreateInstance<AchievementManager>();
        Set(achievementManager, "_achievements", new List<AchievementItem>(_achievements));
        AddressablesStandIn.Register("AchievementManager", achievementManager);

        PUNHatReferenceManager hatManager = ScriptableObject.CreateInstance<PUNHatReferenceManager>();
        Set(hatManager, "_collection", new List<HatDescription>(_hats));
        AddressablesStandIn.Register("PUNHatReferenceManager", hatManager);

        GGWPUNWeaponReferenceManager weaponManager = ScriptableObject.CreateInstance<GGWPUNWeaponReferenceManager>();
        Set(weaponManager, "_dicWeaponReferences", _weapons);
        AddressablesStandIn.Register("GGWPUNWeaponReferenceManager", weaponManager);

        ProfileManager.LoadProfileProgress();
    }

    private static CoreEntity PlayerCharacter()
    {
        GameObject go = Inactive("PlayerCharacter");
        CoreEntity entity = go.AddComponent<CoreEntity>();
        entity.EntityTeam = EntityTeam.ET_TEAM_1_Players;
        entity.EntityTag.AddTag("Player");
        go.SetActive(true);
        return entity;
    }

    /// <summary>
    /// A scene object before it wakes, so its serialized fields can be set first.
    /// </summary>
    private static GameObject Inactive(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    private static TeethPickup Teeth(int uniqueID, int amount)
    {
        TeethPickup pickup = Inactive("Teeth").AddComponent<TeethPickup>();
        Set(pickup, "_uniqueID", uniqueID);
        Set(pickup, "_addedAmtOfTeeth", amount);
        pickup.TeamFilter = EntityTeam.ET_TEAM_1_Players;
        pickup.gameObject.SetActive(true);
        return pickup;
    }

    private static void Enter(EntityTrigger trigger, CoreEntity entity)
    {
        // What the physics engine sends when a collider enters the trigger.
        Collider2D collider = entity.GetComponent<Collider2D>() ?? entity.gameObject.AddComponent<BoxCollider2D>();
        typeof(EntityTrigger).GetMethod("OnTriggerEnter2D", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(trigger, new object[] { collider });
    }

    // ---- 1. currency, collectables and weapon unlocks ----

    [Fact]
    public void TeethPickupAddsCurrencyRegistersItselfAndTheLabelsShowIt()
    {
        StartGame();
        GGWPUNLevelLoadManager.ActiveScene = _campaignLevel.Scene;
        TextMeshProUGUI label = new GameObject("CurrencyLabel").AddComponent<TextMeshProUGUI>();
        label.gameObject.AddComponent<CurrencyLabel>();
        UIScrollingLabel scrollingPrefab = PrefabStandIn.Create("ScrollingLabel").AddComponent<UIScrollingLabel>();
        scrollingPrefab.Label = scrollingPrefab.gameObject.AddComponent<TextMeshProUGUI>();
        SpawnScrollingItemOnCurrencyChange spawner = Inactive("ScrollingLabels").AddComponent<SpawnScrollingItemOnCurrencyChange>();
        spawner.LabelToSpawnOnCurrencyChange = scrollingPrefab;
        spawner.gameObject.SetActive(true);
        CoreEntity player = PlayerCharacter();
        TeethPickup pickup = Teeth(7, 5);
        EngineLoop.RunFrame();

        Enter(pickup, player);
        EngineLoop.RunFrame();

        Assert.Equal(5, ProfileManager.Currency);
        Assert.Equal("0005", label.text);
        Assert.Equal("+ 5", spawner.GetComponentInChildren<UIScrollingLabel>().Label.text);
        Assert.False(pickup);
        Assert.Equal(1, ProfileManager.CollectedTeethCount(_campaignLevel));
        // The level's pickup does not come back.
        TeethPickup again = Teeth(7, 5);
        EngineLoop.RunFrame();
        Assert.False(again);
    }

    [Theory]
    [InlineData(42, "0042")]
    [InlineData(12345, "12345")]
    public void CurrencyLabelPadsTheTotalToFourDigitsAfterAnAddCurrencyAction(int amount, string shown)
    {
        StartGame();
        TextMeshProUGUI label = new GameObject("CurrencyLabel").AddComponent<TextMeshProUGUI>();
        label.gameObject.AddComponent<CurrencyLabel>();

        new HutongGames.PlayMaker.AddCurrencyAction { Currency = amount }.OnEnter();

        Assert.Equal(shown, label.text);
        Assert.Equal(amount, SaveData.GetInt(SaveDataDefines.Currency));
    }

    [Fact]
    public void PickupsAreRegisteredPerLevelAndOnlyTeethCountAsTeeth()
    {
        StartGame();
        CoreEntity player = PlayerCharacter();
        GGWPUNLevelLoadManager.ActiveScene = _campaignLevel.Scene;
        CollectablePickup collectable = Inactive("Collectable").AddComponent<CollectablePickup>();
        Set(collectable, "_uniqueID", 3);
        collectable.gameObject.SetActive(true);
        TeethPickup teeth = Teeth(4, 1);
        EngineLoop.RunFrame();
        Enter(collectable, player);
        Enter(teeth, player);

        GGWPUNLevelLoadManager.ActiveScene = _versusLevelA.Scene;
        TeethPickup sameIdElsewhere = Teeth(4, 1);
        EngineLoop.RunFrame();

        Assert.Equal(2, ProfileManager.CollectedPickupCount(_campaignLevel));
        Assert.Equal(1, ProfileManager.CollectedTeethCount(_campaignLevel));
        Assert.True(sameIdElsewhere);
    }

    [Fact]
    public void WeaponUnlockPickupUnlocksItsWeaponAndIsGoneOnceItIsUnlocked()
    {
        Weapon caw = Weapon("Caw", WeaponCategory.Shoota, 31, true, 40);
        StartGame();
        CoreEntity player = PlayerCharacter();
        WeaponUnlockPickup empty = new GameObject("NoWeapon").AddComponent<WeaponUnlockPickup>();
        WeaponUnlockPickup pickup = Inactive("CawPickup").AddComponent<WeaponUnlockPickup>();
        pickup.UnlockedWeapon = caw;
        pickup.gameObject.SetActive(true);
        EngineLoop.RunFrame();

        Enter(empty, player);
        Assert.Empty(ProfileManager.UnlockedWeapons);
        Enter(pickup, player);
        WeaponUnlockPickup again = UnityEngine.Object.Instantiate(pickup);
        EngineLoop.RunFrame();

        Assert.False(empty);
        Assert.False(pickup);
        Assert.False(again);
        Assert.True(ProfileManager.HasUnlockedWeapon(caw));
        Assert.Equal("31", SaveData.GetString(SaveDataDefines.UnlockedWeapons));
    }

    // ---- 2. store listing ----

    private static T Part<T>(GameObject prefab, string name) where T : Component
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(prefab.transform);
        child.AddComponent<TextMeshProUGUI>();
        return child.AddComponent<T>();
    }

    [Fact]
    public void StoreListsTheCategorysWeaponsAndTheStoreHatsWithOwnedLockedAndPrice()
    {
        Weapon owned = Weapon("Shoota", WeaponCategory.Shoota, 21, true, 30);
        Weapon forSale = Weapon("BigShoota", WeaponCategory.Shoota, 22, true, 80);
        Weapon(("Slugga"), WeaponCategory.Slugga, 23, true, 50);
        Weapon lockedCategory = Weapon("Burna", WeaponCategory.Burna, 24, true, 90);
        HatDescription ownedHat = Hat("Helmet", true, 10);
        HatDescription lockedHat = Hat("Crown", true, 25);
        Hat("Secret", false, 5);
        StartGame();
        ProfileManager.UnlockWeapon(owned);
        ProfileManager.UnlockHat(ownedHat);
        new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();

        GameObject weaponEntry = PrefabStandIn.Create("WeaponEntry");
        weaponEntry.AddComponent<WeaponUIContainer>();
        WeaponCostLabel cost = Part<WeaponCostLabel>(weaponEntry, "Cost");
        Set(cost, "_unlockedTerm", (I2.Loc.LocalizedString)"Store/Owned");
        Set(cost, "_lockedTerm", (I2.Loc.LocalizedString)"Store/Locked");
        Part<WeaponBoughtLabel>(weaponEntry, "Bought");
        WeaponStoreTabContent shootas = Inactive("ShootaTab").AddComponent<UnityEngine.UI.VerticalLayoutGroup>().gameObject.AddComponent<WeaponStoreTabContent>();
        Set(shootas, "_weaponCategory", WeaponCategory.Shoota);
        Set(shootas, "_purchaseWeaponEntryPrefab", weaponEntry.GetComponent<WeaponUIContainer>());
        WeaponStoreTabContent burnas = UnityEngine.Object.Instantiate(shootas);
        Set(burnas, "_weaponCategory", WeaponCategory.Burna);

        GameObject hatEntry = PrefabStandIn.Create("HatEntry");
        hatEntry.AddComponent<HatDescriptionUIContainer>();
        Part<HatValueLabel>(hatEntry, "Value");
        Part<BoughtHatLabel>(hatEntry, "Bought").GetComponent<TextMeshProUGUI>().enabled = false;
        StoreHatFiller hats = Inactive("HatTab").AddComponent<UnityEngine.UI.VerticalLayoutGroup>().gameObject.AddComponent<StoreHatFiller>();
        Set(hats, "_hatDescriptionContainerPrefab", hatEntry.GetComponent<HatDescriptionUIContainer>());

        hats.gameObject.SetActive(true);
        EngineLoop.RunFrame();
        GameObject selectedHat = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
        shootas.gameObject.SetActive(true);
        burnas.gameObject.SetActive(true);
        EngineLoop.RunFrames(3);

        WeaponUIContainer[] shootaEntries = shootas.GetComponentsInChildren<WeaponUIContainer>();
        Assert.Equal(new[] { owned, forSale }, Array.ConvertAll(shootaEntries, e => e.LinkedWeapon));
        Assert.Equal("Store/Owned", shootaEntries[0].GetComponentInChildren<I2.Loc.Localize>().Term);
        Assert.True(shootaEntries[0].GetComponentInChildren<WeaponBoughtLabel>().GetComponent<TextMeshProUGUI>().enabled);
        Assert.Equal("80", shootaEntries[1].GetComponentInChildren<WeaponCostLabel>().GetComponent<TextMeshProUGUI>().text);
        Assert.False(shootaEntries[1].GetComponentInChildren<WeaponBoughtLabel>().GetComponent<TextMeshProUGUI>().enabled);
        WeaponUIContainer burnaEntry = Assert.Single(burnas.GetComponentsInChildren<WeaponUIContainer>());
        Assert.Equal(lockedCategory, burnaEntry.LinkedWeapon);
        Assert.Equal("Store/Locked", burnaEntry.GetComponentInChildren<I2.Loc.Localize>().Term);

        HatDescriptionUIContainer[] hatEntries = hats.GetComponentsInChildren<HatDescriptionUIContainer>();
        Assert.Equal(new[] { ownedHat, lockedHat }, Array.ConvertAll(hatEntries, e => e.LinkedDescription));
        Assert.Equal("25", hatEntries[1].GetComponentInChildren<HatValueLabel>().GetComponent<TextMeshProUGUI>().text);
        Assert.True(hatEntries[0].GetComponentInChildren<BoughtHatLabel>().GetComponent<TextMeshProUGUI>().enabled);
        Assert.False(hatEntries[1].GetComponentInChildren<BoughtHatLabel>().GetComponent<TextMeshProUGUI>().enabled);
        Assert.Equal(hatEntries[1].gameObject, selectedHat);
    }

    // ---- 4. achievements ----

    private static void SignInToGalaxy()
    {
        // The start initialises Galaxy once a process; the engine reset has signed the user out.
        typeof(GogGalaxyManager).GetField("_authListener", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        GogGalaxyManager.Init();
        EngineLoop.RunFrame();
    }

    private static bool GalaxyAchievement(string id)
    {
        Dictionary<string, bool> set = (Dictionary<string, bool>)typeof(IStats).GetField("_achievements", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(GalaxyInstance.Stats());
        return set.TryGetValue(id, out bool achieved) && achieved;
    }

    [Fact]
    public void WeaponUnlockPassesTheThresholdAndUnlocksTheAchievementOnceWithItsHat()
    {
        Weapon caw = Weapon("Caw", WeaponCategory.Shoota, 11, true, 40);
        Weapon kustom = Weapon("Kustom", WeaponCategory.Slugga, 12, true, 60);
        HatDescription hat = Hat("Crown", false, 0);
        StatItem bought = Stat<BoughtWeaponsInShopStatItem>("WEAPONS_PURCHASED");
        StatItem unlocked = Stat<UnlockedAchievementsStatItem>("ACHIEVEMENTS_UNLOCKED");
        Achievement("GUN_COLLECTOR", bought, 1, hat);
        Achievement("NEVER", unlocked, 5, null);
        SignInToGalaxy();
        StartGame();
        int unlocks = 0;
        AchievementManager.OnAchievementUnlocked += achievement => unlocks++;

        new HutongGames.PlayMaker.UnlockWeaponAction { Weapon = caw }.OnEnter();
        new HutongGames.PlayMaker.UnlockWeaponAction { Weapon = kustom }.OnEnter();
        EngineLoop.RunFrame();

        Assert.Equal(1, unlocks);
        Assert.True(AchievementManager.Achievements[0].Achieved);
        Assert.True(ProfileManager.IsHatUnlocked(hat));
        Assert.True(GalaxyAchievement("GUN_COLLECTOR"));
        Assert.Contains("\"GUN_COLLECTOR\",", SaveData.GetString(SaveDataDefines.SavedAchievements));
        Assert.Equal(1, StatManager.GetInstantiatedStat("ACHIEVEMENTS_UNLOCKED").Value);
        GameObject tab = Inactive("UnlockedTab");
        tab.AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
        GameObject entryPrefab = PrefabStandIn.Create("UnlockedEntry");
        ProfileUnlockedAchievementEntry entry = entryPrefab.AddComponent<ProfileUnlockedAchievementEntry>();
        Set(entry, "_title", entryPrefab.AddComponent<TextMeshProUGUI>());
        Set(tab.AddComponent<ProfileUnlockedAchievementsTabFiller>(), "_unlockedAchievementPrefab", entryPrefab);
        tab.SetActive(true);
        EngineLoop.RunFrame();
        Assert.Single(tab.GetComponentsInChildren<ProfileUnlockedAchievementEntry>());
    }

    [Fact]
    public void UnlockAchievementActionUnlocksTheTemplatesInstanceAndIgnoresAnythingElse()
    {
        AchievementItem template = Achievement("FOUND_IT", null, 1, null);
        StartGame();
        var notAnAchievement = new HutongGames.PlayMaker.UnlockAchievement { Achievement = new HutongGames.PlayMaker.FsmObject { Value = Hat("Helmet", true, 5) }, Verbose = true };
        var action = new HutongGames.PlayMaker.UnlockAchievement { Achievement = new HutongGames.PlayMaker.FsmObject { Value = template }, Verbose = true };

        notAnAchievement.OnEnter();
        Assert.Equal(0, AchievementManager.AmountOfUnlockedAchievements);
        action.OnEnter();

        Assert.True(notAnAchievement.Finished);
        Assert.True(action.Finished);
        Assert.False(template.Achieved);
        Assert.Same(AchievementManager.GetInstantiatedAchievementFromTemplate(template), Assert.Single(AchievementManager.UnlockedAchievements));
    }

    [Theory]
    [InlineData(true, true)]
    [InlineData(false, false)]
    public void OnlyUnlockableWeaponsCountTowardsTheStoreAchievementWhichComesBackAfterANewStart(bool unlockable, bool achieved)
    {
        Action assets = () =>
        {
            _stats.Clear();
            _achievements.Clear();
            Achievement("GUN_COLLECTOR", Stat<BoughtWeaponsInShopStatItem>("WEAPONS_PURCHASED"), 1, null);
        };
        assets();
        Weapon weapon = Weapon("Caw", WeaponCategory.Shoota, 41, unlockable, 40);
        StartGame();
        ProfileManager.UnlockWeapon(weapon);
        EngineLoop.RunFrame();
        SaveData.WriteSaveData();

        NewStart();
        assets();
        StartGame();
        EngineLoop.RunFrame();

        Assert.Equal(achieved, AchievementManager.Achievements[0].Achieved);
        Assert.Equal(achieved ? 1 : 0, StatManager.GetInstantiatedStat("WEAPONS_PURCHASED").Value);
    }

    // ---- 5. stats ----

    [Fact]
    public void VersusWinIsCountedSavedAFrameLaterAndComesBackAfterANewStart()
    {
        // The stat asset as the project holds it; a new start loads it afresh.
        Action statAssets = () => Set(Stat<VersusMatchesPlayedStatItem>("VERSUS_WINS"), "_needsToWinMatch", true);
        statAssets();
        StartGame();

        ProfileManager.CompleteVersusLevel(_versusLevelA, true);
        ProfileManager.CompleteVersusLevel(_versusLevelA, false);
        Assert.Equal(1, StatManager.GetInstantiatedStat("VERSUS_WINS").Value);
        Assert.DoesNotContain("VERSUS_WINS", SaveData.GetString(SaveDataDefines.SavedStats));
        EngineLoop.RunFrame();
        SaveData.WriteSaveData();

        NewStart();
        _stats.Clear();
        statAssets();
        StartGame();

        Assert.Equal(1, StatManager.GetInstantiatedStat("VERSUS_WINS").Value);
    }

    // ---- 6. favourites and the profile screen ----

    [Fact]
    public void VersusMapPlayCountAddsUpOverANewStartAndShowsAsTheFavourite()
    {
        StartGame();
        GGWPUNLevelLoadManager.ActiveScene = _versusLevelB.Scene;
        GGWPUNLevelLoadManager.ReturnToLobby();
        SaveData.WriteSaveData();

        NewStart();
        StartGame();
        GGWPUNLevelLoadManager.ActiveScene = _versusLevelA.Scene;
        GGWPUNLevelLoadManager.ReturnToLobby();
        GGWPUNLevelLoadManager.ActiveScene = _versusLevelB.Scene;
        GGWPUNLevelLoadManager.ReturnToLobby();
        TextMeshProUGUI text = Inactive("FavouriteMap").AddComponent<TextMeshProUGUI>();
        text.gameObject.AddComponent<FavouriteVersusLevelDisplay>();
        text.gameObject.SetActive(true);
        EngineLoop.RunFrame();

        Assert.Equal("VersusB_Name", text.text);
        Assert.Contains("\"UniqueID\":\"VersusB\"", SaveData.GetString(SaveDataDefines.VersusMapPlayCountTracker));
    }

    [Theory]
    [InlineData(0, 0, "/")]
    [InlineData(1, 1, "VersusA_Name")]
    [InlineData(1, 2, "VersusB_Name")]
    public void FavouriteVersusMapIsTheMostPlayedTheFirstOnATieAndASlashWhenNoneWasPlayed(int playsOnA, int playsOnB, string shown)
    {
        StartGame();
        GGWPUNLevelLoadManager.ActiveScene = _campaignLevel.Scene;
        GGWPUNLevelLoadManager.ReturnToLobby();
        for (int i = 0; i < playsOnB; i++)
        {
            GGWPUNLevelLoadManager.ActiveScene = _versusLevelB.Scene;
            GGWPUNLevelLoadManager.ReturnToLobby();
        }
        for (int i = 0; i < playsOnA; i++)
        {
            GGWPUNLevelLoadManager.ActiveScene = _versusLevelA.Scene;
            GGWPUNLevelLoadManager.ReturnToLobby();
        }
        TextMeshProUGUI text = Inactive("FavouriteMap").AddComponent<TextMeshProUGUI>();
        text.gameObject.AddComponent<FavouriteVersusLevelDisplay>();
        text.gameObject.SetActive(true);
        EngineLoop.RunFrame();

        Assert.Equal(shown, text.text);
    }
}
