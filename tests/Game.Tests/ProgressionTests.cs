/*
 * Tests the game's progression code through its own classes: currency and pickups, weapon and hat
 * unlocks, the store listing, lobby loadouts, achievements, stats and the favourites on the
 * profile screen. Each test builds its assets as ScriptableObjects with the helpers below, which
 * append to instance lists, and StartGame then copies those lists into the managers, registers
 * everything under keys starting with "Progression/" and loads the profile. Because xUnit builds a
 * new instance per test, the constructor's NewStart clears ProfileManager's statics and listeners
 * before each one. Persistence tests write the save, call NewStart and StartGame again, then check
 * what came back.
 */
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
    // The keys of this file's assets, apart from those of other tests.
    private const string Key = "Progression/";

    /// <summary>
    /// Each test gets its own LevelDescription objects, so a test that changes one, such as setting
    /// LinkToNextLevel, leaves the next test unaffected. StartGame lists the campaign and versus
    /// levels in the order declared here.
    /// </summary>
    private readonly LevelDescription _campaignLevel = Level("Campaign1");
    private readonly LevelDescription _campaignLevel2 = Level("Campaign2");
    private readonly LevelDescription _campaignLevel3 = Level("Campaign3");
    private readonly LevelDescription _versusLevelA = Level("VersusA");
    private readonly LevelDescription _versusLevelB = Level("VersusB");
    /// <summary>
    /// Filled by Stat, Achievement and Hat. StartGame copies them into the managers, so any asset
    /// made after StartGame never reaches a manager.
    /// </summary>
    private readonly List<StatItem> _stats = new List<StatItem>();
    private readonly List<AchievementItem> _achievements = new List<AchievementItem>();
    private readonly List<HatDescription> _hats = new List<HatDescription>();
    /// <summary>
    /// Stays null unless a test sets it before StartGame, which hands it to the achievement manager
    /// as its notification prefab.
    /// </summary>
    private AchievementNotification _achievementNotification;
    /// <summary>
    /// Keyed by UniqueHash and filled by the Weapon helper. StartGame gives this same dictionary
    /// object to the weapon manager, and a second weapon with the same hash overwrites the first.
    /// </summary>
    private readonly GGWPUNWeaponReferenceManager.IntHashWeaponDescriptionDictionary _weapons = new GGWPUNWeaponReferenceManager.IntHashWeaponDescriptionDictionary();

    /// <summary>
    /// Kept so that Dispose can detach it from Application.logMessageReceived.
    /// </summary>
    private readonly Application.LogCallback _log;

    public ProgressionTests(Xunit.Abstractions.ITestOutputHelper output)
    {
        _log = LogTo(output);
        // Runs before every test because a fresh instance is built per test, so no unlock,
        // listener or level progress carries over.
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
        // These three are replaced through reflection instead of being cleared. The four-slot
        // arrays are indexed by LocalPlayerIndex in the loadout tests.
        typeof(ProfileManager).GetProperty("LevelProgress").SetValue(null, new ProfileManager.LevelProgressCollection());
        typeof(ProfileManager).GetProperty("SavedHatIndices").SetValue(null, new int[4]);
        typeof(ProfileManager).GetProperty("SavedWeaponLoadout").SetValue(null, new WeaponLoadout[4]);
        // Handlers attached in an earlier test would otherwise still fire. For example, the unlock
        // counters in the achievement tests would count twice.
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
        GameManager.OnPlayerJoined = null;
        GameManager.OnPlayerLeft = null;
        // Read only after everything above is cleared, so a test that called
        // SaveData.WriteSaveData before NewStart sees exactly what it wrote.
        ReadSaveDataAgain();
    }

    public override void Dispose()
    {
        Application.logMessageReceived -= _log;
        // What later tests expect of a fresh run: no room, no level played.
        Photon.Pun.PhotonNetwork.OfflineMode = false;
        // Tests set ActiveScene to mark which level pickups and play counts belong to. Resetting
        // it keeps a later test from inheriting a level.
        GGWPUNLevelLoadManager.ActiveScene = null;
        GameManager.OnPlayerJoined = null;
        GameManager.OnPlayerLeft = null;
        base.Dispose();
    }

    // ---- assets as the project holds them ----

    private static LevelDescription Level(string id)
    {
        // LevelName is the id plus "_Name", which is the text the favourite map display tests
        // expect, for example "VersusB_Name".
        return new LevelDescription { UniqueID = id, LevelName = id + "_Name", Scene = new SceneReference(id), DevOnly = false };
    }

    /// <summary>
    /// Sets both Id and the object name to the same string. Tests later look the instantiated stat
    /// up with GetInstantiatedStat by that string, such as "VERSUS_WINS".
    /// </summary>
    private T Stat<T>(string id) where T : StatItem
    {
        T stat = ScriptableObject.CreateInstance<T>();
        stat.Id = id;
        stat.name = id;
        _stats.Add(stat);
        return stat;
    }

    /// <summary>
    /// The linked stat, threshold and reward hat are written into private fields. Either the stat
    /// or the hat may be null, as in the FOUND_IT and NEVER achievements.
    /// </summary>
    private AchievementItem Achievement(string id, StatItem stat, int valueToReach, HatDescription hat)
    {
        AchievementItem achievement = ScriptableObject.CreateInstance<AchievementItem>();
        achievement.Id = id;
        SetField(achievement, "_linkedStat", stat);
        SetField(achievement, "_valueToReach", valueToReach);
        SetField(achievement, "_linkedHat", hat);
        _achievements.Add(achievement);
        return achievement;
    }

    /// <summary>
    /// Sets both the object name and Name to the given string. The favourite hat display is
    /// expected to show Name, for example "Crown".
    /// </summary>
    private HatDescription Hat(string name, bool visibleInStore, int value)
    {
        HatDescription hat = ScriptableObject.CreateInstance<HatDescription>();
        hat.name = name;
        hat.Name = name;
        hat.VisibleInStore = visibleInStore;
        hat.Value = value;
        // HatIndex follows creation order. Where Helmet is made before Crown, Helmet is 0 and
        // Crown is 1, which is why choosing Crown saves 1 in SavedHatIndices.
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
        // The asset is registered under "Progression/" plus its name. The description's
        // AssetReference points to that same key, so resolving the hash through the weapon manager
        // leads back to this Weapon object.
        AddressablesStandIn.Register(Key + name, weapon);
        _weapons[hash] = new GGWPUNWeaponReferenceManager.WeaponDescription { unlockable = unlockable, WeaponCategory = category, AssetReference = new AssetReferenceT<Weapon>(Key + name) };
        return weapon;
    }

    /// <summary>
    /// Registers the managers' assets under the keys ManagerReferences names and loads the
    /// profile as the start does.
    /// </summary>
    private void StartGame(Action<GlobalReferences> globals = null)
    {
        // Gives ManagerReferences a key for every non-public generic field: the prefix plus the
        // name of the type's first generic argument. A field whose argument type is StatManager
        // would get "Progression/StatManager", the key StatManager is registered under further
        // down. Non-generic fields are left at their defaults.
        ManagerReferences managerReferences = ScriptableObject.CreateInstance<ManagerReferences>();
        foreach (FieldInfo field in typeof(ManagerReferences).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
        {
            if (field.FieldType.IsGenericType)
                field.SetValue(managerReferences, Activator.CreateInstance(field.FieldType, Key + field.FieldType.GetGenericArguments()[0].Name));
        }
        GlobalReferences globalReferences = ScriptableObject.CreateInstance<GlobalReferences>();
        // Lets StartLocalGame fill in prefabs and clan descriptions before the GlobalReferences
        // asset is registered.
        globals?.Invoke(globalReferences);
        AddressablesStandIn.Register(Key + "GlobalReferences", globalReferences);
        AddressablesStandIn.Register(Key + "ZENMERENGlobalSettings", ScriptableObject.CreateInstance<ZENMERENGlobalSettings>());
        // Registered without the prefix, under the plain name "ManagerReferences".
        ResourcesStandIn.Register("ManagerReferences", managerReferences);

        LevelCollection levels = ScriptableObject.CreateInstance<LevelCollection>();
        SetField(levels, "_campaignLevels", new List<LevelDescription> { _campaignLevel, _campaignLevel2, _campaignLevel3 });
        SetField(levels, "_versusLevels", new List<LevelDescription> { _versusLevelA, _versusLevelB });
        AddressablesStandIn.Register(Key + "LevelCollection", levels);

        StatManager statManager = ScriptableObject.CreateInstance<StatManager>();
        // A copy taken now. Stats made after this call are not in the manager.
        SetField(statManager, "_stats", new List<StatItem>(_stats));
        AddressablesStandIn.Register(Key + "StatManager", statManager);

        AchievementManager achievementManager = ScriptableObject.CreateInstance<AchievementManager>();
        SetField(achievementManager, "_achievements", new List<AchievementItem>(_achievements));
        // Null unless the test set _achievementNotification beforehand, as the FOUND_IT test does.
        SetField(achievementManager, "_achievementNotificationPrefab", _achievementNotification);
        AddressablesStandIn.Register(Key + "AchievementManager", achievementManager);

        PUNHatReferenceManager hatManager = ScriptableObject.CreateInstance<PUNHatReferenceManager>();
        SetField(hatManager, "_collection", new List<HatDescription>(_hats));
        AddressablesStandIn.Register(Key + "PUNHatReferenceManager", hatManager);

        GGWPUNWeaponReferenceManager weaponManager = ScriptableObject.CreateInstance<GGWPUNWeaponReferenceManager>();
        SetField(weaponManager, "_dicWeaponReferences", _weapons);
        AddressablesStandIn.Register(Key + "GGWPUNWeaponReferenceManager", weaponManager);

        // Runs last, once every asset the load may reach is registered.
        ProfileManager.LoadProfileProgress();
    }

    private static CoreEntity PlayerCharacter()
    {
        // The object is built inactive and activated only after its team and tag are set, so code
        // running on activation already sees them.
        GameObject go = Inactive("PlayerCharacter");
        CoreEntity entity = go.AddComponent<CoreEntity>();
        entity.EntityTeam = EntityTeam.ET_TEAM_1_Players;
        entity.EntityTag.AddTag("Player");
        go.SetActive(true);
        return entity;
    }

    private static TeethPickup Teeth(int uniqueID, int amount)
    {
        // Built inactive for the same reason. The uniqueID is what the profile records against the
        // active level, and the team filter matches the player's team.
        TeethPickup pickup = Inactive("Teeth").AddComponent<TeethPickup>();
        SetField(pickup, "_uniqueID", uniqueID);
        SetField(pickup, "_addedAmtOfTeeth", amount);
        pickup.TeamFilter = EntityTeam.ET_TEAM_1_Players;
        pickup.gameObject.SetActive(true);
        return pickup;
    }

    private static void Enter(EntityTrigger trigger, CoreEntity entity)
    {
        // What the physics engine sends when a collider enters the trigger.
        Collider2D collider = entity.GetComponent<Collider2D>() ?? entity.gameObject.AddComponent<BoxCollider2D>();
        Contact(trigger.gameObject, "OnTriggerEnter2D", collider);
    }

    // ---- 1. currency, collectables and weapon unlocks ----

    [Fact]
    public void TeethPickupAddsCurrencyRegistersItselfAndTheLabelsShowIt()
    {
        StartGame();
        // Set before the pickup exists, so the pickup is recorded against the first campaign
        // level.
        GGWPUNLevelLoadManager.ActiveScene = _campaignLevel.Scene;
        TextMeshProUGUI label = new GameObject("CurrencyLabel").AddComponent<TextMeshProUGUI>();
        label.gameObject.AddComponent<CurrencyLabel>();
        UIScrollingLabel scrollingPrefab = Prefab("ScrollingLabel").AddComponent<UIScrollingLabel>();
        scrollingPrefab.Label = scrollingPrefab.gameObject.AddComponent<TextMeshProUGUI>();
        SpawnScrollingItemOnCurrencyChange spawner = Inactive("ScrollingLabels").AddComponent<SpawnScrollingItemOnCurrencyChange>();
        spawner.LabelToSpawnOnCurrencyChange = scrollingPrefab;
        spawner.gameObject.SetActive(true);
        CoreEntity player = PlayerCharacter();
        TeethPickup pickup = Teeth(7, 5);
        // One frame lets the new components start before the trigger message arrives.
        EngineLoop.RunFrame();

        Enter(pickup, player);
        EngineLoop.RunFrame();

        // A pickup worth 5 teeth gives a total of 5, shown padded as "0005" on the label, and
        // spawns a scrolling label reading "+ 5" under the spawner.
        Assert.Equal(5, ProfileManager.Currency);
        Assert.Equal("0005", label.text);
        Assert.Equal("+ 5", spawner.GetComponentInChildren<UIScrollingLabel>().Label.text);
        // Asserting false on a UnityEngine.Object checks that it has been destroyed.
        Assert.False(pickup);
        Assert.Equal(1, ProfileManager.CollectedTeethCount(_campaignLevel));
        // The level's pickup does not come back.
        TeethPickup again = Teeth(7, 5);
        EngineLoop.RunFrame();
        Assert.False(again);
    }

    /// <summary>
    /// 42 is padded to "0042". 12345 already has more than four digits and is shown whole.
    /// </summary>
    [Theory]
    [InlineData(42, "0042")]
    [InlineData(12345, "12345")]
    public void CurrencyLabelPadsTheTotalToFourDigitsAfterAnAddCurrencyAction(int amount, string shown)
    {
        StartGame();
        TextMeshProUGUI label = new GameObject("CurrencyLabel").AddComponent<TextMeshProUGUI>();
        label.gameObject.AddComponent<CurrencyLabel>();

        // OnEnter is called directly, without a state machine, to check that the action alone
        // updates both the label and the saved Currency value.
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
        // Id 3 for the collectable and id 4 for the teeth, both in the first campaign level.
        CollectablePickup collectable = Inactive("Collectable").AddComponent<CollectablePickup>();
        SetField(collectable, "_uniqueID", 3);
        collectable.gameObject.SetActive(true);
        TeethPickup teeth = Teeth(4, 1);
        EngineLoop.RunFrame();
        Enter(collectable, player);
        Enter(teeth, player);

        // Switching the active level and reusing teeth id 4 there checks that records are kept per
        // level, not per id.
        GGWPUNLevelLoadManager.ActiveScene = _versusLevelA.Scene;
        TeethPickup sameIdElsewhere = Teeth(4, 1);
        EngineLoop.RunFrame();

        // The collectable and the teeth both count as pickups (2), but only the teeth count as
        // teeth (1).
        Assert.Equal(2, ProfileManager.CollectedPickupCount(_campaignLevel));
        Assert.Equal(1, ProfileManager.CollectedTeethCount(_campaignLevel));
        Assert.True(sameIdElsewhere);
    }

    [Fact]
    public void WeaponUnlockPickupUnlocksAndEquipsItsWeaponAndIsGoneOnceItIsUnlocked()
    {
        Weapon caw = Weapon("Caw", WeaponCategory.Shoota, 31, true, 40);
        ZENMERENPlayer player = StartLocalGame();
        StartCampaignLevel();
        // A pickup with no weapon set, entered first, is expected to be destroyed without
        // unlocking anything.
        WeaponUnlockPickup empty = new GameObject("NoWeapon").AddComponent<WeaponUnlockPickup>();
        WeaponUnlockPickup pickup = Inactive("CawPickup").AddComponent<WeaponUnlockPickup>();
        pickup.UnlockedWeapon = caw;
        pickup.gameObject.SetActive(true);
        EngineLoop.RunFrame();

        Enter(empty, player.PlayerCharacter);
        Assert.Empty(ProfileManager.UnlockedWeapons);
        Enter(pickup, player.PlayerCharacter);
        // Cloned after the unlock. Within one frame the clone is expected to be gone as well,
        // because its weapon is already unlocked.
        WeaponUnlockPickup again = UnityEngine.Object.Instantiate(pickup);
        EngineLoop.RunFrame();

        Assert.False(empty);
        Assert.False(pickup);
        Assert.False(again);
        Assert.True(ProfileManager.HasUnlockedWeapon(caw));
        // The unlocked weapons are saved as a string of hashes: here "31" for Caw's hash 31.
        Assert.Equal("31", SaveData.GetString(SaveDataDefines.UnlockedWeapons));
        // The unlock also puts Caw in the Shoota slot of the local player's loadout and equips it
        // on the spawned character.
        Assert.Same(caw, player.Loadout.WeaponLoadout[WeaponCategory.Shoota]);
        Assert.Equal(caw.UniqueHash, player.PlayerCharacter.WeaponManagerComponent.GetEquippedWeapon(WeaponCategory.Shoota).UniqueHash);
    }

    // ---- 2. store listing ----

    private static T Part<T>(GameObject prefab, string name) where T : Component
    {
        // The text component goes on the same child as the label part, and the assertions read the
        // text from that child.
        GameObject child = Child(prefab, name);
        child.AddComponent<TextMeshProUGUI>();
        return child.AddComponent<T>();
    }

    [Fact]
    public void StoreListsTheCategorysWeaponsAndTheStoreHatsWithOwnedLockedAndPrice()
    {
        // Two Shoota weapons (one owned, one for sale), one Slugga that belongs to neither tab,
        // and one Burna. Crown is a store hat not owned, and Secret is hidden from the store.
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

        GameObject weaponEntry = Prefab("WeaponEntry");
        weaponEntry.AddComponent<WeaponUIContainer>();
        WeaponCostLabel cost = Part<WeaponCostLabel>(weaponEntry, "Cost");
        SetField(cost, "_unlockedTerm", (I2.Loc.LocalizedString)"Store/Owned");
        SetField(cost, "_lockedTerm", (I2.Loc.LocalizedString)"Store/Locked");
        Part<WeaponBoughtLabel>(weaponEntry, "Bought");
        WeaponStoreTabContent shootas = Inactive("ShootaTab").AddComponent<UnityEngine.UI.VerticalLayoutGroup>().gameObject.AddComponent<WeaponStoreTabContent>();
        SetField(shootas, "_weaponCategory", WeaponCategory.Shoota);
        SetField(shootas, "_purchaseWeaponEntryPrefab", weaponEntry.GetComponent<WeaponUIContainer>());
        // Cloned while inactive, so both tabs stay inactive until activated below. Only the
        // clone's category is changed to Burna.
        WeaponStoreTabContent burnas = UnityEngine.Object.Instantiate(shootas);
        SetField(burnas, "_weaponCategory", WeaponCategory.Burna);

        GameObject hatEntry = Prefab("HatEntry");
        hatEntry.AddComponent<HatDescriptionUIContainer>();
        Part<HatValueLabel>(hatEntry, "Value");
        Part<ShowOnLockedHat>(hatEntry, "Lock");
        // The bought label text starts disabled, so the test can check that the filler enables it
        // for the owned hat only.
        Part<BoughtHatLabel>(hatEntry, "Bought").GetComponent<TextMeshProUGUI>().enabled = false;
        StoreHatFiller hats = Inactive("HatTab").AddComponent<UnityEngine.UI.VerticalLayoutGroup>().gameObject.AddComponent<StoreHatFiller>();
        SetField(hats, "_hatDescriptionContainerPrefab", hatEntry.GetComponent<HatDescriptionUIContainer>());

        // The hat tab is activated alone, and the selection is captured after one frame, before
        // the weapon tabs run. The expected selection is the second entry, the locked Crown.
        hats.gameObject.SetActive(true);
        EngineLoop.RunFrame();
        GameObject selectedHat = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
        shootas.gameObject.SetActive(true);
        burnas.gameObject.SetActive(true);
        // Several frames give both weapon tabs time to fill.
        EngineLoop.RunFrames(3);

        WeaponUIContainer[] shootaEntries = shootas.GetComponentsInChildren<WeaponUIContainer>();
        // The Shoota tab lists its two weapons in the order they were made. The owned one gets the
        // "Store/Owned" term and its bought label. The other shows its price, "80", with the
        // bought label off.
        Assert.Equal(new[] { owned, forSale }, Array.ConvertAll(shootaEntries, e => e.LinkedWeapon));
        Assert.Equal("Store/Owned", shootaEntries[0].GetComponentInChildren<I2.Loc.Localize>().Term);
        Assert.True(shootaEntries[0].GetComponentInChildren<WeaponBoughtLabel>().GetComponent<TextMeshProUGUI>().enabled);
        Assert.Equal("80", shootaEntries[1].GetComponentInChildren<WeaponCostLabel>().GetComponent<TextMeshProUGUI>().text);
        Assert.False(shootaEntries[1].GetComponentInChildren<WeaponBoughtLabel>().GetComponent<TextMeshProUGUI>().enabled);
        // The Burna tab holds its single weapon. It shows the "Store/Locked" term rather than a
        // price, unlike BigShoota in the Shoota tab, where one weapon is owned.
        WeaponUIContainer burnaEntry = Assert.Single(burnas.GetComponentsInChildren<WeaponUIContainer>());
        Assert.Equal(lockedCategory, burnaEntry.LinkedWeapon);
        Assert.Equal("Store/Locked", burnaEntry.GetComponentInChildren<I2.Loc.Localize>().Term);

        HatDescriptionUIContainer[] hatEntries = hats.GetComponentsInChildren<HatDescriptionUIContainer>();
        // Only hats visible in the store are listed, so Secret is absent. The owned Helmet shows
        // its bought label and hides its lock. Crown shows its price "25" and its lock.
        Assert.Equal(new[] { ownedHat, lockedHat }, Array.ConvertAll(hatEntries, e => e.LinkedDescription));
        Assert.Equal("25", hatEntries[1].GetComponentInChildren<HatValueLabel>().GetComponent<TextMeshProUGUI>().text);
        Assert.True(hatEntries[0].GetComponentInChildren<BoughtHatLabel>().GetComponent<TextMeshProUGUI>().enabled);
        Assert.False(hatEntries[1].GetComponentInChildren<BoughtHatLabel>().GetComponent<TextMeshProUGUI>().enabled);
        Assert.False(hatEntries[0].transform.Find("Lock").gameObject.activeSelf);
        Assert.True(hatEntries[1].transform.Find("Lock").gameObject.activeSelf);
        Assert.Equal(hatEntries[1].gameObject, selectedHat);
    }

    // ---- 3. loadouts ----

    private static T Carousel<T>(LobbyPlayer lobby) where T : UICarousel
    {
        // Each carousel sits on a child named after its type. The next and previous buttons are
        // separate objects, written into the carousel's private fields.
        T carousel = Child(lobby.gameObject, typeof(T).Name).AddComponent<T>();
        SetField(carousel, "_nextButton", new GameObject("Next").AddComponent<UnityEngine.UI.Button>());
        SetField(carousel, "_prevButton", new GameObject("Prev").AddComponent<UnityEngine.UI.Button>());
        return carousel;
    }

    private static UnityEngine.UI.Button Button(UICarousel carousel, string name)
    {
        // Reads the button back from the private field, so a test can invoke its onClick as a
        // press would.
        return GetField<UnityEngine.UI.Button>(carousel, name);
    }

    /// <summary>
    /// A local game as the menu starts it: an offline room, in which the game spawns the first
    /// local player from its prefab.
    /// </summary>
    private ZENMERENPlayer StartLocalGame()
    {
        GameObject player = Prefab("Player");
        // The view carries the same key the prefab is registered under just below, and
        // PhotonNetwork.PrefabPool is set to an AssetReferencePool before the room is created.
        player.AddComponent<Photon.Pun.PhotonView>().AssetReferenceGuid = Key + "PlayerPrefab";
        player.AddComponent<ZENMERENPlayer>();
        player.AddComponent<PlayerInputComponent>();
        player.AddComponent<PlayerLoadoutManager>();
        AddressablesStandIn.Register(Key + "PlayerPrefab", player);
        Photon.Pun.PhotonNetwork.PrefabPool = new AssetReferencePool();
        StartGame(globals =>
        {
            SetField(globals, "_gameManagerPrefab", Prefab("GameManager").AddComponent<GameManager>());
            SetField(globals, "_playerToSpawn", player.GetComponent<ZENMERENPlayer>());
            SetField(globals, "_canvasPrefab", Prefab("Canvas").AddComponent<Canvas>());
            BlankCharacterClasses(globals);
            CharacterClanDescriptionDictionary clans = new CharacterClanDescriptionDictionary();
            // Four clans, each named after its id plus "_Name". The favourite clan test expects
            // "Clan_Goffs_Name".
            foreach (CharacterClanId id in new[] { CharacterClanId.Clan_BadMoons, CharacterClanId.Clan_Goffs, CharacterClanId.Clan_DeathSkullz, CharacterClanId.Clan_EvilSunz })
            {
                clans[id] = new ClanDescription { ClanName = id + "_Name" };
            }
            SetField(globals, "_characterClanDescriptions", clans);
        });
        // Loaded only after StartGame has registered the assets.
        GameSettings.LoadGameSettings();
        new GameObject("InputManager").AddComponent<Rewired.InputManager>();
        bool? created = null;
        // created stays null until the callback runs. RunUntil is given a limit of 100, and the
        // assertion then requires that the room was made.
        CoroutineAssistant.AssistCoroutine(GGWPUNRoomManager.TryCreateRoom(true, false, new ZENMERENRoomProperties(false, false, "Local"), ok => created = ok));
        RunUntil(() => created.HasValue, 100);
        Assert.True(created);
        // The player spawned into the offline room. The other loadout tests build on it.
        return GameManager.FirstLocalPlayer;
    }

    /// <summary>
    /// A campaign level as its scene holds it: a checkpoint and the level manager, which spawns
    /// each player's character from its prefab. The prefab holds the parts the loadout reaches
    /// (health, weapons, class), not movement or animation, so the player's input logs a missing
    /// pathfinder each fixed step.
    /// </summary>
    private static void StartCampaignLevel()
    {
        GameObject character = Prefab("Orc");
        // Registered under the same key that its PhotonView names, as with the player prefab.
        character.AddComponent<Photon.Pun.PhotonView>().AssetReferenceGuid = Key + "Orc";
        character.AddComponent<CoreEntity>().EntityTeam = EntityTeam.ET_TEAM_1_Players;
        character.AddComponent<HealthComponent>();
        character.AddComponent<PlayerWeaponManagerComponent>();
        character.AddComponent<ClassComponent>();
        AddressablesStandIn.Register(Key + "Orc", character);
        new GameObject("Camera").AddComponent<Camera>();
        // The campaign level is given a camera and a checkpoint before its manager is activated.
        new GameObject("Checkpoint").AddComponent<Checkpoint>();
        CampaignLevelManager level = Inactive("LevelManager").AddComponent<CampaignLevelManager>();
        level.PlayerCharacterToSpawn = character.GetComponent<CoreEntity>();
        level.gameObject.SetActive(true);
        // Two frames give the level manager time to spawn each player's character.
        EngineLoop.RunFrames(2);
    }

    [Fact]
    public void LobbyCarouselsSetTheLocalPlayersLoadoutAndSaveItForThatPlayer()
    {
        Hat("Helmet", true, 5);
        Hat("Crown", true, 10);
        ZENMERENPlayer player = StartLocalGame();
        LobbyPlayer lobby = new GameObject("LobbyPlayer").AddComponent<LobbyPlayer>();
        ClassSelectionCarrousel classes = Carousel<ClassSelectionCarrousel>(lobby);
        ClanSelectionCarousel clans = Carousel<ClanSelectionCarousel>(lobby);
        HatSelectionCarrousel hats = Carousel<HatSelectionCarrousel>(lobby);
        lobby.SetOwner(player);

        // One press on each carousel. The asserts expect FlashGit, Clan_EvilSunz and hat index 1
        // in the loadout, each also saved in the profile's slot for this player's
        // LocalPlayerIndex.
        Button(classes, "_nextButton").onClick.Invoke();
        Button(clans, "_prevButton").onClick.Invoke();
        Button(hats, "_nextButton").onClick.Invoke();
        EngineLoop.RunFrame();

        Assert.Equal(CharacterClassId.FlashGit, player.Loadout.CharacterClass);
        Assert.Equal(CharacterClanId.Clan_EvilSunz, player.Loadout.Clan);
        Assert.Equal(1, (int)player.Loadout.SelectedHat);
        Assert.Equal(CharacterClassId.FlashGit, ProfileManager.SavedCharacterClassArray[player.LocalPlayerIndex]);
        Assert.Equal(CharacterClanId.Clan_EvilSunz, ProfileManager.SavedCharacterClanArray[player.LocalPlayerIndex]);
        Assert.Equal(1, ProfileManager.SavedHatIndices[player.LocalPlayerIndex]);

        // The level spawns the player's character, which takes on the chosen class and clan.
        StartCampaignLevel();

        // Checks that the character spawned afterwards takes the class and clan from the loadout
        // set in the lobby.
        ClassComponent spawned = player.PlayerCharacter.GetComponent<ClassComponent>();
        Assert.Equal(CharacterClassId.FlashGit, spawned.GetCharacterClassId());
        Assert.Equal(CharacterClanId.Clan_EvilSunz, spawned.GetCharacterClanId());
    }

    [Fact]
    public void HatTogglesLetOnlyUnlockedHatsBeChosen()
    {
        HatDescription helmet = Hat("Helmet", true, 5);
        HatDescription crown = Hat("Crown", true, 10);
        ZENMERENPlayer player = StartLocalGame();
        // Only Crown is unlocked, so only its toggle should be interactable.
        ProfileManager.UnlockHat(crown);
        LobbyPlayer lobby = Inactive("LobbyPlayer").AddComponent<LobbyPlayer>();
        // Each entry is built inside the still-inactive lobby, with its hat linked before the
        // toggle component is added.
        UnityEngine.UI.Toggle[] toggles = Array.ConvertAll(new[] { helmet, crown }, hat =>
        {
            GameObject entry = Child(lobby.gameObject, hat.name);
            entry.AddComponent<HatDescriptionUIContainer>().LinkedDescription = hat;
            entry.AddComponent<SelectHatToggle>();
            return entry.GetComponent<UnityEngine.UI.Toggle>();
        });
        lobby.gameObject.SetActive(true);
        lobby.SetOwner(player);
        EngineLoop.RunFrame();

        // Turning on Crown's toggle selects Crown in the loadout and saves its HatIndex, 1, in
        // this player's slot.
        toggles[1].isOn = true;

        Assert.False(toggles[0].interactable);
        Assert.True(toggles[1].interactable);
        Assert.Same(crown, player.Loadout.SelectedHat);
        Assert.Equal(1, ProfileManager.SavedHatIndices[player.LocalPlayerIndex]);
    }

    [Fact]
    public void EachLocalPlayersClassIsSavedInItsOwnSlot()
    {
        ZENMERENPlayer first = StartLocalGame();
        // A second local player is spawned, and the asserts expect it to get LocalPlayerIndex 1.
        ZENMERENPlayer second = GameManager.SpawnLocalPlayer(true);
        EngineLoop.RunFrame();
        LobbyPlayer lobby = Inactive("LobbyPlayer").AddComponent<LobbyPlayer>();
        GameObject dropdownObject = Child(lobby.gameObject, "ClassDropdown");
        TMP_Dropdown dropdown = dropdownObject.AddComponent<TMP_Dropdown>();
        dropdownObject.AddComponent<ClassSelectionDropdown>();
        lobby.SetOwner(second);
        lobby.gameObject.SetActive(true);

        // The dropdown's value is the integer value of the class id, so the class is set by its
        // enum number.
        dropdown.value = (int)CharacterClassId.WeirdBoy;

        Assert.Equal(1, second.LocalPlayerIndex);
        Assert.Equal(CharacterClassId.WeirdBoy, second.Loadout.CharacterClass);
        // Slot 1 holds the second player's choice, while slot 0 keeps whatever the first player's
        // loadout has.
        Assert.Equal(CharacterClassId.WeirdBoy, ProfileManager.SavedCharacterClassArray[1]);
        Assert.Equal(first.Loadout.CharacterClass, ProfileManager.SavedCharacterClassArray[0]);
        Assert.NotEqual(CharacterClassId.WeirdBoy, first.Loadout.CharacterClass);
    }

    // ---- 4. achievements ----

    private static void SignInToGalaxy()
    {
        // The start initialises Galaxy once a process; the engine reset has signed the user out.
        typeof(GogGalaxyManager).GetField("_authListener", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        // Init runs again once the listener is cleared, and one frame is run before any test reads
        // Galaxy's stats.
        GogGalaxyManager.Init();
        EngineLoop.RunFrame();
    }

    private static bool GalaxyAchievement(string id)
    {
        // Reads the private achievement dictionary of the object returned by
        // GalaxyInstance.Stats(). An id that was never set counts as not achieved.
        Dictionary<string, bool> set = GetField<Dictionary<string, bool>>(GalaxyInstance.Stats(), "_achievements");
        return set.TryGetValue(id, out bool achieved) && achieved;
    }

    [Fact]
    public void AnFsmStateUnlockingAWeaponFinishesAndMovesOn()
    {
        Weapon caw = Weapon("Caw", WeaponCategory.Shoota, 11, true, 40);
        StartGame();
        PlayMakerFSM fsm = new GameObject("WeaponReward").AddComponent<PlayMakerFSM>();
        // Two states: "Unlock" runs the weapon unlock and moves to "Done" on FINISHED, and "Done"
        // has no transition.
        fsm.Fsm.States = new[] { State(fsm.Fsm, "Unlock", "FINISHED", "Done", new HutongGames.PlayMaker.UnlockWeaponAction { Weapon = caw }), State(fsm.Fsm, "Done", null, null) };
        fsm.Fsm.StartState = "Unlock";

        // After two frames the unlock must have happened and the machine must be in "Done", so the
        // action has to finish for the transition to fire.
        EngineLoop.RunFrames(2);

        Assert.True(ProfileManager.HasUnlockedWeapon(caw));
        Assert.Equal("Done", fsm.ActiveStateName);
    }

    [Fact]
    public void WeaponUnlockPassesTheThresholdAndUnlocksTheAchievementOnceWithItsHat()
    {
        Weapon caw = Weapon("Caw", WeaponCategory.Shoota, 11, true, 40);
        Weapon kustom = Weapon("Kustom", WeaponCategory.Slugga, 12, true, 60);
        HatDescription hat = Hat("Crown", false, 0);
        // GUN_COLLECTOR needs 1 on WEAPONS_PURCHASED and rewards the hidden Crown. NEVER needs 5
        // on ACHIEVEMENTS_UNLOCKED, a count these tests do not reach.
        StatItem bought = Stat<BoughtWeaponsInShopStatItem>("WEAPONS_PURCHASED");
        StatItem unlocked = Stat<UnlockedAchievementsStatItem>("ACHIEVEMENTS_UNLOCKED");
        Achievement("GUN_COLLECTOR", bought, 1, hat);
        Achievement("NEVER", unlocked, 5, null);
        // Sign-in comes before StartGame, so the achievement manager starts with a signed-in
        // Galaxy user.
        SignInToGalaxy();
        StartGame();
        int unlocks = 0;
        AchievementManager.OnAchievementUnlocked += achievement => unlocks++;

        // The first unlock brings WEAPONS_PURCHASED to 1 and meets the threshold. The second
        // passes it, and the achievement is still expected to fire only once.
        new HutongGames.PlayMaker.UnlockWeaponAction { Weapon = caw }.OnEnter();
        new HutongGames.PlayMaker.UnlockWeaponAction { Weapon = kustom }.OnEnter();
        EngineLoop.RunFrame();

        Assert.Equal(1, unlocks);
        Assert.True(AchievementManager.Achievements[0].Achieved);
        Assert.True(ProfileManager.IsHatUnlocked(hat));
        Assert.True(GalaxyAchievement("GUN_COLLECTOR"));
        // The saved achievements are a string in which each id appears quoted and followed by a
        // comma.
        Assert.Contains("\"GUN_COLLECTOR\",", SaveData.GetString(SaveDataDefines.SavedAchievements));
        // Unlocking GUN_COLLECTOR raises ACHIEVEMENTS_UNLOCKED to 1, well short of NEVER's 5.
        Assert.Equal(1, StatManager.GetInstantiatedStat("ACHIEVEMENTS_UNLOCKED").Value);
        GameObject tab = Inactive("UnlockedTab");
        tab.AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
        GameObject entryPrefab = Prefab("UnlockedEntry");
        ProfileUnlockedAchievementEntry entry = entryPrefab.AddComponent<ProfileUnlockedAchievementEntry>();
        SetField(entry, "_title", entryPrefab.AddComponent<TextMeshProUGUI>());
        // The profile tab filler is expected to show one entry for the one unlocked achievement.
        SetField(tab.AddComponent<ProfileUnlockedAchievementsTabFiller>(), "_unlockedAchievementPrefab", entryPrefab);
        tab.SetActive(true);
        EngineLoop.RunFrame();
        Assert.Single(tab.GetComponentsInChildren<ProfileUnlockedAchievementEntry>());
    }

    [Fact]
    public void SignedInAchievementsAreReadBackFromGalaxyAndDoNotUnlockAgain()
    {
        Weapon caw = Weapon("Caw", WeaponCategory.Shoota, 11, true, 40);
        Weapon kustom = Weapon("Kustom", WeaponCategory.Slugga, 12, true, 60);
        Achievement("GUN_COLLECTOR", Stat<BoughtWeaponsInShopStatItem>("WEAPONS_PURCHASED"), 1, null);
        Stat<UnlockedAchievementsStatItem>("ACHIEVEMENTS_UNLOCKED");
        SignInToGalaxy();
        StartGame();
        int unlocks = 0;
        AchievementManager.OnAchievementUnlocked += achievement => unlocks++;
        ProfileManager.UnlockWeapon(caw);
        EngineLoop.RunFrame();

        // Clears both the in-memory flag and the saved key, so only Galaxy still records
        // GUN_COLLECTOR when LoadAchievements runs.
        AchievementManager.Achievements[0].Achieved = false;
        SaveData.DeleteKey(SaveDataDefines.SavedAchievements);
        PlatformDependentAchievementImplementation.LoadAchievements();
        EngineLoop.RunFrame();
        Assert.True(AchievementManager.Achievements[0].Achieved);

        // A second unlock after the reload must not fire the achievement again or raise
        // ACHIEVEMENTS_UNLOCKED past 1.
        ProfileManager.UnlockWeapon(kustom);
        EngineLoop.RunFrame();
        Assert.Equal(1, unlocks);
        Assert.Equal(1, StatManager.GetInstantiatedStat("ACHIEVEMENTS_UNLOCKED").Value);
    }

    [Fact]
    public void UnlockAchievementActionUnlocksTheTemplatesInstanceShowsItsPopUpAndIgnoresAnythingElse()
    {
        // A template with no linked stat. It is unlocked only through the action below.
        AchievementItem template = Achievement("FOUND_IT", null, 1, null);
        template.Title = new I2.Loc.LocalizedString("FOUND_IT_TITLE");
        GameObject popUp = Prefab("AchievementNotification");
        _achievementNotification = popUp.AddComponent<AchievementNotification>();
        SetField(_achievementNotification, "_title", Child(popUp, "Title").AddComponent<I2.Loc.Localize>());
        SetField(_achievementNotification, "_description", Child(popUp, "Description").AddComponent<I2.Loc.Localize>());
        SetField(_achievementNotification, "_iconImage", popUp.AddComponent<UnityEngine.UI.Image>());
        NotificationStack corner = NotificationStackOn("RightTopCorner");
        StartGame();
        EngineLoop.RunFrame();
        // An action whose object is a hat, not an achievement. It is expected to finish while
        // unlocking nothing.
        var notAnAchievement = new HutongGames.PlayMaker.UnlockAchievement { Achievement = new HutongGames.PlayMaker.FsmObject { Value = Hat("Helmet", true, 5) }, Verbose = true };
        var action = new HutongGames.PlayMaker.UnlockAchievement { Achievement = new HutongGames.PlayMaker.FsmObject { Value = template }, Verbose = true };

        notAnAchievement.OnEnter();
        Assert.Equal(0, AchievementManager.AmountOfUnlockedAchievements);
        action.OnEnter();

        Assert.True(notAnAchievement.Finished);
        Assert.True(action.Finished);
        // The template itself stays unachieved. The unlocked achievement is the instance the
        // manager made from it, and its pop-up in the corner shows the template's title term.
        Assert.False(template.Achieved);
        Assert.Same(AchievementManager.GetInstantiatedAchievementFromTemplate(template), Assert.Single(AchievementManager.UnlockedAchievements));
        AchievementNotification shown = Assert.Single(corner.GetComponentsInChildren<AchievementNotification>());
        Assert.Equal("FOUND_IT_TITLE", GetField<I2.Loc.Localize>(shown, "_title").Term);
    }

    [Theory]
    [InlineData(true, true)]
    [InlineData(false, false)]
    public void OnlyUnlockableWeaponsCountTowardsTheStoreAchievementWhichComesBackAfterANewStart(bool unlockable, bool achieved)
    {
        // Clears and rebuilds the stat and achievement assets, so the second StartGame gets fresh
        // objects with no state from the first run.
        Action assets = () =>
        {
            _stats.Clear();
            _achievements.Clear();
            Achievement("GUN_COLLECTOR", Stat<BoughtWeaponsInShopStatItem>("WEAPONS_PURCHASED"), 1, null);
        };
        assets();
        Weapon weapon = Weapon("Caw", WeaponCategory.Shoota, 41, unlockable, 40);
        StartGame();
        // Only a weapon marked unlockable is expected to count. With unlockable false, the stat
        // stays 0 and the achievement stays locked after the new start.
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
        Action statAssets = () => SetField(Stat<VersusMatchesPlayedStatItem>("VERSUS_WINS"), "_needsToWinMatch", true);
        statAssets();
        StartGame();

        // The stat counts only won matches, so a win followed by a loss gives 1.
        ProfileManager.CompleteVersusLevel(_versusLevelA, true);
        ProfileManager.CompleteVersusLevel(_versusLevelA, false);
        Assert.Equal(1, StatManager.GetInstantiatedStat("VERSUS_WINS").Value);
        // Right after the win the saved stats do not yet name VERSUS_WINS. After the frame below
        // they do, and the value survives the new start.
        Assert.DoesNotContain("VERSUS_WINS", SaveData.GetString(SaveDataDefines.SavedStats));
        EngineLoop.RunFrame();
        SaveData.WriteSaveData();

        NewStart();
        _stats.Clear();
        statAssets();
        StartGame();

        Assert.Equal(1, StatManager.GetInstantiatedStat("VERSUS_WINS").Value);
    }

    [Fact]
    public void AWinAfterTheStatsAreResetIsSavedAsTheOnlyWin()
    {
        SetField(Stat<VersusMatchesPlayedStatItem>("VERSUS_WINS"), "_needsToWinMatch", true);
        StartGame();
        ProfileManager.CompleteVersusLevel(_versusLevelA, true);
        EngineLoop.RunFrame();

        // After the reset, a single new win is expected to be both the live value and the saved
        // value, 1, not 2.
        PlatformDependentStatImplementation.ResetStats();
        ProfileManager.CompleteVersusLevel(_versusLevelA, true);
        EngineLoop.RunFrame();

        Assert.Equal(1, StatManager.GetInstantiatedStat("VERSUS_WINS").Value);
        Assert.Equal(1, JsonUtility.FromJson<StringIntDictionary>(SaveData.GetString(SaveDataDefines.SavedStats))["VERSUS_WINS"]);
    }

    [Fact]
    public void SecretsFoundCountsTheTeethOfALinkedPairOfLevelsOnceAtTheNextStart()
    {
        // Links the first campaign level to the second.
        _campaignLevel.LinkToNextLevel = true;
        Action statAssets = () => Stat<GenericStatItem>("SECRETS_FOUND");
        statAssets();
        StartGame();
        CoreEntity player = PlayerCharacter();
        int id = 0;
        // One tooth with ids 1, 2 and 3 is collected in each of the three levels.
        foreach (LevelDescription level in new[] { _campaignLevel, _campaignLevel2, _campaignLevel3 })
        {
            GGWPUNLevelLoadManager.ActiveScene = level.Scene;
            TeethPickup teeth = Teeth(++id, 1);
            EngineLoop.RunFrame();
            Enter(teeth, player);
        }
        SaveData.WriteSaveData();

        NewStart();
        _stats.Clear();
        statAssets();
        StartGame();

        // The first level counts its own tooth and the linked level's tooth, giving 2.
        // SECRETS_FOUND is 3, one per tooth, so the linked level's tooth is not counted a second
        // time.
        Assert.Equal(2, ProfileManager.CollectedTeethCount(_campaignLevel));
        Assert.Equal(3, StatManager.GetInstantiatedStat("SECRETS_FOUND").Value);
    }

    [Fact]
    public void TheLocalCharactersTaggedPickupsAndEachCompletedLevelAreCountedOnce()
    {
        EntityTag teethTag = new EntityTag();
        teethTag.AddTag("Teeth");
        // The PICKUPS stat counts only pickups carrying the Teeth tag. The ammo pickup has only
        // the Ammo tag.
        SetField(Stat<CollectablePickupsRegisteredStatItem>("PICKUPS"), "_pickupTag", teethTag);
        Stat<CompletedLevelsStatItem>("LEVELS");
        ZENMERENPlayer player = StartLocalGame();
        // Set before the level starts, so the level completed below is the one that is active.
        GGWPUNLevelLoadManager.ActiveScene = _campaignLevel.Scene;
        StartCampaignLevel();
        TeethPickup teeth = Teeth(1, 1);
        teeth.TriggerTag = teethTag;
        CollectablePickup ammo = new GameObject("Ammo").AddComponent<CollectablePickup>();
        ammo.TriggerTag = new EntityTag();
        ammo.TriggerTag.AddTag("Ammo");
        EngineLoop.RunFrame();

        Enter(teeth, player.PlayerCharacter);
        Enter(ammo, player.PlayerCharacter);
        // Completing the same level twice is expected to count once for LEVELS.
        ProfileManager.CompleteCampaignLevel(_campaignLevel);
        ProfileManager.CompleteCampaignLevel(_campaignLevel);

        Assert.Equal(1, StatManager.GetInstantiatedStat("PICKUPS").Value);
        Assert.Equal(1, StatManager.GetInstantiatedStat("LEVELS").Value);
    }

    [Theory]
    [InlineData(GameModeFilterSetting.All, 1)]
    [InlineData(GameModeFilterSetting.Versus, 0)]
    public void TheLocalCharactersDeathCountsWhereTheStatsGameModeFilterAllows(GameModeFilterSetting filter, int deaths)
    {
        // The filter decides whether a death in this campaign level counts. With All it gives 1,
        // with Versus it gives 0.
        SetField(Stat<DeathStatItem>("DEATHS"), "_gameModeFilter", filter);
        ZENMERENPlayer player = StartLocalGame();
        StartCampaignLevel();

        // The spawned character is killed, and one frame is run before the stat is read.
        player.PlayerCharacter.HealthComponent.Kill();
        EngineLoop.RunFrame();

        Assert.Equal(deaths, StatManager.GetInstantiatedStat("DEATHS").Value);
    }

    // ---- 6. favourites and the profile screen ----

    [Fact]
    public void VersusMapPlayCountAddsUpOverANewStartAndShowsAsTheFavourite()
    {
        StartGame();
        GGWPUNLevelLoadManager.ActiveScene = _versusLevelB.Scene;
        // Returning to the lobby while a versus level is active counts one play of that level.
        GGWPUNLevelLoadManager.ReturnToLobby();
        SaveData.WriteSaveData();

        // B's play from before the new start is added to this run's plays, so B has 2 against A's
        // 1 and is shown as the favourite.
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
        // The play count tracker is saved as text that names each level by its UniqueID.
        Assert.Contains("\"UniqueID\":\"VersusB\"", SaveData.GetString(SaveDataDefines.VersusMapPlayCountTracker));
    }

    [Theory]
    [InlineData(0, 0, "/")]
    [InlineData(1, 1, "VersusA_Name")]
    [InlineData(1, 2, "VersusB_Name")]
    public void FavouriteVersusMapIsTheMostPlayedTheFirstOnATieAndASlashWhenNoneWasPlayed(int playsOnA, int playsOnB, string shown)
    {
        StartGame();
        // A campaign play comes first and must not count as a versus map. With no versus play the
        // display shows "/".
        GGWPUNLevelLoadManager.ActiveScene = _campaignLevel.Scene;
        GGWPUNLevelLoadManager.ReturnToLobby();
        // B is played before A. On the tie of 1 each, A is still shown, so ties go to the first
        // level in the collection, not the first one played.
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

    [Fact]
    public void TheClanAndHatPlayedLongestShowAsTheFavouritesOnTheProfile()
    {
        Hat("Helmet", true, 5);
        HatDescription crown = Hat("Crown", true, 10);
        ZENMERENPlayer player = StartLocalGame();
        ProfileManager.UnlockHat(crown);
        // Clan and hat are chosen before the level starts, so the character plays the whole level
        // with Goffs and Crown.
        player.Loadout.SetSelectedClan(CharacterClanId.Clan_Goffs);
        player.Loadout.SetSelectedHat(crown);
        StartCampaignLevel();

        // The level manager's object is destroyed and a frame is run before the displays are
        // activated. The asserts expect Goffs and Crown to be reported as the clan and hat played
        // longest.
        UnityEngine.Object.Destroy(LevelManager.Instance.gameObject);
        EngineLoop.RunFrame();
        TextMeshProUGUI clan = Inactive("FavouriteClan").AddComponent<TextMeshProUGUI>();
        clan.gameObject.AddComponent<FavouriteClanDisplay>();
        TextMeshProUGUI hat = Inactive("FavouriteHat").AddComponent<TextMeshProUGUI>();
        hat.gameObject.AddComponent<FavouriteHatDisplay>();
        clan.gameObject.SetActive(true);
        hat.gameObject.SetActive(true);
        EngineLoop.RunFrame();

        Assert.Equal("Clan_Goffs_Name", clan.text);
        Assert.Equal("Crown", hat.text);
    }
}
