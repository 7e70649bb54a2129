using System;
using System.Collections.Generic;
using System.Reflection;
using HutongGames.PlayMaker;
using Photon.Pun;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

/// <summary>
/// Issue 18: enemy AI on the PlayMaker stand-in, waves and encounters, pathfinding, surface effects and pools,
/// level audio and voice lines, each run from its component's own entry in an offline room.
/// </summary>
public class EnemiesAndLevelTests : GameTest
{
    private readonly ITestOutputHelper _out;

    public EnemiesAndLevelTests(ITestOutputHelper output)
    {
        _out = output;
        Application.logMessageReceived += OnLog;
        // The game's references, as the start program registers them: the room needs the game manager prefab.
        GameObject gameManager = PrefabStandIn.Create("GameManager");
        gameManager.AddComponent<GameManager>();
        GlobalReferences globalReferences = ScriptableObject.CreateInstance<GlobalReferences>();
        Set(globalReferences, "_gameManagerPrefab", gameManager.GetComponent<GameManager>());
        UnityEngine.AddressableAssets.AddressablesStandIn.Register("GlobalReferences", globalReferences);
        ManagerReferences managerReferences = ScriptableObject.CreateInstance<ManagerReferences>();
        foreach (FieldInfo field in typeof(ManagerReferences).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
        {
            field.SetValue(managerReferences, Activator.CreateInstance(field.FieldType, field.FieldType.GetGenericArguments()[0].Name));
        }
        ResourcesStandIn.Register("ManagerReferences", managerReferences);
        PhotonNetwork.OfflineMode = true;
        PhotonNetwork.CreateRoom("enemies");
    }

    public override void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        PhotonNetwork.OfflineMode = false;
        base.Dispose();
    }

    private void OnLog(string message, string stackTrace, LogType type)
    {
        _out.WriteLine(type + ": " + message + (type == LogType.Exception ? "\n" + stackTrace : ""));
    }

    // Sets a serialized field as the prefab or asset would hold it.
    private static void Set(object target, string field, object value)
    {
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (info != null)
            {
                info.SetValue(target, value);
                return;
            }
        }
        throw new ArgumentException(field);
    }

    // An entity as its prefab holds it: components and fields are set before it wakes.
    private static CoreEntity Entity(string name, EntityTeam team, Vector2 position, Action<GameObject> prefab, params Type[] components)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = position;
        CoreEntity entity = go.AddComponent<CoreEntity>();
        entity.EntityTeam = team;
        foreach (Type type in components)
        {
            go.AddComponent(type);
        }
        prefab?.Invoke(go);
        go.SetActive(true);
        return entity;
    }

    private static FsmState State(Fsm fsm, string name, string onEvent, string toState, params FsmStateAction[] actions)
    {
        FsmState state = new FsmState(fsm);
        state.Name = name;
        state.Actions = actions;
        if (onEvent != null)
        {
            state.Transitions = new[] { new FsmTransition { FsmEvent = new FsmEvent(onEvent), ToState = toState } };
        }
        return state;
    }

    private static FsmGameObject Var(string name)
    {
        return new FsmGameObject { Name = name, UseVariable = true };
    }

    [Fact]
    public void EnemyFsmFindsAimsAtAndFiresOnThePlayer()
    {
        CoreEntity player = Entity("Player", EntityTeam.ET_TEAM_1_Players, new Vector2(-4f, 2f), null, typeof(AimingComponent));
        CoreEntity enemy = Entity("Enemy", EntityTeam.ET_TEAM_2_Enemies, Vector2.zero, null, typeof(AimingComponent), typeof(WeaponManagerComponent));
        PlayMakerFSM fsm = enemy.gameObject.AddComponent<PlayMakerFSM>();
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

        Assert.Same(player.gameObject, fsm.FsmVariables.GetFsmGameObject("Target").Value);
        Assert.True(enemy.GetComponent<AimingComponent>().CurrentAimDirection[0].x < -0.7f);
        Assert.Equal("Idle", fsm.ActiveStateName);
    }

    // The level's canvas with its safe area, where the encounter UI goes.
    private static void Canvas()
    {
        GameObject canvas = new GameObject("Canvas", typeof(Canvas));
        GameObject safeArea = new GameObject("SafeArea");
        safeArea.tag = "SafeArea";
        safeArea.transform.SetParent(canvas.transform);
    }

    private static GameObject EncounterUI()
    {
        GameObject ui = PrefabStandIn.Create("EncounterUI");
        SlowFillingSlicedImage image = ui.AddComponent<SlowFillingSlicedImage>();
        foreach (string bar in new[] { "_foreGroundBar", "_delayedGainBar", "_delayedDepletionBar" })
        {
            GameObject child = new GameObject(bar);
            child.transform.SetParent(ui.transform);
            Set(image, bar, child.AddComponent<SlicedFilledImage>());
        }
        ui.AddComponent<EncounterProgressBar>();
        return ui;
    }

    // A networked enemy prefab, loaded by Photon through the game's AssetReferencePool.
    private static GameObject EnemyPrefab(string guid, float combatWeight)
    {
        GameObject prefab = PrefabStandIn.Create(guid);
        prefab.AddComponent<PhotonView>().AssetReferenceGuid = guid;
        CoreEntity entity = prefab.AddComponent<CoreEntity>();
        entity.EntityTeam = EntityTeam.ET_TEAM_2_Enemies;
        entity.CombatWeight = combatWeight;
        prefab.AddComponent<HealthComponent>();
        UnityEngine.AddressableAssets.AddressablesStandIn.Register(guid, prefab);
        return prefab;
    }

    [Fact]
    public void WaveSpawnsEnemiesAtSpawnPointsAndTheEncounterEndsWhenTheyAreCleared()
    {
        PhotonNetwork.PrefabPool = new AssetReferencePool();
        new GameObject("WaveManager").AddComponent<NetworkedWaveManager>();
        Canvas();
        GameObject camera = new GameObject("Camera", typeof(Camera));
        camera.tag = "MainCamera";
        SpawnPointComponent spawnPoint = new GameObject("SpawnPoint").AddComponent<SpawnPointComponent>();
        spawnPoint.transform.position = new Vector2(30f, 0f);

        GameObject spawner = new GameObject("Spawner");
        PlayMakerFSM fsm = spawner.AddComponent<PlayMakerFSM>();
        fsm.Fsm.Variables.ObjectVariables = new[] { new FsmObject { Name = "Wave" } };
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
        CoreEntity[] spawned = new List<CoreEntity>(CoreEntity.All[EntityTeam.ET_TEAM_2_Enemies]).ToArray();
        EncounterProgressBar bar = UnityEngine.Object.FindObjectOfType<EncounterProgressBar>();
        Assert.Equal(2, spawned.Length);
        Assert.Equal(new Vector3(30f, 0f, 0f), spawned[0].transform.position);
        Assert.Equal("Fight", fsm.ActiveStateName);

        spawned[0].NetworkedDestroy();
        EngineLoop.RunFrame();
        Assert.Equal(0.5f, bar.GetComponent<SlowFillingSlicedImage>().FillAmount);
        spawned[1].NetworkedDestroy();
        EngineLoop.RunFrames(2);

        Assert.Equal("End", fsm.ActiveStateName);
        Assert.Null(UnityEngine.Object.FindObjectOfType<EncounterProgressBar>());
    }
}
