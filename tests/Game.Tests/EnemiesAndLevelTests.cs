/*
 * Builds enemy AI, wave spawning, cover, vents, pathfinding, surface impact effects, decals, voice
 * lines and level music out of PlayMaker machines and components made in code, then runs the
 * engine loop for a set number of frames and checks the result. The helpers supply the scene
 * pieces. Grid lays out a row of walkable nodes, SurfaceLibrary registers impact effects by
 * surface type, and EnemyPrefab registers a networked enemy under a guid. WaveLevel places the
 * wave manager, the camera and a spawn point, and SpecificSpawner wires a one-state spawn machine.
 * Several tests change static state first, such as the AudioManager voice time and lock stack, the
 * gore option, the selected difficulty and the global spawn multipliers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HutongGames.PlayMaker;
using Photon.Pun;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

/// <summary>
/// Enemy AI on the PlayMaker stand-in, waves and encounters, pathfinding, surface effects and pools,
/// level audio and voice lines, each run from its component's own entry in an offline room.
/// </summary>
public class EnemiesAndLevelTests : GameTest
{
    /// <summary>
    /// xUnit creates a new instance for each test, so this setup runs before every test method. The
    /// offline room is opened last, after the player assets and the playing level are in place.
    /// </summary>
    public EnemiesAndLevelTests(ITestOutputHelper output)
        : base(output)
    {
        // The game's references, as the start program registers them: the room needs the game manager prefab.
        LocalPlayerAssets(out _);
        PlayingLevelWithMusic();
        OfflineRoom("enemies");
    }

    /// <summary>
    /// Refers to the machine's GameObject variable of this name instead of holding a value.
    /// UseVariable makes actions read and write that variable, so one action's output (FoundEntity)
    /// becomes the next action's input (Target).
    /// </summary>
    private static FsmGameObject Var(string name)
    {
        return new FsmGameObject { Name = name, UseVariable = true };
    }

    /// <summary>
    /// The machine goes Find, Aim, Fire, Idle, leaving each state on the event its action raises.
    /// The player sits at (-4, 2) from the enemy, so a unit direction toward it is about (-0.89,
    /// 0.45); the check only asks for x below -0.7. The enemy has a weapon manager but no weapon,
    /// and FireWeaponAction is still expected to raise DONE, so the machine ends in Idle.
    /// </summary>
    [Fact]
    public void EnemyFsmFindsAndAimsAtThePlayerThenEndsItsSalvoWithoutAWeapon()
    {
        CoreEntity player = Entity("Player", EntityTeam.ET_TEAM_1_Players, new Vector2(-4f, 2f), null, typeof(AimingComponent));
        CoreEntity enemy = Entity("Enemy", EntityTeam.ET_TEAM_2_Enemies, Vector2.zero, null, typeof(AimingComponent), typeof(WeaponManagerComponent));
        PlayMakerFSM fsm = enemy.gameObject.AddComponent<PlayMakerFSM>();
        // Declares the Target variable that Var("Target") names in the Find and Aim actions.
        fsm.Fsm.Variables.GameObjectVariables = new[] { new FsmGameObject { Name = "Target" } };
        fsm.Fsm.States = new[]
        {
            State(fsm.Fsm, "Find", "FOUND", "Aim", new FindClosestEntityAction { EntityTeamFilter = EntityTeam.ET_TEAM_1_Players, IgnoreLineOfSight = true, FoundEntity = Var("Target"), OnFoundEntity = new FsmEvent("FOUND") }),
            State(fsm.Fsm, "Aim", "AIMED", "Fire", new AimAtAction { Target = Var("Target"), ReachedTargetAim = new FsmEvent("AIMED") }),
            State(fsm.Fsm, "Fire", "DONE", "Idle", new FireWeaponAction { SalvoCompleteEvent = new FsmEvent("DONE") }),
            State(fsm.Fsm, "Idle", null, null),
        };
        fsm.Fsm.StartState = "Find";

        EngineLoop.RunFrames(5);

        // The variable must hold the player's own GameObject, which shows the find action wrote
        // into the shared variable that Aim reads.
        Assert.Same(player.gameObject, fsm.FsmVariables.GetFsmGameObject("Target").Value);
        Assert.True(enemy.GetComponent<AimingComponent>().CurrentAimDirection[0].x < -0.7f);
        Assert.Equal("Idle", fsm.ActiveStateName);
    }

    /// <summary>
    /// Builds the encounter UI prefab. SetField gives its SlowFillingSlicedImage the three bar
    /// fields, each taken from the child of the same name, and the EncounterProgressBar that the
    /// wave test later finds.
    /// </summary>
    private static GameObject EncounterUI()
    {
        GameObject ui = Prefab("EncounterUI");
        SlowFillingSlicedImage image = ui.AddComponent<SlowFillingSlicedImage>();
        foreach (string bar in new[] { "_foreGroundBar", "_delayedGainBar", "_delayedDepletionBar" })
        {
            // Each private bar field receives a SlicedFilledImage added on the child named after
            // that field.
            SetField(image, bar, Child(ui, bar).AddComponent<SlicedFilledImage>());
        }
        // The wave test reads the bar's fill through the SlowFillingSlicedImage on this same
        // object.
        ui.AddComponent<EncounterProgressBar>();
        return ui;
    }

    // A networked enemy prefab, loaded by Photon through the game's AssetReferencePool.
    private static GameObject EnemyPrefab(string guid, float combatWeight)
    {
        GameObject prefab = Prefab(guid);
        // The view's asset guid matches the key registered below, so PhotonNetwork.Instantiate
        // with the guid resolves to this prefab.
        prefab.AddComponent<PhotonView>().AssetReferenceGuid = guid;
        CoreEntity entity = prefab.AddComponent<CoreEntity>();
        entity.EntityTeam = EntityTeam.ET_TEAM_2_Enemies;
        // The bonus-spawn test depends on these weights. With a grunt at 4 and an elite at 0.5,
        // only the elite fits a budget under 4.
        entity.CombatWeight = combatWeight;
        prefab.AddComponent<HealthComponent>();
        UnityEngine.AddressableAssets.AddressablesStandIn.Register(guid, prefab);
        return prefab;
    }

    // A level with the wave manager, the main camera and an enemy spawn point off screen.
    private static SpawnPointComponent WaveLevel()
    {
        new GameObject("WaveManager").AddComponent<NetworkedWaveManager>();
        GameObject camera = new GameObject("Camera", typeof(Camera));
        // The MainCamera tag is what lets Camera.main find this camera.
        camera.tag = "MainCamera";
        SpawnPointComponent spawnPoint = new GameObject("SpawnPoint").AddComponent<SpawnPointComponent>();
        // The wave test expects spawned enemies at exactly (30, 0, 0).
        spawnPoint.transform.position = new Vector2(30f, 0f);
        return spawnPoint;
    }

    /// <summary>
    /// Two grunts spawn with no interval. Destroying one should drop the progress bar to 1 of 2, a
    /// fill of 0.5. Destroying the second lets WaveClearedAction, which checks every frame, raise
    /// CLEARED; End then runs EndEncounterAction, after which no progress bar is left.
    /// </summary>
    [Fact]
    public void WaveSpawnsEnemiesAtSpawnPointsAndTheEncounterEndsWhenTheyAreCleared()
    {
        SpawnPointComponent spawnPoint = WaveLevel();
        CanvasWithSafeArea();

        GameObject spawner = new GameObject("Spawner");
        PlayMakerFSM fsm = spawner.AddComponent<PlayMakerFSM>();
        // Declares the Wave variable shared by the spawn, link and cleared actions.
        fsm.Fsm.Variables.ObjectVariables = new[] { new FsmObject { Name = "Wave" } };
        // One FsmObject pointing at the Wave variable is reused by all three actions, so they all
        // see the same wave.
        FsmObject wave = new FsmObject { Name = "Wave", UseVariable = true };
        fsm.Fsm.States = new[]
        {
            State(fsm.Fsm, "Spawn", "FINISHED", "Fight",
                new StartEncounterAction { EncounterUIPrefab = new FsmGameObject { Value = EncounterUI() } },
                new HutongGames.PlayMaker.Actions.RandomWaveSpawnAction
                {
                    SpawnPoints = new[] { spawnPoint },
                    EnemiesToSpawn = new[] { new WeightedEnemy { Enemy = EnemyPrefab("grunt", 1f), Weight = 1 } },
                    SpawnTimeInterval = 0f,
                    TotalEnemiesToSpawn = 2,
                    WaveObject = wave,
                },
                new LinkWaveToEncounterAction { WaveObject = wave, UnlinkOnExit = false }),
            State(fsm.Fsm, "Fight", "CLEARED", "End", new WaveClearedAction { WaveObject = wave, EveryFrame = true, EventOnCleared = new FsmEvent("CLEARED") }),
            State(fsm.Fsm, "End", null, null, new EndEncounterAction()),
        };
        fsm.Fsm.StartState = "Spawn";

        EngineLoop.RunFrames(5);
        // Takes a snapshot copy of the enemy team, so later destroys cannot change the array being
        // indexed.
        CoreEntity[] spawned = new List<CoreEntity>(CoreEntity.All[EntityTeam.ET_TEAM_2_Enemies]).ToArray();
        // The bar is looked up before any destroy, so it stays usable for the fill check after the
        // first kill.
        EncounterProgressBar bar = UnityEngine.Object.FindObjectOfType<EncounterProgressBar>();
        Assert.Equal(2, spawned.Length);
        Assert.Equal(new Vector3(30f, 0f, 0f), spawned[0].transform.position);
        Assert.Equal("Fight", fsm.ActiveStateName);

        spawned[0].NetworkedDestroy();
        EngineLoop.RunFrame();
        // One of the two enemies is gone, so the fill is expected at 1/2 = 0.5 after a single
        // frame.
        Assert.Equal(0.5f, bar.GetComponent<SlowFillingSlicedImage>().FillAmount);
        spawned[1].NetworkedDestroy();
        EngineLoop.RunFrames(2);

        Assert.Equal("End", fsm.ActiveStateName);
        // After EndEncounterAction, no EncounterProgressBar should remain in the scene.
        Assert.Null(UnityEngine.Object.FindObjectOfType<EncounterProgressBar>());
    }

    /// <summary>
    /// Creates the grunt through PhotonNetwork.Instantiate so it carries a live PhotonView. It is
    /// then destroyed over the network while error logs are collected. The test expects the entity
    /// to be gone and no error to be logged.
    /// </summary>
    [Fact]
    public void ANetworkedEnemyDestroyedClearsItsBufferedRpcsWhileItsViewIsThere()
    {
        EnemyPrefab("grunt", 1f);
        CoreEntity enemy = PhotonNetwork.Instantiate("grunt", Vector3.zero, Quaternion.identity).GetComponent<CoreEntity>();
        EngineLoop.RunFrame();
        List<string> errors = new List<string>();
        // Only messages of type Error are collected; warnings and plain logs are ignored.
        Application.LogCallback onLog = (message, stackTrace, type) => { if (type == LogType.Error) errors.Add(message); };
        Application.logMessageReceived += onLog;

        enemy.NetworkedDestroy();
        EngineLoop.RunFrame();
        // The handler is removed before the assertions, so a failing assert cannot leave it
        // attached to the static event for later tests.
        Application.logMessageReceived -= onLog;

        // Uses == instead of Assert.Null because Unity's overloaded equality reports a destroyed
        // object as null while the C# reference stays set.
        Assert.True(enemy == null);
        Assert.Empty(errors);
    }

    // A level's navigation grid: walk edges both ways between nodes on the floor (y 0.2, the grid offset above it).
    private static Node[] Grid(NodeType type, params float[] xs)
    {
        // The settings go to the GridManager through _generationSettings. Outside the manager,
        // this helper reads only Offset, as each node's y.
        GridSettings settings = new GridSettings(2f, 0.45f, 4.5f, 7f, 0.2f, new Vector2(0.7f, 0.5f), 5f);
        Node[] nodes = new Node[xs.Length];
        for (int i = 0; i < xs.Length; i++)
        {
            // Nodes are named N0, N1 and so on in x order; these are the names Route prints.
            nodes[i] = ScriptableObject.CreateInstance<Node>().Init(type, new Vector2(xs[i], settings.Offset), "N" + i);
            if (i > 0)
            {
                // Two one-way edges per neighbouring pair, so routes can run both left and right
                // along the row.
                ScriptableObject.CreateInstance<Edge>().Init(nodes[i - 1], nodes[i], EdgeType.Walk_Medium);
                ScriptableObject.CreateInstance<Edge>().Init(nodes[i], nodes[i - 1], EdgeType.Walk_Medium);
            }
        }
        // The manager is built on an inactive object and activated only after its settings and
        // nodes are set, so its activation sees the full grid.
        GameObject go = Inactive("Grid");
        GridManager grid = go.AddComponent<GridManager>();
        SetField(grid, "_generationSettings", settings);
        grid.SetNodes(new List<Node>(nodes));
        go.SetActive(true);
        return nodes;
    }

    /// <summary>
    /// Fill sets a weight for each edge type. Tests then set a type's weight to 0 to bar that kind
    /// of edge.
    /// </summary>
    private static EdgeTypeWeightDictionary Weights()
    {
        EdgeTypeWeightDictionary weights = new EdgeTypeWeightDictionary();
        weights.Fill();
        return weights;
    }

    /// <summary>
    /// Turns a path into start&gt;end pairs joined by spaces. For example, edges N0 to N1 and then
    /// N1 to N2 give "N0&gt;N1 N1&gt;N2".
    /// </summary>
    private static string Route(List<Edge> path)
    {
        return string.Join(" ", path.ConvertAll(edge => edge.StartNode.name + ">" + edge.EndNode.name));
    }

    // The surface library the game loads through ManagerReferences.
    private static void SurfaceLibrary(params FXSurfaceType[] types)
    {
        // Each surface type gets four effects named after the type and the hit kind. Metal, for
        // example, yields MetalBullet, MetalEnergy, MetalForce and MetalStep, the names Pooled
        // looks for later.
        FXSurfaceLibrary library = ScriptableObject.CreateInstance<FXSurfaceLibrary>();
        foreach (FXSurfaceType type in types)
        {
            FXSurface_SO surface = ScriptableObject.CreateInstance<FXSurface_SO>();
            surface.PhysicalImpactFX = Effect(type + "Bullet");
            surface.EnergyImpactFX = Effect(type + "Energy");
            surface.ForceImpactFX = Effect(type + "Force");
            surface.FootstepFX.Add(Effect(type + "Step"));
            library.Surfaces[type] = surface;
        }
        UnityEngine.AddressableAssets.AddressablesStandIn.Register("FXSurfaceLibrary", library);
    }

    // The effect instances the VFX pool holds for a prefab of that name.
    private static List<GameObject> Pooled(string prefabName)
    {
        // Matches pools by the prefab's name, since tests know only effect names. It returns a new
        // empty list when no pool matches, so Assert.Empty also passes when no pool was created.
        foreach (KeyValuePair<GameObject, List<GameObject>> pool in VFXPool.Instance.VFXPools)
        {
            if (pool.Key.name == prefabName)
            {
                return pool.Value;
            }
        }
        return new List<GameObject>();
    }

    /// <summary>
    /// Makes a bullet that trigger hits can reach: a collider and Rigidbody2D, a projectile type
    /// set into a private field, and a hitbox with empty damage. One frame runs before returning,
    /// so its components start before a test calls Contact.
    /// </summary>
    private static GameObject Bullet(Vector2 position, FXImpactProjectileType type = FXImpactProjectileType.NormalBullet)
    {
        GameObject bullet = new GameObject("Bullet", typeof(BoxCollider2D), typeof(Rigidbody2D));
        SetField(bullet.AddComponent<ProjectileComponent>(), "_projectileType", type);
        bullet.AddComponent<HitBoxComponent>().ImpactDamage = new DamageDescription();
        bullet.transform.position = position;
        EngineLoop.RunFrame();
        return bullet;
    }

    /// <summary>
    /// The first hit should create a MetalBullet pool of five instances, one of them placed at the
    /// hit point. The second hit at x 5 should reuse that same list, still five long, with an
    /// instance moved to the new point.
    /// </summary>
    [Fact]
    public void BulletHittingAMetalWallPlaysTheMetalImpactFromTheVfxPool()
    {
        SurfaceLibrary(FXSurfaceType.Default, FXSurfaceType.Metal);
        GameObject wall = new GameObject("Wall", typeof(BoxCollider2D));
        wall.AddComponent<FXSurface>().SurfaceType = FXSurfaceType.Metal;
        GameObject bullet = Bullet(new Vector2(3f, 1f));

        // Passes the wall's collider to the bullet's OnTriggerEnter2D.
        Contact(bullet, "OnTriggerEnter2D", wall.GetComponent<Collider2D>());
        List<GameObject> pool = Pooled("MetalBullet");
        Assert.Equal(5, pool.Count);
        Assert.Contains(pool, go => go.transform.position == new Vector3(3f, 1f, 0f));
        // Default has effects registered too, but a hit on Metal must not spawn them.
        Assert.Empty(Pooled("DefaultBullet"));
        EngineLoop.RunFrames(2);

        bullet.transform.position = new Vector2(5f, 1f);
        Contact(bullet, "OnTriggerEnter2D", wall.GetComponent<Collider2D>());
        // Assert.Equal on two lists compares their elements, so this checks that the pool still
        // holds the same instances.
        Assert.Equal(pool, Pooled("MetalBullet"));
        Assert.Equal(5, pool.Count);
        Assert.Contains(pool, go => go.transform.position == new Vector3(5f, 1f, 0f));
    }

    // A voice line answering an event, with one key group whose filter looks at the target's tags.
    private static VoiceLine Line(VoiceEvents onEvents, float waitTime, TagFilterSetting setting, string tag)
    {
        // With Chance at 1, the tests expect the line to play on every matching event. The wait
        // time also forms the FMOD path, so each line gets its own event and its wait shows which
        // line played.
        VoiceLine line = new VoiceLine { OnEvents = onEvents, Chance = 1f, WaitTimeAfterEffect = waitTime };
        line.ClipReference = FMODUnity.RuntimeManager.PathToEventReference("event:/Voice/" + waitTime);
        VoiceLineKeyGroup group = new VoiceLineKeyGroup { KeyGroupID = 1, StartNumber = 1, EndNumber = 3 };
        // The filter checks the event's target, here the killed entity, for the tag using the
        // given setting: MustHaveOne or CantHaveAny.
        TagBasedFilter.TagFilter filter = new TagBasedFilter.TagFilter { Target = TagTarget.Target, Setting = setting };
        filter.Tag.AddTag(tag);
        group.Filter.Filters.Add(filter);
        line.KeyGroupList.Add(group);
        return line;
    }

    /// <summary>
    /// Three lines: a Death line that a kill does not trigger, a Kill line for targets tagged Boss,
    /// and a Kill line for targets without that tag. Killing a Boss should choose the 30 s line and
    /// a Grunt the 5 s line, and the chosen wait moves EligibleForVoiceTime that many seconds
    /// ahead.
    /// </summary>
    [Theory]
    [InlineData("Boss", 30)]
    [InlineData("Grunt", 5)]
    public void VoiceComponentPlaysTheKillLineWhoseTagFilterFitsTheKilledEntity(string killedTag, int waitTime)
    {
        // Static voice state is reset first, to an empty lock stack and an eligible time in the
        // past, so state left by earlier tests cannot block the line.
        AudioManager.VoiceLockedStack.Clear();
        AudioManager.SetVoiceTime(DateTime.MinValue);
        CoreEntity killed = Entity("Killed", EntityTeam.ET_TEAM_2_Enemies, Vector2.zero, go => go.GetComponent<CoreEntity>().EntityTag.AddTag(killedTag));
        CoreEntity player = Entity("Player", EntityTeam.ET_TEAM_1_Players, Vector2.zero, go =>
        {
            VoiceComponent voice = go.AddComponent<VoiceComponent>();
            voice.VoiceLines.Add(Line(VoiceEvents.Death, 60f, TagFilterSetting.CantHaveAny, "Boss"));
            voice.VoiceLines.Add(Line(VoiceEvents.Kill, 30f, TagFilterSetting.MustHaveOne, "Boss"));
            voice.VoiceLines.Add(Line(VoiceEvents.Kill, 5f, TagFilterSetting.CantHaveAny, "Boss"));
        });
        EngineLoop.RunFrame();

        player.BroadcastOnKill(killed, 0);

        // Measured just after the call, so the remaining wait sits at or just under waitTime, for
        // example about 29.99 for the Boss line. The range allows one second of elapsed time.
        double wait = (AudioManager.EligibleForVoiceTime - DateTime.Now).TotalSeconds;
        Assert.InRange(wait, waitTime - 1, waitTime);
    }

    /// <summary>
    /// The player has a PhotonView and a HealthComponent so that Kill can run. After the kill line
    /// starts, the player's death should stop that FMOD instance within one frame.
    /// </summary>
    [Fact]
    public void DyingStopsTheVoiceLineStillPlaying()
    {
        AudioManager.VoiceLockedStack.Clear();
        AudioManager.SetVoiceTime(DateTime.MinValue);
        CoreEntity killed = Entity("Killed", EntityTeam.ET_TEAM_2_Enemies, Vector2.zero, null);
        CoreEntity player = Entity("Player", EntityTeam.ET_TEAM_1_Players, Vector2.zero,
            go => go.AddComponent<VoiceComponent>().VoiceLines.Add(Line(VoiceEvents.Kill, 5f, TagFilterSetting.CantHaveAny, "Boss")),
            typeof(PhotonView), typeof(HealthComponent));
        EngineLoop.RunFrame();
        player.BroadcastOnKill(killed, 0);
        // The instance is read from the private field as soon as the line starts, so the check
        // after death looks at that same instance.
        FMOD.Studio.EventInstance line = GetField<FMOD.Studio.EventInstance>(player.GetComponent<VoiceComponent>(), "_activeInstance");
        Assert.True(AudioManager.GetIsEventInstancePlaying(line));

        player.HealthComponent.Kill();
        EngineLoop.RunFrame();

        Assert.False(AudioManager.GetIsEventInstancePlaying(line));
    }

    /// <summary>
    /// The Custom surface has Blood as its gore visual and Sparks as its non-gore visual. The gore
    /// option decides which one appears at the hit point, and neither case may fall back to the
    /// DefaultBullet effect.
    /// </summary>
    [Theory]
    [InlineData(true, "Blood", "Sparks")]
    [InlineData(false, "Sparks", "Blood")]
    public void CustomSurfaceImpactFollowsTheGoreOption(bool gore, string shown, string notShown)
    {
        // The option is global, so its old value is saved and restored right after the hit, before
        // any assert that could fail and skip the restore.
        bool before = Options.GetToggleValue(ToggleOptions.Gore);
        Options.SetToggleValue(ToggleOptions.Gore, gore);
        SurfaceLibrary(FXSurfaceType.Default);
        GameObject body = new GameObject("Body", typeof(BoxCollider2D));
        FXSurface surface = body.AddComponent<FXSurface>();
        surface.SurfaceType = FXSurfaceType.Custom;
        surface.CustomVisual = Effect("Blood");
        surface.CustomNonGoreVisual = Effect("Sparks");
        GameObject bullet = Bullet(new Vector2(2f, 0f));

        Contact(bullet, "OnTriggerEnter2D", body.GetComponent<Collider2D>());
        Options.SetToggleValue(ToggleOptions.Gore, before);

        Assert.Contains(Pooled(shown), go => go.transform.position == new Vector3(2f, 0f, 0f));
        Assert.Empty(Pooled(notShown));
        Assert.Empty(Pooled("DefaultBullet"));
    }

    /// <summary>
    /// Creates 51 decals, one more than the fifty in the test name. The oldest, at index 0, should
    /// be near half alpha after 0.5 s and destroyed after another 0.6 s, while the next one stays
    /// at full alpha.
    /// </summary>
    [Fact]
    public void DecalPoolFadesOutTheOldestDecalOnceMoreThanFiftyLie()
    {
        List<DecalPool> decals = new List<DecalPool>();
        for (int i = 0; i < 51; i++)
        {
            decals.Add(new GameObject("Decal" + i, typeof(SpriteRenderer)).AddComponent<DecalPool>());
        }
        EngineLoop.RunFrame();

        // Turns 0.5 s into whole frames. The cast truncates, so slightly less time may pass, which
        // the 0.4 to 0.6 range absorbs.
        EngineLoop.RunFrames((int)(0.5f / Time.deltaTime));
        Assert.InRange(decals[0].GetComponent<SpriteRenderer>().color.a, 0.4f, 0.6f);
        Assert.Equal(1f, decals[1].GetComponent<SpriteRenderer>().color.a);
        // Another 0.6 s, about 1.1 s in all, by which time the faded decal should be destroyed.
        EngineLoop.RunFrames((int)(0.6f / Time.deltaTime));

        Assert.True(decals[0] == null);
        // Counts with Unity's null equality, so destroyed decals drop out and exactly 50 should
        // remain.
        Assert.Equal(50, decals.Count(decal => decal != null));
    }

    /// <summary>
    /// Entry 0 is a grunt of weight 2 at Base and entry 1 an elite of weight 1 at Hard. On Normal
    /// only the two grunts spawn; on Hard the elite joins them. The wave must count every spawned
    /// enemy.
    /// </summary>
    [Theory]
    [InlineData(Difficulty.Normal, 2, 0)]
    [InlineData(Difficulty.Hard, 2, 1)]
    public void SpecificWaveSpawnsOnlyTheEnemiesOfTheCurrentDifficulty(Difficulty difficulty, int grunts, int elites)
    {
        SpawnPointComponent spawnPoint = WaveLevel();
        GameSettings.SelectedDifficulty = difficulty;
        // The global settings asset: no bonus spawns at any difficulty.
        DifficultyMultiplierDictionary bonus = new DifficultyMultiplierDictionary();
        foreach (Difficulty_Internal level in Enum.GetValues(typeof(Difficulty_Internal)))
        {
            bonus[level] = 0f;
        }
        // A zero multiplier for each internal difficulty, so bonus spawns cannot change the
        // counts.
        ZENMERENGlobalSettings.DifficultyMultiplier_Spawns = bonus;
        GameObject spawner = new GameObject("Spawner");
        PlayMakerFSM fsm = spawner.AddComponent<PlayMakerFSM>();
        fsm.Fsm.Variables.ObjectVariables = new[] { new FsmObject { Name = "Wave" } };
        fsm.Fsm.States = new[]
        {
            State(fsm.Fsm, "Spawn", null, null, new SpecificWaveSpawnAction
            {
                Spawnpoints = new[] { spawnPoint },
                WeightedEnemyValues = new[] { new WeightedEnemy { Enemy = EnemyPrefab("grunt", 1f), Weight = 2 }, new WeightedEnemy { Enemy = EnemyPrefab("elite", 3f), Weight = 1 } },
                WeightedEnemyKeys = new[] { 0, 0 },
                InitialEnemyEvents = new FsmEvent[2],
                IncludeInWave = new[] { true, true },
                SpawnDifficulty = new[] { Difficulty_Internal.Base, Difficulty_Internal.Hard },
                SpawnTimeInterval = 0f,
                WaveObject = new FsmObject { Name = "Wave", UseVariable = true },
            }),
        };

        EngineLoop.RunFrames(6);

        List<CoreEntity> spawned = new List<CoreEntity>(CoreEntity.All[EntityTeam.ET_TEAM_2_Enemies]);
        Assert.Equal(grunts, spawned.FindAll(entity => entity.name.Contains("grunt")).Count);
        Assert.Equal(elites, spawned.FindAll(entity => entity.name.Contains("elite")).Count);
        // EntitiesLeft on the wave stored in the Wave variable must equal the number spawned.
        Assert.Equal(grunts + elites, ((Wave)fsm.FsmVariables.GetFsmObject("Wave").Value).EntitiesLeft());
    }

    // A spawner on the master client with the given entries, every entry at spawn point 0, included
    // in the wave and of base difficulty, and no bonus spawns; it moves to "Done" when it finishes.
    private static PlayMakerFSM SpecificSpawner(string name, SpawnPointComponent spawnPoint, params WeightedEnemy[] enemies)
    {
        // Set before the machine runs, so a test may overwrite it afterwards, as the bonus test
        // does with 0.5.
        ZENMERENGlobalSettings.DifficultyMultiplier_Spawns = Difficulties(0f);
        PlayMakerFSM fsm = new GameObject(name).AddComponent<PlayMakerFSM>();
        fsm.Fsm.Variables.ObjectVariables = new[] { new FsmObject { Name = "Wave" } };
        fsm.Fsm.States = new[]
        {
            State(fsm.Fsm, "Spawn", "FINISHED", "Done", new SpecificWaveSpawnAction
            {
                Spawnpoints = new[] { spawnPoint },
                WeightedEnemyValues = enemies,
                WeightedEnemyKeys = new int[enemies.Length],
                InitialEnemyEvents = new FsmEvent[enemies.Length],
                IncludeInWave = Enumerable.Repeat(true, enemies.Length).ToArray(),
                SpawnDifficulty = Enumerable.Repeat(Difficulty_Internal.Base, enemies.Length).ToArray(),
                SpawnTimeInterval = 0f,
                WaveObject = new FsmObject { Name = "Wave", UseVariable = true },
            }),
            State(fsm.Fsm, "Done", null, null),
        };
        return fsm;
    }

    /// <summary>
    /// A null first entry of weight 2 is skipped, and the grunt of weight 3 should spawn three
    /// times. The machine must still finish into Done.
    /// </summary>
    [Fact]
    public void SpecificWaveSpawnsEveryValidEnemyWhenAnEntryWithoutAnEnemyComesFirst()
    {
        SpawnPointComponent spawnPoint = WaveLevel();
        PlayMakerFSM fsm = SpecificSpawner("Spawner", spawnPoint, new WeightedEnemy { Enemy = null, Weight = 2 }, new WeightedEnemy { Enemy = EnemyPrefab("grunt", 1f), Weight = 3 });

        EngineLoop.RunFrames(8);

        Assert.Equal(3, CoreEntity.All[EntityTeam.ET_TEAM_2_Enemies].Count);
        Assert.Equal("Done", fsm.ActiveStateName);
    }

    [Fact]
    public void SpecificWaveWithNoUsableEnemyFinishesWithoutSpawning()
    {
        // With only a null entry, nothing spawns and FINISHED must still lead to Done within three
        // frames.
        PlayMakerFSM fsm = SpecificSpawner("Spawner", WaveLevel(), new WeightedEnemy { Enemy = null, Weight = 2 });

        EngineLoop.RunFrames(3);

        Assert.Equal("Done", fsm.ActiveStateName);
        Assert.Empty(CoreEntity.All[EntityTeam.ET_TEAM_2_Enemies]);
    }

    /// <summary>
    /// On Normal, a Base grunt of weight 4 and an elite of weight 0.5 marked Hard. Exactly one
    /// enemy should be out and counted by the wave.
    /// </summary>
    [Fact]
    public void SpecificWaveBonusSpawnsBelowTopDifficultyLeaveOutHarderEnemies()
    {
        GameSettings.SelectedDifficulty = Difficulty.Normal;
        PlayMakerFSM fsm = SpecificSpawner("Spawner", WaveLevel(), new WeightedEnemy { Enemy = EnemyPrefab("grunt", 4f), Weight = 1 }, new WeightedEnemy { Enemy = EnemyPrefab("elite", 0.5f), Weight = 1 });
        ((SpecificWaveSpawnAction)fsm.Fsm.States[0].Actions[0]).SpawnDifficulty[1] = Difficulty_Internal.Hard;
        // The bonus budget (under 4) only fits the elite, which this difficulty leaves out. The
        // state stays, so the wave keeps the buffer the action gave it.
        ZENMERENGlobalSettings.DifficultyMultiplier_Spawns = Difficulties(0.5f);
        // With no transitions, FINISHED leads nowhere and the machine stays in Spawn.
        fsm.Fsm.States[0].Transitions = new FsmTransition[0];

        EngineLoop.RunFrames(6);

        Assert.Single(CoreEntity.All[EntityTeam.ET_TEAM_2_Enemies]);
        Assert.Equal(1, ((Wave)fsm.FsmVariables.GetFsmObject("Wave").Value).EntitiesLeft());
    }

    /// <summary>
    /// Both spawners cap their wave at one and aim for two enemies each. After four frames each has
    /// one enemy out. Once both are destroyed, each should spawn its second enemy, giving two
    /// again, and both machines must reach Done.
    /// </summary>
    [Fact]
    public void WaveSpawnersCappedAtOneWithNoMinimumSpawnTheNextEnemyOnceTheWaveIsEmpty()
    {
        SpawnPointComponent spawnPoint = WaveLevel();
        PlayMakerFSM specific = SpecificSpawner("Specific", spawnPoint, new WeightedEnemy { Enemy = EnemyPrefab("grunt", 1f), Weight = 2 });
        ((SpecificWaveSpawnAction)specific.Fsm.States[0].Actions[0]).MaxAmountInWaveBasedOnDifficulty = new[] { 1, 1, 1, 1, 1 };
        PlayMakerFSM random = new GameObject("Random").AddComponent<PlayMakerFSM>();
        random.Fsm.Variables.ObjectVariables = new[] { new FsmObject { Name = "Wave" } };
        random.Fsm.States = new[]
        {
            State(random.Fsm, "Spawn", "FINISHED", "Done", new HutongGames.PlayMaker.Actions.RandomWaveSpawnAction
            {
                SpawnPoints = new[] { spawnPoint },
                EnemiesToSpawn = new[] { new WeightedEnemy { Enemy = EnemyPrefab("elite", 1f), Weight = 1 } },
                SpawnTimeInterval = 0f,
                MaxAmountInWave = 1,
                TotalEnemiesToSpawn = 2,
                WaveObject = new FsmObject { Name = "Wave", UseVariable = true },
            }),
            State(random.Fsm, "Done", null, null),
        };

        EngineLoop.RunFrames(4);
        Assert.Equal(2, CoreEntity.All[EntityTeam.ET_TEAM_2_Enemies].Count);
        // ToArray copies the team first, so the loop does not run over the collection that
        // NetworkedDestroy changes.
        foreach (CoreEntity enemy in CoreEntity.All[EntityTeam.ET_TEAM_2_Enemies].ToArray())
        {
            enemy.NetworkedDestroy();
        }
        EngineLoop.RunFrames(4);

        Assert.Equal(2, CoreEntity.All[EntityTeam.ET_TEAM_2_Enemies].Count);
        Assert.Equal("Done", specific.ActiveStateName);
        Assert.Equal("Done", random.ActiveStateName);
    }

    /// <summary>
    /// Hideable nodes sit at x 0, 4 and 8 with the enemy at 5. The nearest node is at 4, a distance
    /// of 1 against 3 for the node at 8. An enemy that can crouch should take it, writing x 4 to
    /// Cover and marking the node as held by itself. One that cannot crouch should get EXPOSED,
    /// leaving Cover at 0 and the node unheld.
    /// </summary>
    [Theory]
    [InlineData(true, "Hidden", 4f)]
    [InlineData(false, "Exposed", 0f)]
    public void EnemyThatCanCrouchTakesCoverAtTheNearestFreeHideNode(bool canCrouch, string state, float coverX)
    {
        Node[] nodes = Grid(NodeType.Hideable, 0f, 4f, 8f);
        CoreEntity enemy = Entity("Enemy", EntityTeam.ET_TEAM_2_Enemies, new Vector2(5f, 0f), go => go.AddComponent<MovementController>().CanCrouch = canCrouch, typeof(AimingComponent));
        PlayMakerFSM fsm = enemy.gameObject.AddComponent<PlayMakerFSM>();
        fsm.Fsm.Variables.Vector2Variables = new[] { new FsmVector2 { Name = "Cover" } };
        FindHidePosition find = new FindHidePosition { Range = 10f, TargetHidePosition = new FsmVector2 { Name = "Cover", UseVariable = true }, FoundHideNode = new FsmEvent("HIDE"), DidNotFindHideNode = new FsmEvent("EXPOSED") };
        FsmState cover = State(fsm.Fsm, "Cover", "HIDE", "Hidden", find);
        // Adds the EXPOSED transition alongside the HIDE transition that State built.
        cover.Transitions = new[] { cover.Transitions[0], new FsmTransition { FsmEvent = new FsmEvent("EXPOSED"), ToState = "Exposed" } };
        fsm.Fsm.States = new[] { cover, State(fsm.Fsm, "Hidden", null, null), State(fsm.Fsm, "Exposed", null, null) };

        EngineLoop.RunFrame();

        Assert.Equal(state, fsm.ActiveStateName);
        Assert.Equal(coverX, fsm.FsmVariables.GetFsmVector2("Cover").Value.x);
        Assert.Equal(canCrouch ? enemy : null, GridManager.HideNodeOccupationState[nodes[1]]);
    }

    /// <summary>
    /// With the vent at x 10, entering should put the enemy at x 9, y about 2, aiming right. LEAVE
    /// should put it at x 7, y about 5, aiming left. The y values are compared to one decimal
    /// place.
    /// </summary>
    [Fact]
    public void EnemyEntersAVentAndLeavesAtItsExitFacingAway()
    {
        GameObject vent = new GameObject("Vent");
        vent.transform.position = new Vector2(10f, 0f);
        VentEntrance entrance = vent.AddComponent<VentEntrance>();
        entrance.Entry = new Vector2(1f, 2f);
        entrance.Exit = new Vector2(-1f, 5f);
        entrance.Facing = StartingFacingDirection.Right;
        CoreEntity enemy = Entity("Enemy", EntityTeam.ET_TEAM_2_Enemies, Vector2.zero, null, typeof(AimingComponent), typeof(PhysicsComponent));
        PlayMakerFSM fsm = enemy.gameObject.AddComponent<PlayMakerFSM>();
        fsm.Fsm.States = new[]
        {
            State(fsm.Fsm, "Enter", "LEAVE", "Leave", new EnterVent { VentObject = new FsmGameObject { Value = vent } }),
            State(fsm.Fsm, "Leave", null, null, new LeaveVent { VentObject = new FsmGameObject { Value = vent } }),
        };
        AimingComponent aiming = enemy.GetComponent<AimingComponent>();

        EngineLoop.RunFrame();
        Assert.Equal(9f, enemy.transform.position.x);
        Assert.Equal(2f, enemy.transform.position.y, 1);
        Assert.True(aiming.CurrentAimDirection[0].x > 0f);

        // Positions are checked straight after SendEvent, with no frame run in between.
        fsm.SendEvent("LEAVE");
        Assert.Equal(7f, enemy.transform.position.x);
        Assert.Equal(5f, enemy.transform.position.y, 1);
        Assert.True(aiming.CurrentAimDirection[0].x < 0f);
    }

    /// <summary>
    /// The library holds only Default and Metal. On Metal, a normal bullet, a laser and a force hit
    /// map to the Bullet, Energy and Force effects. Flesh is not in the library, so it falls back
    /// to DefaultBullet. Afterwards exactly one pool should exist, holding five instances.
    /// </summary>
    [Theory]
    [InlineData(FXSurfaceType.Metal, FXImpactProjectileType.NormalBullet, "MetalBullet")]
    [InlineData(FXSurfaceType.Metal, FXImpactProjectileType.Laser, "MetalEnergy")]
    [InlineData(FXSurfaceType.Metal, FXImpactProjectileType.Force, "MetalForce")]
    [InlineData(FXSurfaceType.Flesh, FXImpactProjectileType.NormalBullet, "DefaultBullet")]
    public void ImpactEffectIsChosenBySurfaceAndProjectileTypeFallingBackToDefault(FXSurfaceType surfaceType, FXImpactProjectileType projectileType, string effect)
    {
        SurfaceLibrary(FXSurfaceType.Default, FXSurfaceType.Metal);
        GameObject wall = new GameObject("Wall", typeof(BoxCollider2D));
        wall.AddComponent<FXSurface>().SurfaceType = surfaceType;
        GameObject bullet = Bullet(new Vector2(1f, 1f), projectileType);

        Contact(bullet, "OnTriggerEnter2D", wall.GetComponent<Collider2D>());

        Assert.Single(VFXPool.Instance.VFXPools);
        Assert.Equal(5, Pooled(effect).Count);
    }

    /// <summary>
    /// Nodes sit at 0, 4, 8 and 12 on y 0.2. A start at 5 and a target at 7 both lie between N1 and
    /// N2, so the route is that one edge in the direction of travel. From 1 to 11 the route crosses
    /// all three edges, and in reverse it crosses them the other way.
    /// </summary>
    [Theory]
    [InlineData(5f, 7f, "N1>N2")]
    [InlineData(7f, 5f, "N2>N1")]
    [InlineData(1f, 11f, "N0>N1 N1>N2 N2>N3")]
    [InlineData(11f, 1f, "N3>N2 N2>N1 N1>N0")]
    public void GridPathfinderRoutesFromTheStartEdgeTowardsTheTarget(float fromX, float toX, string route)
    {
        Grid(NodeType.None, 0f, 4f, 8f, 12f);
        List<Edge> path = new List<Edge>();

        Assert.True(GridPathfinder.GetPath(new Vector2(fromX, 0.2f), new Vector2(toX, 0.2f), Weights(), ref path));

        Assert.Equal(route, Route(path));
    }

    /// <summary>
    /// Eight nodes run from -8 to 20. A flee from 5 should end at the node at 20, and a flee from 9
    /// or 19 should end at the node at -8.
    /// </summary>
    [Theory]
    [InlineData(5f, 20f)]
    [InlineData(9f, -8f)]
    [InlineData(19f, -8f)]
    public void GridPathfinderFleePathEndsAtTheNodeFarthestAlongTheGrid(float fromX, float endX)
    {
        Node[] nodes = Grid(NodeType.None, -8f, -4f, 0f, 4f, 8f, 12f, 16f, 20f);
        // A jump from the far right node that the entity cannot use: the search never opens it.
        ScriptableObject.CreateInstance<Edge>().Init(nodes[7], ScriptableObject.CreateInstance<Node>().Init(NodeType.None, new Vector2(24f, 4.2f), "Ledge"), EdgeType.Jump);
        EdgeTypeWeightDictionary weights = Weights();
        // A weight of 0 marks Jump edges as unusable, which is why the Ledge edge is not taken.
        weights[EdgeType.Jump] = 0f;
        List<Edge> path = new List<Edge>();

        Assert.True(GridPathfinder.GetFleePath(new Vector2(fromX, 0.2f), weights, ref path, EdgeType.Walk_All));

        Assert.Equal(endX, path[path.Count - 1].EndNode.Position.x);
    }

    [Fact]
    public void GridPathfinderPathCostIsTheRouteToItsLastNodePlusTheRestToThePosition()
    {
        Grid(NodeType.None, 0f, 4f, 8f, 12f);
        List<Edge> path = new List<Edge>();
        GridPathfinder.GetPath(new Vector2(1f, 0.2f), new Vector2(11f, 0.2f), Weights(), ref path);

        // 3 to the first node, 4 and 4 to the last, then 1 back to x 11.
        Assert.Equal(12f, GridPathfinder.CalculatePathCost(path, new Vector2(11f, 0.2f)), 3);
    }

    /// <summary>
    /// Setting Walk_Medium to 0 bars every edge Grid built, so GetPath must return false.
    /// </summary>
    [Fact]
    public void GridPathfinderFindsNoPathOverEdgesItCannotUse()
    {
        Grid(NodeType.None, 0f, 4f, 8f, 12f);
        EdgeTypeWeightDictionary weights = Weights();
        weights[EdgeType.Walk_Medium] = 0f;
        List<Edge> path = new List<Edge>();

        Assert.False(GridPathfinder.GetPath(new Vector2(1f, 0.2f), new Vector2(11f, 0.2f), weights, ref path));
    }

    /// <summary>
    /// Two cases: a cooldown 30 s away with no lock, and no cooldown with one lock pushed. In both,
    /// the kill line must stay quiet, so EligibleForVoiceTime keeps the value set here.
    /// </summary>
    [Theory]
    [InlineData(30, false)]
    [InlineData(0, true)]
    public void VoiceComponentKeepsQuietWhileTheVoiceCooldownRunsOrAVoiceIsLocked(int cooldownSeconds, bool locked)
    {
        AudioManager.VoiceLockedStack.Clear();
        if (locked)
        {
            AudioManager.PushVoiceLockStack();
        }
        DateTime eligible = DateTime.Now.AddSeconds(cooldownSeconds);
        AudioManager.SetVoiceTime(eligible);
        CoreEntity killed = Entity("Killed", EntityTeam.ET_TEAM_2_Enemies, Vector2.zero, null);
        CoreEntity player = Entity("Player", EntityTeam.ET_TEAM_1_Players, Vector2.zero, go => go.AddComponent<VoiceComponent>().VoiceLines.Add(Line(VoiceEvents.Kill, 5f, TagFilterSetting.CantHaveAny, "Boss")));
        EngineLoop.RunFrame();

        player.BroadcastOnKill(killed, 0);
        // The lock stack is cleared before asserting, so a failing assert cannot leave the lock in
        // place for other tests.
        AudioManager.VoiceLockedStack.Clear();

        Assert.Equal(eligible, AudioManager.EligibleForVoiceTime);
    }

    /// <summary>
    /// Inner and outer bounds of one hittable range.
    /// </summary>
    private static FsmVector2_Ext Range(float inner, float outer)
    {
        return new FsmVector2_Ext { Inner = inner, Outer = outer };
    }

    /// <summary>
    /// Melee spans 0.1 to 3 and ranged spans 4 to 12 in every direction. A player at 2 is in melee
    /// range and one at 8 in ranged range. At 25 it is beyond both, which should send LOST.
    /// </summary>
    [Theory]
    [InlineData(2f, "Melee")]
    [InlineData(8f, "Ranged")]
    [InlineData(25f, "Lost")]
    public void DetectTargetSendsTheEventForTheRangeThePlayerIsIn(float distance, string state)
    {
        // Gives the player a child body carrying a HealthComponentProxy, alongside its
        // HealthComponent.
        Entity("Player", EntityTeam.ET_TEAM_1_Players, new Vector2(distance, 0f), go =>
        {
            GameObject body = new GameObject("Body");
            body.transform.SetParent(go.transform, false);
            body.AddComponent<HealthComponentProxy>();
        }, typeof(HealthComponent));
        CoreEntity enemy = Entity("Enemy", EntityTeam.ET_TEAM_2_Enemies, Vector2.zero, null, typeof(AimingComponent));
        PlayMakerFSM fsm = enemy.gameObject.AddComponent<PlayMakerFSM>();
        DetectTarget detect = new DetectTarget
        {
            AccountForFreeSpace = false,
            ForceOnScreen = false,
            MeleeHittableRange_Horizontal = Range(0.1f, 3f),
            MeleeHittableRange_Up = Range(0.1f, 3f),
            MeleeHittableRange_Down = Range(0.1f, 3f),
            RangedHittableRange_Horizontal = Range(4f, 12f),
            RangedHittableRange_Up = Range(4f, 12f),
            RangedHittableRange_Down = Range(4f, 12f),
            PlayerIsHittableMeleeEvent = new FsmEvent("MELEE"),
            PlayerIsHittableRangedEvent = new FsmEvent("RANGED"),
            PlayerIsNotVisibleEvent = new FsmEvent("LOST"),
        };
        FsmState detecting = State(fsm.Fsm, "Detect", null, null, detect);
        // Each event leads to the state of the same name with only the first letter capitalised,
        // so MELEE goes to Melee.
        detecting.Transitions = new[] { "MELEE", "RANGED", "LOST" }.Select(name => new FsmTransition { FsmEvent = new FsmEvent(name), ToState = name[0] + name.Substring(1).ToLowerInvariant() }).ToArray();
        fsm.Fsm.States = new[] { detecting, State(fsm.Fsm, "Melee", null, null), State(fsm.Fsm, "Ranged", null, null), State(fsm.Fsm, "Lost", null, null) };

        EngineLoop.RunFrame();

        Assert.Equal(state, fsm.ActiveStateName);
    }

    /// <summary>
    /// An enemy with combat weight 5 runs UpdateCombat, which adds it to combat. After level start
    /// the music should be Intense and playing, with ToWaaagh at 1. On CALM, the Calm state's
    /// UpdateCombat with AddToCombat false takes it out again. The music should still be Intense 50
    /// frames later and Neutral after 100 more, with ToWaaagh back at 0.
    /// </summary>
    [Fact]
    public void EnemiesEnteringCombatMakeTheLevelMusicIntenseUntilTheyLeaveIt()
    {
        CanvasWithSafeArea();
        new GameObject("Camera", typeof(Camera)).tag = "MainCamera";
        new GameObject("LevelManager").AddComponent<CampaignLevelManager>();
        new GameObject("AudioManager").AddComponent<AudioManager>();
        CoreEntity enemy = Entity("Enemy", EntityTeam.ET_TEAM_2_Enemies, Vector2.zero, go => go.GetComponent<CoreEntity>().CombatWeight = 5f, typeof(HealthComponent));
        PlayMakerFSM fsm = enemy.gameObject.AddComponent<PlayMakerFSM>();
        fsm.Fsm.States = new[]
        {
            State(fsm.Fsm, "Fight", "CALM", "Calm", new UpdateCombat()),
            State(fsm.Fsm, "Calm", null, null, new UpdateCombat { AddToCombat = false }),
        };
        EngineLoop.RunFrames(3);
        // Level start is raised by hand; the ?. skips the call when nothing is subscribed.
        GGWPUNLevelLoadManager.OnLevelStart?.Invoke();
        EngineLoop.RunFrames(3);
        Assert.Equal(MusicState.Intense, AudioManager.CurrentState);
        AudioManager.MusicSource.EventInstance.getPlaybackState(out FMOD.Studio.PLAYBACK_STATE playback);
        Assert.Equal(FMOD.Studio.PLAYBACK_STATE.PLAYING, playback);
        AudioManager.MusicSource.EventInstance.getParameterByName("ToWaaagh", out float crossfade);
        Assert.Equal(1f, crossfade);

        fsm.SendEvent("CALM");
        EngineLoop.RunFrames(50);
        Assert.Equal(MusicState.Intense, AudioManager.CurrentState);
        EngineLoop.RunFrames(100);
        Assert.Equal(MusicState.Neutral, AudioManager.CurrentState);
        AudioManager.MusicSource.EventInstance.getParameterByName("ToWaaagh", out crossfade);
        Assert.Equal(0f, crossfade);
    }

    /// <summary>
    /// FadeOut is expected to send FADED without waiting its 0.5 s when the canvas has no fade, so
    /// the machine is in Play after two frames.
    /// </summary>
    [Fact]
    public void FadeOutWithNoFadeOnTheCanvasSendsItsEventAtOnce()
    {
        CanvasWithSafeArea();
        PlayMakerFSM fsm = new GameObject("Level").AddComponent<PlayMakerFSM>();
        fsm.Fsm.States = new[]
        {
            State(fsm.Fsm, "Fade", "FADED", "Play", new FadeOut { FinishEvent = new FsmEvent("FADED"), FadeOutTime = 0.5f }),
            State(fsm.Fsm, "Play", null, null),
        };

        EngineLoop.RunFrames(2);

        Assert.Equal("Play", fsm.ActiveStateName);
    }

    /// <summary>
    /// The spawner is given no spawn points and no Wave variable. It should still finish into Done
    /// and spawn nothing.
    /// </summary>
    [Fact]
    public void WaveSpawnerWithoutSpawnPointsFinishesWithoutSpawning()
    {
        WaveLevel();
        GameObject spawner = new GameObject("Spawner");
        PlayMakerFSM fsm = spawner.AddComponent<PlayMakerFSM>();
        fsm.Fsm.States = new[]
        {
            State(fsm.Fsm, "Spawn", "FINISHED", "Done", new HutongGames.PlayMaker.Actions.RandomWaveSpawnAction
            {
                EnemiesToSpawn = new[] { new WeightedEnemy { Enemy = EnemyPrefab("grunt", 1f) } },
                TotalEnemiesToSpawn = 2,
            }),
            State(fsm.Fsm, "Done", null, null),
        };

        EngineLoop.RunFrames(3);

        Assert.Equal("Done", fsm.ActiveStateName);
        Assert.Empty(CoreEntity.All[EntityTeam.ET_TEAM_2_Enemies]);
    }
}
