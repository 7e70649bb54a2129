/*
 * Drives the game's analytics tracker, its export parser and the build and platform gating
 * components, then checks what they record or change. Analytics tests build a local offline room
 * with the helpers at the end: Player first calls OfflineRoom, then spawns a character owned by a
 * local player, and Enemy spawns an enemy with no owner. They advance frames with EngineLoop and
 * read events from the static AnalyticsStandIn.CustomEvents list through Event. Gating tests set a
 * component's flags before activating its object, run frames, then check what stays enabled,
 * active or scaled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using Xunit;

/// <summary>
/// Analytics, and the build and platform gating, through the game's own classes on the
/// engine stand-in.
/// </summary>
public class AnalyticsAndGatingTests : GameTest
{
    /// <summary>
    /// xUnit builds a new instance for every test, so this runs before each one; the recorded-event
    /// list is static and would otherwise carry events from earlier tests into the Event lookups.
    /// </summary>
    public AnalyticsAndGatingTests()
    {
        AnalyticsStandIn.CustomEvents.Clear();
    }

    // ---------- 1. Analytics ----------

    [Fact]
    public void PlayerDataTracker_ReportsTheOwnedPlayersMovementAndDamage()
    {
        CoreEntity player = Player();
        CoreEntity enemy = Enemy();
        // Sixty frames so a movement report is due; the test expects the reported position to be
        // the spawn point (3, 4) that Player uses, hence x is 3.
        EngineLoop.RunFrames(60);

        // The enemy is passed as the attacker, so the damage event is expected to name it and
        // carry the 10 unchanged.
        player.HealthComponent.TakeDamage(new DamageDescription { Damage = 10f }, enemy, null, Vector2.zero);
        EngineLoop.RunFrame();

        AnalyticsStandIn.RecordedEvent movement = Event(AnalyticsCustomEvents.MovementEventName);
        Assert.Equal(player.Owner.LocalPlayerIndex, movement.Parameters["PlayerIndex"]);
        Assert.Equal(3f, ((Vector2)movement.Parameters["PlayerPosition"]).x);
        AnalyticsStandIn.RecordedEvent damage = Event(AnalyticsCustomEvents.PlayerDamageEventName);
        Assert.Equal(enemy.FullNetworkedName, damage.Parameters["Attacker"]);
        Assert.Equal(10f, damage.Parameters["Damage"]);
        Assert.Equal(player.Owner.Loadout.CharacterClass.ToString(), damage.Parameters["CharacterClass"]);
    }

    [Fact]
    public void PlayerDataTracker_AnEnemysDeathCarriesTheDamageItDealtToThePlayer()
    {
        CoreEntity player = Player();
        CoreEntity enemy = Enemy();
        EngineLoop.RunFrame();

        // Two hits of 6 and 4 from the enemy, then its death: the death event is expected to carry
        // their sum, 10.
        player.HealthComponent.TakeDamage(new DamageDescription { Damage = 6f }, enemy, null, Vector2.zero);
        player.HealthComponent.TakeDamage(new DamageDescription { Damage = 4f }, enemy, null, Vector2.zero);
        enemy.HealthComponent.Kill();
        EngineLoop.RunFrame();

        AnalyticsStandIn.RecordedEvent death = Event(AnalyticsCustomEvents.EnemyDeathEventName);
        Assert.Equal(enemy.HealthComponent.FullNetworkedName, death.Parameters["Name"]);
        Assert.Equal(10f, death.Parameters["DamageDealtToPlayer"]);
    }

    [Fact]
    public void PlayerDataTracker_SectionTotalsCountDeathsAndDamageAndStartAgainAfterEachCheckpoint()
    {
        CoreEntity player = Player();
        CoreEntity enemy = Enemy();
        EngineLoop.RunFrame();
        // Here the player is the attacker, so these 5 count as damage the player dealt in the
        // first section, and the player's own death adds 1 to AmountOfDeaths.
        enemy.HealthComponent.TakeDamage(new DamageDescription { Damage = 5f }, player, null, Vector2.zero);
        player.HealthComponent.Kill();
        EngineLoop.RunFrame();

        // Two checkpoints back to back: the first closes the section holding the damage and death
        // above, the second closes an empty one, so its totals are expected to be 0.
        Checkpoint.OnActivatedCheckpointGlobal(1);
        Checkpoint.OnActivatedCheckpointGlobal(2);

        // FindAll keeps recording order, so index 0 is the section closed by checkpoint 1.
        List<AnalyticsStandIn.RecordedEvent> sections = AnalyticsStandIn.CustomEvents.FindAll(e => e.Name == AnalyticsCustomEvents.LevelSectionCompleteEventName);
        Assert.Equal(1, sections[0].Parameters["UniqueID"]);
        Assert.Equal(5f, sections[0].Parameters["DamageDealt"]);
        Assert.Equal(1, sections[0].Parameters["AmountOfDeaths"]);
        Assert.Equal(0f, sections[1].Parameters["DamageDealt"]);
        Assert.Equal(0, sections[1].Parameters["AmountOfDeaths"]);
        Assert.NotNull(Event(AnalyticsCustomEvents.PlayerDeathEventName));
    }

    [Fact]
    public void PlayerDataTracker_AbilityDashAndWaaaghReportThePlayersSnapshot()
    {
        CoreEntity player = Player();
        EngineLoop.RunFrame();

        // The three triggers are called directly with no frame between them; each is expected to
        // record its own event at once.
        player.ClassComponent.OnAbilityActivated();
        player.MovementController.OnShoulderBash();
        player.WaaaghComponent.OnWaaaghStart(player.WaaaghComponent);

        foreach (string name in new[] { AnalyticsCustomEvents.SpecialAbilityEventName, AnalyticsCustomEvents.DashUsedEventName, AnalyticsCustomEvents.WaaaghEventName })
        {
            AnalyticsStandIn.RecordedEvent recorded = Event(name);
            Assert.Equal(player.Owner.LocalPlayerIndex, recorded.Parameters["PlayerIndex"]);
            // No weapon is given to this character, and the tracker is expected to report that as
            // the text None.
            Assert.Equal("None", recorded.Parameters["ActiveWeapon"]);
            Assert.True(recorded.Parameters.ContainsKey("CurrentScenePath"));
        }
        Assert.Equal(false, Event(AnalyticsCustomEvents.WaaaghEventName).Parameters["BigWaaagh"]);
    }

    [Fact]
    public void PlayerDataTracker_ReportsASwapOnceItHasSettledWithTheDamageDoneByTheOldWeapon()
    {
        CoreEntity player = Player();
        CoreEntity enemy = Enemy();
        Weapon shoota = ScriptableObject.CreateInstance<Weapon>();
        shoota.Name = new I2.Loc.LocalizedString("Shoota");
        Weapon slugga = ScriptableObject.CreateInstance<Weapon>();
        slugga.Name = new I2.Loc.LocalizedString("Slugga");
        // 150 frames with no swap at all, so the check below shows no swap report appears on its
        // own.
        EngineLoop.RunFrames(150);
        Assert.Null(Event(AnalyticsCustomEvents.WeaponSwapEventName));

        enemy.HealthComponent.TakeDamage(new DamageDescription { Damage = 8f }, player, null, Vector2.zero);
        // The first switch listener is invoked by hand (old Shoota, new Slugga, slot 0) after the
        // player has dealt 8 damage.
        player.WeaponManagerComponent.OnSwitchWeapons[0](shoota, slugga, 0);
        // Nothing is expected 50 frames after the swap, and exactly one report after 100 more (150
        // in all), so the report lands between those counts and carries the 8 dealt while the old
        // weapon was held.
        EngineLoop.RunFrames(50);
        Assert.Null(Event(AnalyticsCustomEvents.WeaponSwapEventName));
        EngineLoop.RunFrames(100);

        AnalyticsStandIn.RecordedEvent swap = Assert.Single(AnalyticsStandIn.CustomEvents.FindAll(e => e.Name == AnalyticsCustomEvents.WeaponSwapEventName));
        Assert.Equal("Shoota", swap.Parameters["OldWeapon"]);
        Assert.Equal("Slugga", swap.Parameters["NewWeapon"]);
        Assert.Equal(8f, swap.Parameters["DamageDealt"]);
    }

    [Fact]
    public void PlayerDataTracker_ReportsTheWeaponChosenInTheWheelWhenTheWheelCloses()
    {
        CoreEntity player = Player();
        Weapon shoota = ScriptableObject.CreateInstance<Weapon>();
        shoota.Name = new I2.Loc.LocalizedString("Shoota");
        Weapon slugga = ScriptableObject.CreateInstance<Weapon>();
        slugga.Name = new I2.Loc.LocalizedString("Slugga");
        EngineLoop.RunFrame();
        PlayerWeaponManagerComponent weapons = player.PlayerWeaponManagerComponent;
        // Shoota goes into slot 0 first, so it is the weapon held when the wheel opens.
        weapons.ActiveWeapons[0] = shoota;

        // While the wheel is open the slot changes and the switch listener fires; closing the
        // wheel is expected to settle into a single report from Shoota to Slugga.
        weapons.WeaponWheelToggled(true);
        weapons.ActiveWeapons[0] = slugga;
        weapons.OnSwitchWeapons[0](shoota, slugga, 0);
        weapons.WeaponWheelToggled(false);
        EngineLoop.RunFrames(150);

        AnalyticsStandIn.RecordedEvent swap = Assert.Single(AnalyticsStandIn.CustomEvents.FindAll(e => e.Name == AnalyticsCustomEvents.WeaponSwapEventName));
        Assert.Equal("Shoota", swap.Parameters["OldWeapon"]);
        Assert.Equal("Slugga", swap.Parameters["NewWeapon"]);
    }

    [Fact]
    public void PlayerDataTracker_ACharacterWithoutALocalOwnerIsNotTracked()
    {
        // No Player call, so there is no local player, and Enemy passes no owner.
        OfflineRoom();
        CoreEntity enemy = Enemy();
        EngineLoop.RunFrames(60);

        Assert.Null(enemy.GetComponent<PlayerDataTracker>());
        Assert.Empty(AnalyticsStandIn.CustomEvents);
    }

    [Fact]
    public void AnalyticsParser_ParsesAnExportedFileIntoSessionsAndEvents()
    {
        // One JSON object per line, each with an event name, a session id and its custom
        // parameters; two lines share session s1.
        string file = Path.Combine(DataPath, "export.json");
        File.WriteAllLines(file, new[]
        {
            "{\"name\":\"Movement\",\"sessionid\":\"s1\",\"custom_params\":{\"PlayerIndex\":\"0\",\"PlayerPosition\":\"(1.0, 2.0)\"}}",
            "{\"name\":\"Movement\",\"sessionid\":\"s1\",\"custom_params\":{\"PlayerIndex\":\"1\"}}",
            "{\"name\":\"PlayerDeath\",\"sessionid\":\"s2\",\"custom_params\":{\"KillerName\":\"Boss\"}}"
        });

        // Sessions are expected in order of first appearance, s1 then s2, with each session's
        // events grouped by name in file order; values stay the strings from the file, so the
        // position is not turned into a vector.
        List<AnalysedSession> sessions = AnalyticsParser.Parse(file);

        Assert.Equal(new[] { "s1", "s2" }, sessions.ConvertAll(session => session.ID));
        List<Dictionary<string, object>> movement = sessions[0].AllCustomInformation["Movement"];
        Assert.Equal(2, movement.Count);
        Assert.Equal("(1.0, 2.0)", movement[0]["PlayerPosition"]);
        Assert.Equal("1", movement[1]["PlayerIndex"]);
        Assert.Equal("Boss", sessions[1].AllCustomInformation["PlayerDeath"][0]["KillerName"]);
    }

    [Fact]
    public void AnalyticsParser_NoFileGivesNoSessionsAndEachParseStartsAfresh()
    {
        string file = Path.Combine(DataPath, "export.json");
        File.WriteAllLines(file, new[] { "{\"name\":\"DashUsed\",\"sessionid\":\"s1\",\"custom_params\":{\"PlayerIndex\":\"0\"}}" });
        List<AnalysedSession> first = AnalyticsParser.Parse(file);
        Assert.Single(first);

        // An empty path and null each give an empty list instead of throwing, and neither returns
        // the session just parsed, so no state carries over between calls.
        Assert.Empty(AnalyticsParser.Parse(""));
        Assert.Empty(AnalyticsParser.Parse(null));
    }

    // ---------- 2. Build and platform gating ----------

    [Theory]
    [InlineData(true, true, false)]
    [InlineData(false, true, true)]
    [InlineData(true, false, true)]
    public void DisableByBuildVersion_DisablesTheListedComponentsAndObjectOnlyForAnUnmarkedBuild(bool retail, bool full, bool disabled)
    {
        // Rows give Retail, Full and the expected result: only with both flags set are the
        // component and object left alone; clearing either is expected to disable the listed
        // component and, with DisableLocalGameobject set, the object too.
        GameObject go = Inactive("Gated");
        MonoBehaviour listed = go.AddComponent<SaveOptionsButton>();
        DisableByBuildVersion gate = go.AddComponent<DisableByBuildVersion>();
        gate.Retail = retail;
        gate.Full = full;
        gate.DisableLocalGameobject = true;
        gate.ConmponentsToDisable.Add(listed);
        // An empty slot in the list is expected to be passed over; an exception there would fail
        // the test.
        gate.ConmponentsToDisable.Add(null);
        // Activated only after every field is set, so code that runs on activation sees the final
        // settings.
        go.SetActive(true);

        EngineLoop.RunFrame();

        Assert.Equal(disabled, !listed.enabled);
        Assert.Equal(disabled, !go.activeSelf);
    }

    [Theory]
    [InlineData(true, true, false)]
    [InlineData(false, true, true)]
    [InlineData(true, false, true)]
    public void DestroyByBuildVersion_RemovesTheObjectOnlyForAnUnmarkedBuild(bool retail, bool full, bool destroyed)
    {
        GameObject go = Inactive("Gated");
        DestroyByBuildVersion gate = go.AddComponent<DestroyByBuildVersion>();
        gate.Retail = retail;
        gate.Full = full;
        go.SetActive(true);

        // Two frames for the removal to happen before the object is compared with null.
        EngineLoop.RunFrames(2);

        Assert.Equal(destroyed, go == null);
    }

    [Theory]
    [InlineData(false, false, false, true)]
    [InlineData(true, false, false, false)]
    [InlineData(false, true, false, false)]
    [InlineData(false, false, true, true)]
    public void DisableByPlatform_HidesTheObjectAndComponentsWhenWindowsOrGogIsMarked(bool windows, bool gog, bool otherPlatforms, bool shown)
    {
        // Rows: nothing marked, or every other platform marked, keeps the object shown; marking
        // Windows alone or GOG alone is expected to hide the object and disable the listed
        // component.
        GameObject go = Inactive("Gated");
        MonoBehaviour listed = go.AddComponent<SaveOptionsButton>();
        DisableByPlatform gate = go.AddComponent<DisableByPlatform>();
        gate.Windows = windows;
        gate.GOG = gog;
        // A chained assignment: all five flags get the same value.
        gate.Steam = gate.EpicGames = gate.OSX = gate.PS5 = gate.Switch = otherPlatforms;
        gate.XboxOne = gate.XboxSeriesX = otherPlatforms;
        gate.ConmponentsToDisable.Add(listed);
        go.SetActive(true);

        EngineLoop.RunFrame();

        Assert.Equal(shown, go.activeSelf);
        Assert.Equal(shown, listed.enabled);
    }

    [Theory]
    [InlineData(false, false, false, 2f)]
    [InlineData(true, false, false, 3f)]
    [InlineData(false, true, false, 3f)]
    [InlineData(false, false, true, 2f)]
    public void ScaleByPlatform_ScalesTheSceneScaleWhenWindowsOrGogIsMarked(bool windows, bool gog, bool otherPlatforms, float expected)
    {
        GameObject go = Inactive("Scaled");
        // Starting at 2 with scaleMod 1.5, a marked Windows or GOG is expected to give 2 × 1.5 = 3
        // on x and y, otherwise 2; z is not checked.
        go.transform.localScale = new Vector3(2f, 2f, 1f);
        ScaleByPlatform scale = go.AddComponent<ScaleByPlatform>();
        scale.Windows = windows;
        scale.GOG = gog;
        // SteamDeck is one of the other platforms here, unlike in the DisableByPlatform test.
        scale.Steam = scale.SteamDeck = scale.Switch = scale.XboxOne = scale.XboxSeriesX = otherPlatforms;
        scale.scaleMod = 1.5f;
        go.SetActive(true);

        EngineLoop.RunFrame();

        // Compared to 3 decimal places, so float rounding in the multiply does not fail the check.
        Assert.Equal(expected, go.transform.localScale.x, 3);
        Assert.Equal(expected, go.transform.localScale.y, 3);
    }

    [Fact]
    public void PlatformSpecificString_ShowsTheXboxText()
    {
        GameObject go = Inactive("Prompt");
        TextMeshProUGUI text = go.AddComponent<TextMeshProUGUI>();
        PlatformSpecificString platformString = go.AddComponent<PlatformSpecificString>();
        // Three different texts go into private fields, so the result shows which one was picked,
        // here the Xbox one.
        SetField(platformString, "_xboxText", "Press A");
        SetField(platformString, "_switchText", "Press B");
        SetField(platformString, "_playstationText", "Press Cross");
        go.SetActive(true);

        EngineLoop.RunFrame();

        Assert.Equal("Press A", text.text);
    }

    [Fact]
    public void ReturnToMainMenu_OpensTheFullGamesMainMenuAndNotTheDemoOnes()
    {
        new GameObject("InputManager").AddComponent<Rewired.InputManager>();
        CanvasWithSafeArea();
        GlobalReferences globalReferences = ScriptableObject.CreateInstance<GlobalReferences>();
        // Each window prefab is named after its field, so the clone's name shows which of the
        // three was opened; Unity names an instantiated copy with a (Clone) suffix.
        foreach (string field in new[] { "_defaultMainMenuWindow", "_demoMainMenuWindow", "_conventionDemoMainMenuWindow" })
        {
            SetField(globalReferences, field, Prefab(field).AddComponent<UIWindow>());
        }
        // GlobalReferences is registered under a key, and ManagerReferences, found by name below,
        // refers to it through an AssetReferenceT with that same key.
        UnityEngine.AddressableAssets.AddressablesStandIn.Register("GlobalReferences", globalReferences);
        ManagerReferences managerReferences = ScriptableObject.CreateInstance<ManagerReferences>();
        SetField(managerReferences, "_globalReferencesAssetReference", new UnityEngine.AddressableAssets.AssetReferenceT<GlobalReferences>("GlobalReferences"));
        ResourcesStandIn.Register("ManagerReferences", managerReferences);
        UnityEngine.SceneManagement.SceneManagerStandIn.NameActiveScene("MainMenu");

        GGWPUNLevelLoadManager.ReturnToMainMenu();
        // Five frames run before the top window is read.
        EngineLoop.RunFrames(5);

        Assert.Equal("_defaultMainMenuWindow(Clone)", UIWindow.GetTopLevelWindow().name);
    }

    // ---------- helpers shared by the tests ----------

    private static AnalyticsStandIn.RecordedEvent Event(string name)
    {
        // First recorded event with that name, or null when none matches, since List.Find returns
        // the default on no match.
        return AnalyticsStandIn.CustomEvents.Find(e => e.Name == name);
    }

    /// <summary>
    /// An enemy as a spawner puts it in the room: its own prefab with health on the enemy team, and
    /// a tracker, which only a character with a local owner keeps.
    /// </summary>
    private static CoreEntity Enemy()
    {
        // A prefab key of its own: Photon's pool keeps what it loaded under a key from test to test.
        string key = "AnalyticsEnemy" + Guid.NewGuid().ToString("N");
        GameObject prefab = Prefab(key);
        // The view's asset guid is the key, the same key the prefab is registered under with both
        // registries below.
        prefab.AddComponent<Photon.Pun.PhotonView>().AssetReferenceGuid = key;
        prefab.AddComponent<CoreEntity>().EntityTeam = EntityTeam.ET_TEAM_2_Enemies;
        prefab.AddComponent<HealthComponent>();
        prefab.AddComponent<PlayerDataTracker>();
        ResourcesStandIn.Register(key, prefab);
        UnityEngine.AddressableAssets.AddressablesStandIn.Register(key, prefab);
        // InstantiateSceneObject makes a room-owned object; the data holds the enemy team and null
        // where Player passes the owner.
        return Photon.Pun.PhotonNetwork.InstantiateSceneObject(key, Vector3.zero, Quaternion.identity, 0, new object[] { EntityTeam.ET_TEAM_2_Enemies, null, false, -1 }, null).GetComponent<CoreEntity>();
    }

    /// <summary>
    /// The game's references as the start registers them, and an offline room as local play opens.
    /// </summary>
    private static void OfflineRoom()
    {
        GlobalReferences globalReferences = ScriptableObject.CreateInstance<GlobalReferences>();
        BlankCharacterClasses(globalReferences);
        GameObject gameManager = Prefab("GameManager");
        gameManager.AddComponent<GameManager>();
        SetField(globalReferences, "_gameManagerPrefab", gameManager.GetComponent<GameManager>());
        UnityEngine.AddressableAssets.AddressablesStandIn.Register("GlobalReferences", globalReferences);
        ZENMERENGlobalSettings settings = ScriptableObject.CreateInstance<ZENMERENGlobalSettings>();
        int teams = Enum.GetValues(typeof(EntityTeam)).Length;
        // One multiplier per pair of teams, all 1: with 3 team values, for example, 9 zeros are
        // made and each mapped to 1f.
        SetField(settings, "_teamDamageMultiplier", new List<float>(new float[teams * teams]).ConvertAll(_ => 1f));
        DifficultyMultiplierDictionary incoming = new DifficultyMultiplierDictionary();
        DifficultyMultiplierDictionary outgoing = new DifficultyMultiplierDictionary();
        // Every difficulty gets 1 for both incoming and outgoing damage.
        foreach (Difficulty_Internal difficulty in Enum.GetValues(typeof(Difficulty_Internal)))
        {
            incoming[difficulty] = 1f;
            outgoing[difficulty] = 1f;
        }
        SetField(settings, "_difficultyMultiplier_Incoming", incoming);
        SetField(settings, "_difficultyMultiplier_Outgoing", outgoing);
        UnityEngine.AddressableAssets.AddressablesStandIn.Register("GlobalSettings", settings);
        ManagerReferences managerReferences = ScriptableObject.CreateInstance<ManagerReferences>();
        SetField(managerReferences, "_globalSettingsAssetReference", new UnityEngine.AddressableAssets.AssetReferenceT<ZENMERENGlobalSettings>("GlobalSettings"));
        SetField(managerReferences, "_globalReferencesAssetReference", new UnityEngine.AddressableAssets.AssetReferenceT<GlobalReferences>("GlobalReferences"));
        ResourcesStandIn.Register("ManagerReferences", managerReferences);
        // Offline mode is set before CreateRoom, so Photon makes the room locally without a
        // server.
        Photon.Pun.PhotonNetwork.OfflineMode = true;
        Photon.Pun.PhotonNetwork.CreateRoom("analytics");
    }

    /// <summary>
    /// A local player's character as the game spawns it in an offline room: the owning player
    /// object and the character prefab with its components and the tracker.
    /// </summary>
    private static CoreEntity Player()
    {
        OfflineRoom();
        GameObject ownerObject = Inactive("LocalPlayer");
        ownerObject.AddComponent<Photon.Pun.PhotonView>();
        ownerObject.AddComponent<PlayerLoadoutManager>();
        ZENMERENPlayer owner = ownerObject.AddComponent<ZENMERENPlayer>();
        // The index the movement, damage and ability events are expected to report.
        owner.LocalPlayerIndex = 1;
        ownerObject.SetActive(true);
        // The owner object is activated and one frame runs before the character that refers to it
        // is spawned.
        EngineLoop.RunFrame();

        // A prefab key of its own: Photon's pool keeps what it loaded under a key from test to test.
        string key = "AnalyticsCharacter" + Guid.NewGuid().ToString("N");
        GameObject prefab = Prefab(key);
        prefab.AddComponent<Photon.Pun.PhotonView>().AssetReferenceGuid = key;
        prefab.AddComponent<CoreEntity>().EntityTeam = EntityTeam.ET_TEAM_1_Players;
        prefab.AddComponent<HealthComponent>()._baseMaxShieldHealth = 0f;
        prefab.AddComponent<PlayerWeaponManagerComponent>();
        prefab.AddComponent<ClassComponent>();
        prefab.AddComponent<WAAAGHComponent>();
        prefab.AddComponent<PhysicsComponent>();
        prefab.AddComponent<Animator>();
        prefab.AddComponent<AnimationComponent>();
        prefab.AddComponent<MovementController>();
        prefab.AddComponent<PlayerDataTracker>();
        ResourcesStandIn.Register(key, prefab);
        UnityEngine.AddressableAssets.AddressablesStandIn.Register(key, prefab);

        // Spawned at (3, 4), which the movement test reads back; unlike Enemy, the data passes the
        // owner, so this character has a local owner.
        GameObject go = Photon.Pun.PhotonNetwork.Instantiate(key, new Vector3(3f, 4f, 0f), Quaternion.identity, 0, new object[] { EntityTeam.ET_TEAM_1_Players, owner, false, -1 });
        return go.GetComponent<CoreEntity>();
    }
}
