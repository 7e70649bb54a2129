/*
 * Builds small scenes in code and advances the engine frame by frame to check how an enemy
 * behaves. Each scene can hold a floor block, a navigation grid of nodes joined by paired walk
 * edges, an enemy assembled component by component, and a PlayMaker FSM whose states hold at most
 * one action. The constructor loads the player assets, the level and an offline room before any
 * test body runs. Each test adds its FSM only after 30 frames have run. Firing tests enter and
 * leave the weapon layer's fire state by hand, and footstep tests read what the VFX pool holds.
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
/// Enemies moving through their AI actions on the level's floor and grid, an enemy firing its
/// weapon through its FSM, footsteps by surface and the projectile pool, each run from the component's own entry.
/// </summary>
public class EnemyMovementAndFireTests : GameTest
{
    public EnemyMovementAndFireTests(ITestOutputHelper output)
        : base(output)
    {
        // The game's references, as the start program registers them: the room needs the game manager prefab.
        LocalPlayerAssets(out _);
        PlayingLevelWithMusic();
        // The room is opened last, once the references and the level are both in place.
        OfflineRoom("enemies");
    }

    // The level's floor: a solid block on the impassable layer whose top is at y 0.
    private static GameObject Floor(float left = -20f, float right = 40f)
    {
        GameObject floor = new GameObject("Floor", typeof(BoxCollider2D));
        floor.layer = PhysicsDefines.ImpassableLayer;
        // The block is centred between its ends and half a unit below zero with a height of 1, so
        // its top sits at y 0. With the defaults -20 and 40, the centre is at x 10 and the width
        // is 60.
        floor.transform.position = new Vector2((left + right) / 2f, -0.5f);
        floor.GetComponent<BoxCollider2D>().size = new Vector2(right - left, 1f);
        return floor;
    }

    // The level's navigation grid over the floor: walk edges both ways between nodes at the grid offset above it.
    private static Node[] Grid(params float[] xs)
    {
        // With no edge type given, every edge is Walk_Medium.
        return Grid(EdgeType.Walk_Medium, xs);
    }

    private static Node[] Grid(EdgeType edgeType, params float[] xs)
    {
        // Every node's height comes from this settings' Offset, so all nodes lie at one height
        // above the floor top.
        GridSettings settings = new GridSettings(2f, 0.45f, 4.5f, 7f, 0.2f, new Vector2(0.7f, 0.5f), 5f);
        Node[] nodes = new Node[xs.Length];
        for (int i = 0; i < xs.Length; i++)
        {
            // Nodes are named N0, N1 and so on, in the order of the x values given.
            nodes[i] = ScriptableObject.CreateInstance<Node>().Init(NodeType.None, new Vector2(xs[i], settings.Offset), "N" + i);
            if (i > 0)
            {
                // Only neighbouring nodes are linked, each pair by two one-way edges. With xs 0,
                // 4, 8, 12, that gives three pairs and six edges, and any path runs through the
                // nodes in x order.
                ScriptableObject.CreateInstance<Edge>().Init(nodes[i - 1], nodes[i], edgeType);
                ScriptableObject.CreateInstance<Edge>().Init(nodes[i], nodes[i - 1], edgeType);
            }
        }
        GameObject go = new GameObject("Grid");
        // The object stays inactive while the grid is set up, so the component's Awake and
        // OnEnable run only on activation, after the settings field and the nodes are already in
        // place.
        go.SetActive(false);
        GridManager grid = go.AddComponent<GridManager>();
        SetField(grid, "_generationSettings", settings);
        grid.SetNodes(new List<Node>(nodes));
        go.SetActive(true);
        return nodes;
    }

    // A walking enemy as its prefab holds it: body, physics, movement, aiming, health without shield, weapons,
    // pathfinding and its Spine skeleton with the Animator on a child.
    private static CoreEntity Enemy(Vector2 position, Action<GameObject> prefab = null)
    {
        GameObject go = new GameObject("Enemy");
        // The enemy stays inactive until all components and the test's prefab callback are in
        // place. Changes the callback makes, such as weapons, CanCrouch, Size or an added
        // FootstepComponent, are therefore present before any Awake runs.
        go.SetActive(false);
        go.transform.position = position;
        go.AddComponent<PhotonView>();
        // The team also decides the layer its bullets are put on, which the salvo test checks.
        go.AddComponent<CoreEntity>().EntityTeam = EntityTeam.ET_TEAM_2_Enemies;
        go.AddComponent<Rigidbody2D>();
        CapsuleCollider2D body = go.AddComponent<CapsuleCollider2D>();
        body.size = new Vector2(1f, 2f);
        // The capsule is 2 tall and raised by 1, so its bottom is at the transform's position. An
        // enemy placed at y 0.5 therefore comes to rest with its transform at y 0, on the floor
        // top.
        body.offset = new Vector2(0f, 1f);
        GameObject skeleton = new GameObject("Skeleton", typeof(Animator), typeof(AnimationEventHandlerComponent));
        skeleton.GetComponent<Animator>().runtimeAnimatorController = AnimatorController();
        skeleton.AddComponent<Spine.Unity.SkeletonMecanim>().skeletonDataAsset = ScriptableObject.CreateInstance<Spine.Unity.SkeletonDataAsset>();
        skeleton.transform.SetParent(go.transform, false);
        Nozzle(skeleton.GetComponent<Spine.Unity.SkeletonMecanim>().skeleton, new Vector2(0.5f, 1f));
        go.AddComponent<PhysicsComponent>();
        go.AddComponent<MovementController>();
        go.AddComponent<AimingComponent>();
        go.AddComponent<HealthComponent>()._baseMaxShieldHealth = 0f;
        go.AddComponent<WeaponManagerComponent>();
        go.AddComponent<AnimationComponent>().Skins = new List<SkinSet> { new SkinSet() };
        go.AddComponent<PathfinderComponent>();
        prefab?.Invoke(go);
        go.SetActive(true);
        return go.GetComponent<CoreEntity>();
    }

    // The entity's FSM, starting in its first state.
    private static PlayMakerFSM Fsm(CoreEntity entity, params Func<Fsm, FsmState>[] states)
    {
        // Each state factory receives this new Fsm, so every state is built against it.
        PlayMakerFSM fsm = entity.gameObject.AddComponent<PlayMakerFSM>();
        fsm.Fsm.States = states.Select(state => state(fsm.Fsm)).ToArray();
        // The first state given becomes the start state, so at least one state is required.
        fsm.Fsm.StartState = fsm.Fsm.States[0].Name;
        return fsm;
    }

    /// <summary>
    /// eventsToStates is read in pairs of event name and target state. For example, "ARRIVED",
    /// "Arrived", "FAILED", "Failed" gives two transitions, so the count must be even.
    /// </summary>
    private static Func<Fsm, FsmState> State(string name, FsmStateAction action = null, params string[] eventsToStates)
    {
        return fsm =>
        {
            FsmState state = new FsmState(fsm);
            state.Name = name;
            // A state without an action gets an empty action array rather than null.
            state.Actions = action == null ? new FsmStateAction[0] : new[] { action };
            List<FsmTransition> transitions = new List<FsmTransition>();
            for (int i = 0; i < eventsToStates.Length; i += 2)
            {
                transitions.Add(new FsmTransition { FsmEvent = new FsmEvent(eventsToStates[i]), ToState = eventsToStates[i + 1] });
            }
            state.Transitions = transitions.ToArray();
            return state;
        };
    }

    // A move action as the saved FSM holds it: every field set, the player target empty.
    private static MoveToTarget Move(Vector2 target)
    {
        // The event names ARRIVED and FAILED are the ones the tests pair with their transitions.
        return new MoveToTarget
        {
            Target = new FsmVector2 { Value = target },
            PlayerTarget = new FsmGameObject(),
            StopWhenTargetReached = true,
            MoveAsCloseAsPossible = false,
            FinishOnPathingFound = false,
            OnFailClosestOffset = 0f,
            ReachedTargetEvent = new FsmEvent("ARRIVED"),
            FailedToFindPathEvent = new FsmEvent("FAILED"),
        };
    }

    [Fact]
    public void EnemyWalksAlongTheGridToItsMoveTargetOnTheFloor()
    {
        Floor();
        Grid(0f, 4f, 8f, 12f);
        CoreEntity enemy = Enemy(new Vector2(1f, 0.5f));
        // The enemy starts at y 0.5 and lands on the floor during these frames, before the move
        // begins.
        EngineLoop.RunFrames(30);
        PlayMakerFSM fsm = Fsm(enemy, State("Move", Move(new Vector2(10f, 3f)), "ARRIVED", "Arrived", "FAILED", "Failed"), State("Arrived"), State("Failed"));

        EngineLoop.RunFrames(120);

        Assert.Equal("Arrived", fsm.ActiveStateName);
        // It stops where its body touches the target, standing on the floor.
        Assert.InRange(enemy.transform.position.x, 9.4f, 9.7f);
        // y 0 is the floor top, because the capsule's bottom sits at the transform.
        Assert.Equal(0f, enemy.transform.position.y, 2);
        Assert.True(enemy.PhysicsComponent.Grounded);
    }

    [Fact]
    public void WanderingEnemyWalksToTheFarEndOfTheEdgeItStandsOnFacingTheWayItGoes()
    {
        Floor();
        // There is one edge, running from x 0 to x 6. The enemy starts at x 1, so its far end is
        // the node at x 6.
        Grid(0f, 6f);
        CoreEntity enemy = Enemy(new Vector2(1f, 0.5f));
        EngineLoop.RunFrames(30);
        Wander wander = new Wander { UseWanderZones = false, PauseTimeOnNodeReached = 0f, InputPower = 0.5f, OnNodeReachedEvent = new FsmEvent("REACHED") };
        PlayMakerFSM fsm = Fsm(enemy, State("Wander", wander, "REACHED", "Reached"), State("Reached"));

        EngineLoop.RunFrames(20);
        // An aim x above 0.9 means the enemy faces right, toward x 6.
        Assert.True(enemy.AimingComponent.CurrentAimDirection[0].x > 0.9f);
        // The wander's InputPower of 0.5 shows up as half of the directional input.
        Assert.Equal(0.5f, enemy.MovementController.DirectionalInput.x);
        EngineLoop.RunFrames(200);

        Assert.Equal("Reached", fsm.ActiveStateName);
        Assert.InRange(enemy.transform.position.x, 5.4f, 6f);
        // After the node is reached, the pathfinder's input power is expected to be back at 1.
        Assert.Equal(1f, enemy.PathfinderComponent.InputPower);
    }

    [Fact]
    public void EnemyMovesToTheFloorInFrontOfTheVentEntry()
    {
        Floor();
        Grid(0f, 4f, 8f, 12f);
        GameObject vent = new GameObject("Vent");
        vent.transform.position = new Vector2(12f, 1f);
        VentEntrance entrance = vent.AddComponent<VentEntrance>();
        // If the entry is offset from the vent at x 12, it lies at x 11. The point 3 units to the
        // left, away from the right facing, is x 8, the top of the range asserted below.
        entrance.Entry = new Vector2(-1f, 2f);
        entrance.Facing = StartingFacingDirection.Right;
        CoreEntity enemy = Enemy(new Vector2(1f, 0.5f));
        EngineLoop.RunFrames(30);
        MoveToVent move = new MoveToVent { VentObject = new FsmGameObject { Value = vent }, Target = new FsmVector2(), PlayerTarget = new FsmGameObject(), MoveAsCloseAsPossible = false, FinishOnPathingFound = false, OnFailClosestOffset = 0f, ReachedTargetEvent = new FsmEvent("ARRIVED") };
        PlayMakerFSM fsm = Fsm(enemy, State("Move", move, "ARRIVED", "AtVent"), State("AtVent"));

        EngineLoop.RunFrames(200);

        // In front of the entry, 3 units to the side away from the vent's facing.
        Assert.Equal("AtVent", fsm.ActiveStateName);
        Assert.InRange(enemy.transform.position.x, 7.4f, 8f);
        Assert.True(enemy.PhysicsComponent.Grounded);
    }

    [Fact]
    public void AnEnemyThatCannotPathToItsClaimedTurretGivesTheClaimBack()
    {
        Floor();
        Grid(0f, 4f, 8f, 12f);
        // The turret sits at x 100, past the floor's right end at 40. It falls within the
        // detection range of 200, yet no node leads there.
        CoreEntity enemy = Enemy(new Vector2(1f, 0.5f));
        // A turret off the floor's end, which no path reaches.
        TurretWeaponComponent turret = Entity("Turret", EntityTeam.ET_TEAM_2_Enemies, new Vector2(100f, 1f), null,
            typeof(PhotonView), typeof(AimingComponent), typeof(WeaponManagerComponent), typeof(TurretWeaponComponent)).TurretWeaponComponent;
        EngineLoop.RunFrames(30);
        MoveToAndControlTurretAction take = new MoveToAndControlTurretAction { CoreEntity = new FsmOwnerDefault(), TargetEntity = new FsmGameObject(), TurretDetectionRange = new FsmFloat { Value = 200f },
            Turret = new FsmGameObject(), TurretControlPosition = new FsmVector2(), AimToMovingDirection = new FsmBool(), FailedToFindTurret = new FsmEvent("FAILED") };
        PlayMakerFSM fsm = Fsm(enemy, State("Take", take, "FAILED", "Failed"), State("Failed"));

        // The loop stops on the Failed state or after 300 frames at most.
        RunUntil(() => fsm.ActiveStateName == "Failed", 300);

        Assert.Null(turret.CurrentClaim);
    }

    // A gun asset firing pooled bullets on a timer (no fire events in its clips).
    private static RangedWeapon Gun(float trailTime = 0f)
    {
        GameObject bullet = Prefab("Bullet");
        // A trail is added only for a positive trailTime. The pool test uses it to keep a returned
        // bullet held while the trail fades.
        if (trailTime > 0f)
        {
            GameObject trail = new GameObject("Trail", typeof(TrailRenderer));
            trail.GetComponent<TrailRenderer>().time = trailTime;
            trail.transform.SetParent(bullet.transform, false);
        }
        bullet.AddComponent<BoxCollider2D>();
        bullet.AddComponent<Rigidbody2D>();
        bullet.AddComponent<ProjectileComponent>();
        bullet.AddComponent<HitBoxComponent>().ImpactDamage = new DamageDescription { Damage = 5f };
        RangedWeapon gun = ScriptableObject.CreateInstance<RangedWeapon>();
        gun.name = "Gun";
        gun.Category = WeaponCategory.Shoota;
        gun.UniqueHash = 300;
        gun.ClipSize = 6;
        // With fire events off, shots follow FireEventInterval: one every 0.5 seconds from a clip
        // of 6.
        gun.UseAnimationFireEvents = false;
        gun.FireEventInterval = 0.5f;
        gun.Projectile = bullet;
        gun.PregenerationPoolSize = 2;
        return gun;
    }

    // The weapon layer's fire state of the enemy's animator controller (layer 2 holds weapon slot 0).
    private static AnimationStateEvent FireState()
    {
        // Only the weapon animation state is set. Tests call OnStateEnter and OnStateExit on layer
        // 2 themselves.
        AnimationStateEvent state = ScriptableObject.CreateInstance<AnimationStateEvent>();
        state.weaponAnimationState = AnimationStateType.Firing;
        return state;
    }

    [Fact]
    public void EnemyFsmFiresAShotCountSalvoOfPooledBulletsAtThePlayer()
    {
        Floor();
        CoreEntity player = Player(new Vector2(-8f, 0f));
        CoreEntity enemy = Enemy(new Vector2(0f, 0.5f), go => go.GetComponent<WeaponManagerComponent>().DefaultWeapons[0] = Gun());
        EngineLoop.RunFrames(30);
        DoAttack attack = new DoAttack
        {
            UseWeaponDefaultsForSalvo = false,
            SalvoType = SalvoTypeEnum.Shotcount,
            SalvoShotCount = 3,
            TargetObject = new FsmGameObject { Value = player.gameObject },
            TargetPosition = new FsmVector2(),
            UseSensePositionOnTargetObject = true,
            SalvoCompleteEvent = new FsmEvent("DONE"),
        };
        PlayMakerFSM fsm = Fsm(enemy, State("Attack", attack, "DONE", "Done"), State("Done"));
        Animator animator = enemy.GetComponentInChildren<Animator>();
        AnimationStateEvent fireState = FireState();

        // One frame lets the attack action ask to fire before the fire state is entered.
        EngineLoop.RunFrame();
        Assert.True(enemy.WeaponManagerComponent.WantsToFire(0));
        fireState.OnStateEnter(animator, new AnimatorStateInfo(), 2);
        // A shot on entering the state, then one each half second.
        EngineLoop.RunFrames(70);
        // After three shots the weapon stops wanting to fire, but the FSM stays in Attack until
        // the fire state is left.
        Assert.False(enemy.WeaponManagerComponent.WantsToFire(0));
        Assert.Equal("Attack", fsm.ActiveStateName);
        fireState.OnStateExit(animator, new AnimatorStateInfo(), 2);
        EngineLoop.RunFrame();

        Assert.Equal("Done", fsm.ActiveStateName);
        // The clip started with 6 rounds, and 3 shots leave 3.
        Assert.Equal(3, enemy.WeaponManagerComponent.DefaultActiveWeapon.AmmoInClip);
        // Without the includeInactive argument, only active bullets are found, so pregenerated
        // pool instances that are still inactive are not counted.
        ProjectileComponent[] bullets = UnityEngine.Object.FindObjectsOfType<ProjectileComponent>();
        Assert.Equal(3, bullets.Length);
        Assert.All(bullets, bullet => Assert.Same(enemy, bullet.Owner));
        Assert.All(bullets, bullet => Assert.Equal(PhysicsDefines.GetTeamProjectileLayer(EntityTeam.ET_TEAM_2_Enemies), bullet.gameObject.layer));
        // An aim x below -0.9 faces left, toward the player at x -8.
        Assert.True(enemy.AimingComponent.CurrentAimDirection[0].x < -0.9f);
    }

    // The player character standing in the level, as the enemies see it.
    private static CoreEntity Player(Vector2 position)
    {
        GameObject go = new GameObject("Player");
        go.SetActive(false);
        // y 0 places the player level with the floor top. No Rigidbody or collider is added.
        go.transform.position = position;
        go.AddComponent<CoreEntity>().EntityTeam = EntityTeam.ET_TEAM_1_Players;
        go.AddComponent<AimingComponent>();
        go.SetActive(true);
        return go.GetComponent<CoreEntity>();
    }

    [Theory]
    [InlineData(0f, 1)]
    [InlineData(0.5f, 6)]
    public void ProjectilePoolReusesAReturnedBulletOnceItsTrailHasFaded(float trailTime, int pooledAfterSecondShot)
    {
        RangedWeapon gun = Gun(trailTime);
        ProjectilePool.Pregenerate(gun, 1);
        GameObject first = ProjectilePool.InstantiateProjectile(gun, new Vector2(1f, 0f), Quaternion.identity, 0);
        first.GetComponent<ProjectileComponent>().DestroyProjectile();

        GameObject second = ProjectilePool.InstantiateProjectile(gun, new Vector2(2f, 0f), Quaternion.identity, 0);
        // Passing true counts inactive pooled objects as well. Without a trail, the returned
        // bullet is reused and only one object exists. With a 0.5 second trail, the returned
        // bullet is still held, so a further instance is used.
        Assert.Equal(pooledAfterSecondShot, UnityEngine.Object.FindObjectsOfType<ProjectileComponent>(true).Length);
        // The second shot is the first object only when no trail has to fade.
        Assert.Equal(trailTime == 0f, second == first);
        second.GetComponent<ProjectileComponent>().DestroyProjectile();
        // These frames let a 0.5 second trail fade before the next request.
        EngineLoop.RunFrames(40);

        GameObject third = ProjectilePool.InstantiateProjectile(gun, new Vector2(3f, 0f), Quaternion.identity, 0);
        // In both rows the first object comes back. Without a trail, first and second are the same
        // object, and it was returned again.
        Assert.Same(first, third);
        Assert.True(third.activeSelf);
        // The reused instance is moved to the new spawn point and reactivated.
        Assert.Equal(new Vector3(3f, 0f, 0f), third.transform.position);
    }

    // The surface library the game loads through ManagerReferences, with footsteps for tiny to medium entities.
    private static void SurfaceLibrary(params FXSurfaceType[] types)
    {
        FXSurfaceLibrary library = ScriptableObject.CreateInstance<FXSurfaceLibrary>();
        foreach (FXSurfaceType type in types)
        {
            FXSurface_SO surface = ScriptableObject.CreateInstance<FXSurface_SO>();
            // Only Tiny, Small and Medium get footsteps, so a Big entity finds no effect, as one
            // theory row expects.
            foreach (EntitySizeType size in new[] { EntitySizeType.Tiny, EntitySizeType.Small, EntitySizeType.Medium })
            {
                // Effect names join surface, "Step" and size. For example, Metal with Medium gives
                // "MetalStepMedium".
                surface.FootstepFX.Add(Effect(type + "Step" + size));
            }
            library.Surfaces[type] = surface;
        }
        // The library is registered under the key FXSurfaceLibrary, the name the game loads it by.
        UnityEngine.AddressableAssets.AddressablesStandIn.Register("FXSurfaceLibrary", library);
    }

    // The effect instances the VFX pool holds for a prefab of that name.
    private static List<GameObject> Pooled(string prefabName)
    {
        // Pools are matched by prefab name, and their instances are flattened into one list. The
        // list is empty when no pool has that name.
        return VFXPool.Instance.VFXPools.Where(pool => pool.Key.name == prefabName).SelectMany(pool => pool.Value).ToList();
    }

    [Fact]
    public void WalkingEnemysFootstepPlaysTheFootstepEffectOfTheFloorItWalksOn()
    {
        SurfaceLibrary(FXSurfaceType.Default, FXSurfaceType.Metal);
        Floor().AddComponent<FXSurface>().SurfaceType = FXSurfaceType.Metal;
        Grid(0f, 4f, 8f, 12f);
        CoreEntity enemy = Enemy(new Vector2(1f, 0.5f), go => go.AddComponent<FootstepComponent>());
        EngineLoop.RunFrames(30);
        Fsm(enemy, State("Move", Move(new Vector2(10f, 3f))));
        // After 20 frames the enemy is walking when the footstep event fires.
        EngineLoop.RunFrames(20);

        // The walk animation's footstep event.
        enemy.GetComponentInChildren<AnimationEventHandlerComponent>().FootstepLeft(new AnimationEvent());

        // The enemy's Size is left as the prefab sets it, so the Medium effect is expected, placed
        // at the enemy's position.
        Assert.Contains(Pooled("MetalStepMedium"), step => step.transform.position == enemy.transform.position);
        Assert.Empty(Pooled("DefaultStepMedium"));
    }

    [Theory]
    [InlineData(false, true, EntitySizeType.Medium, "DefaultStepMedium")]
    [InlineData(true, true, EntitySizeType.Small, "MetalStepSmall")]
    [InlineData(true, true, EntitySizeType.Big, null)]
    [InlineData(true, false, EntitySizeType.Medium, null)]
    public void FootstepEffectFollowsFloorSurfaceAndEnemySizeAndNeedsWalking(bool metalFloor, bool walking, EntitySizeType size, string effect)
    {
        SurfaceLibrary(FXSurfaceType.Default, FXSurfaceType.Metal);
        GameObject floor = Floor();
        if (metalFloor)
        {
            // Without an FXSurface, the floor is expected to count as Default, as the first row
            // shows.
            floor.AddComponent<FXSurface>().SurfaceType = FXSurfaceType.Metal;
        }
        Grid(0f, 4f, 8f, 12f);
        CoreEntity enemy = Enemy(new Vector2(1f, 0.5f), go =>
        {
            go.AddComponent<FootstepComponent>();
            go.GetComponent<PathfinderComponent>().Size = size;
        });
        EngineLoop.RunFrames(30);
        if (walking)
        {
            Fsm(enemy, State("Move", Move(new Vector2(10f, 3f))));
        }
        EngineLoop.RunFrames(20);

        enemy.GetComponentInChildren<AnimationEventHandlerComponent>().FootstepRight(new AnimationEvent());

        if (effect == null)
        {
            // An empty pool map means no effect of any kind was spawned.
            Assert.Empty(VFXPool.Instance.VFXPools);
        }
        else
        {
            // Only the one expected effect's pool exists.
            Assert.Single(VFXPool.Instance.VFXPools);
            Assert.Contains(Pooled(effect), step => step.transform.position == enemy.transform.position);
        }
    }

    [Fact]
    public void MoveToTargetFailsAtOnceWhenNoFloorLiesUnderTheTarget()
    {
        Floor();
        Grid(0f, 4f, 8f, 12f);
        CoreEntity enemy = Enemy(new Vector2(1f, 0.5f));
        EngineLoop.RunFrames(30);
        // Target x 100 lies past the floor's right end at 40.
        PlayMakerFSM fsm = Fsm(enemy, State("Move", Move(new Vector2(100f, 3f)), "ARRIVED", "Arrived", "FAILED", "Failed"), State("Arrived"), State("Failed"));

        EngineLoop.RunFrames(30);

        Assert.Equal("Failed", fsm.ActiveStateName);
        // The move fails before the enemy leaves its start at x 1.
        Assert.Equal(1f, enemy.transform.position.x, 2);
        Assert.False(enemy.PathfinderComponent.MovingToTarget);
    }

    [Theory]
    [InlineData(true, "Arrived")]
    [InlineData(false, "Failed")]
    public void MediumEnemyTakesALowPassageOnlyIfItCanCrouch(bool canCrouch, string state)
    {
        Floor();
        // Every edge is Walk_Small, a passage too low for a medium enemy to walk upright.
        Grid(EdgeType.Walk_Small, 0f, 4f, 8f, 12f);
        CoreEntity enemy = Enemy(new Vector2(1f, 0.5f), go => go.GetComponent<MovementController>().CanCrouch = canCrouch);
        EngineLoop.RunFrames(30);
        PlayMakerFSM fsm = Fsm(enemy, State("Move", Move(new Vector2(10f, 3f)), "ARRIVED", "Arrived", "FAILED", "Failed"), State("Arrived"), State("Failed"));

        EngineLoop.RunFrames(40);
        // After 40 frames, the enemy is crouching exactly when it is allowed to.
        Assert.Equal(canCrouch, enemy.MovementController.IsCrouching);
        EngineLoop.RunFrames(300);

        Assert.Equal(state, fsm.ActiveStateName);
    }

    [Theory]
    [InlineData(1.2f, 3)]
    [InlineData(0.7f, 2)]
    public void DurationSalvoFiresUntilItsTimeIsUp(float duration, int shots)
    {
        // No floor or grid is needed, since only firing is checked.
        CoreEntity enemy = Enemy(new Vector2(0f, 0.5f), go => go.GetComponent<WeaponManagerComponent>().DefaultWeapons[0] = Gun());
        EngineLoop.RunFrames(30);
        // Shots come at 0, 0.5 and 1.0 seconds. A 1.2 second salvo fits three shots and a 0.7
        // second salvo fits two, matching the theory rows.
        FireWeaponAction fire = new FireWeaponAction { UseWeaponDefaultsForSalvo = false, SalvoType = SalvoTypeEnum.Duration, SalvoDuration = duration, SalvoCompleteEvent = new FsmEvent("DONE") };
        PlayMakerFSM fsm = Fsm(enemy, State("Fire", fire, "DONE", "Done"), State("Done"));
        Animator animator = enemy.GetComponentInChildren<Animator>();
        AnimationStateEvent fireState = FireState();
        EngineLoop.RunFrame();
        fireState.OnStateEnter(animator, new AnimatorStateInfo(), 2);

        // The Animator leaves the fire state once the weapon no longer wants to fire.
        while (enemy.WeaponManagerComponent.WantsToFire(0) && Time.time < 10f)
        {
            EngineLoop.RunFrame();
        }
        fireState.OnStateExit(animator, new AnimatorStateInfo(), 2);
        EngineLoop.RunFrame();

        Assert.Equal("Done", fsm.ActiveStateName);
        // Each shot takes one round from the clip of 6.
        Assert.Equal(6 - shots, enemy.WeaponManagerComponent.DefaultActiveWeapon.AmmoInClip);
    }

    [Theory]
    [InlineData(false, false)]
    [InlineData(true, true)]
    public void HitStallsAWalkingEnemyBrieflyUnlessTheDamageDoesNotInterrupt(bool doesntInterrupt, bool movingAfterHit)
    {
        Floor();
        Grid(0f, 4f, 8f, 12f);
        CoreEntity enemy = Enemy(new Vector2(1f, 0.5f));
        EngineLoop.RunFrames(30);
        Fsm(enemy, State("Move", Move(new Vector2(10f, 3f))));
        EngineLoop.RunFrames(10);

        // The damage comes with no source objects and a zero direction. Only the interrupt flag
        // differs between rows.
        enemy.HealthComponent.TakeDamage(new DamageDescription { Damage = 1f, DamageDoesntInterupt = doesntInterrupt }, null, null, Vector2.zero);
        EngineLoop.RunFrames(2);
        // Two frames after the hit, an interrupting hit has stopped the move, while a
        // non-interrupting one has not.
        Assert.Equal(movingAfterHit, enemy.PathfinderComponent.MovingToTarget);
        EngineLoop.RunFrames(12);

        // Twelve frames later, the enemy is expected to be moving toward its target again in both
        // cases.
        Assert.True(enemy.PathfinderComponent.MovingToTarget);
    }
}
