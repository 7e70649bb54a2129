using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

/// <summary>
/// Jumping, crouching and the shoulder bash on a floor, the melee swing and
/// explosions reaching HealthComponent, each from the entry the engine or the player's input would use.
/// </summary>
public class MovementMeleeExplosionTests : GameTest
{
    private readonly Application.LogCallback _log;

    public MovementMeleeExplosionTests(ITestOutputHelper output)
    {
        _log = LogTo(output);
        // The game's references, as the start program registers them, with the room's game manager and local player.
        Program.RegisterAssets();
        GlobalReferences globals = ScriptableObject.CreateInstance<GlobalReferences>();
        UnityEngine.AddressableAssets.AddressablesStandIn.Register("GlobalReferences", globals);
        RoomAssets(globals, "Player").AddComponent<PlayerLoadoutManager>();
        UnityEngine.AddressableAssets.AddressablesStandIn.Register("ZENMERENGlobalSettings", ScriptableObject.CreateInstance<ZENMERENGlobalSettings>());
        // Every team hurts every team fully, no difficulty scaling.
        int teams = Enum.GetValues(typeof(EntityTeam)).Length;
        // One multiplier for each attacker and victim team pair, so the list is square. With three
        // teams that is nine entries, all 1.
        ZENMERENGlobalSettings.TeamDamageMultiplier = Enumerable.Repeat(1f, teams * teams).ToList();
        DifficultyMultiplierDictionary multipliers = new DifficultyMultiplierDictionary();
        foreach (Difficulty_Internal level in Enum.GetValues(typeof(Difficulty_Internal)))
            multipliers[level] = 1f;
        ZENMERENGlobalSettings.DifficultyMultiplier_Outgoing = multipliers;
        ZENMERENGlobalSettings.DifficultyMultiplier_Incoming = multipliers;
        GameSettings.SelectedDifficulty = Difficulty.Normal;
        new GameObject("Rewired").AddComponent<Rewired.InputManager>();
        // Runs the room manager's static constructor here, so it has run before the offline room
        // below is created rather than at the manager's first use.
        System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(GGWPUNRoomManager).TypeHandle);
        // Offline mode is set first so PUN creates and joins the room locally, with no server. The
        // frame after it lets the join settle.
        PhotonNetwork.OfflineMode = true;
        PhotonNetwork.CreateRoom("movement");
        EngineLoop.RunFrame();
    }

    public override void Dispose()
    {
        // The log hook sits on a static event. Left attached, it would write later tests' logs to
        // this test's output.
        Application.logMessageReceived -= _log;
        // Later tests start from the normal online mode.
        PhotonNetwork.OfflineMode = false;
        base.Dispose();
    }

    // The level's floor: a solid block on the impassable layer whose top is at y 0.
    private static GameObject Floor()
    {
        GameObject floor = new GameObject("Floor", typeof(BoxCollider2D));
        floor.layer = PhysicsDefines.ImpassableLayer;
        // The centre is at -0.5 and the height is 1, so the top face is at y 0, where players
        // stand.
        floor.transform.position = new Vector2(0f, -0.5f);
        floor.GetComponent<BoxCollider2D>().size = new Vector2(100f, 1f);
        return floor;
    }

    // The player character as its prefab holds it, spawned by the level for the local player on the floor at x.
    private static CoreEntity SpawnPlayer(float x, Action<GameObject> prefab = null, params Weapon[] loadout)
    {
        GameObject go = Prefab("PlayerCharacter");
        go.layer = PhysicsDefines.GetTeamLayer(EntityTeam.ET_TEAM_1_Players);
        // The view's asset GUID matches the key the prefab is registered under below. The level
        // finds the prefab by it.
        go.AddComponent<PhotonView>().AssetReferenceGuid = "PlayerCharacter";
        go.AddComponent<CoreEntity>().EntityTeam = EntityTeam.ET_TEAM_1_Players;
        go.AddComponent<Rigidbody2D>();
        CapsuleCollider2D capsule = go.AddComponent<CapsuleCollider2D>();
        // Size 1 by 2, raised by 1: the capsule runs from the feet at y 0 to y 2, so a player
        // spawned at y 0 stands on the floor's top.
        capsule.size = new Vector2(1f, 2f);
        capsule.offset = new Vector2(0f, 1f);
        GameObject skeleton = Child(go, "Skeleton");
        skeleton.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
        skeleton.AddComponent<AnimationEventHandlerComponent>();
        skeleton.AddComponent<Spine.Unity.SkeletonMecanim>().skeletonDataAsset = ScriptableObject.CreateInstance<Spine.Unity.SkeletonDataAsset>();
        go.AddComponent<PhysicsComponent>();
        go.AddComponent<PlayerWeaponManagerComponent>();
        go.AddComponent<HealthComponent>()._baseMaxShieldHealth = 0f;
        go.AddComponent<MovementController>();
        go.AddComponent<AnimationComponent>().Skins = new List<SkinSet> { new SkinSet() };
        go.AddComponent<PlayerAimingComponent>();
        go.AddComponent<WAAAGHComponent>();
        go.AddComponent<PathfinderComponent>();
        HitZone(go);
        // The test's changes go in before registration, so the spawned copy carries them.
        prefab?.Invoke(go);
        UnityEngine.AddressableAssets.AddressablesStandIn.Register("PlayerCharacter", go);
        return SpawnPlayer(go, new Vector2(x, 0f), loadout);
    }

    // An enemy standing at x: body, health without shield and a hit zone.
    private static CoreEntity Enemy(float x, float health)
    {
        // Built inactive and switched on only once health and hit zone are set, so its components
        // wake with the final values.
        GameObject go = Inactive("Enemy");
        go.transform.position = new Vector2(x, 0f);
        go.AddComponent<PhotonView>();
        go.AddComponent<CoreEntity>().EntityTeam = EntityTeam.ET_TEAM_2_Enemies;
        // Kinematic because the explosion tests have no floor, and the enemy must stay where it is
        // placed.
        go.AddComponent<Rigidbody2D>().isKinematic = true;
        HealthComponent component = go.AddComponent<HealthComponent>();
        component._baseMaxHealth = health;
        // Without shield, damage shows in CurrentHealth alone, which is what the tests read.
        component._baseMaxShieldHealth = 0f;
        // The hit zone sits at y 1, the height of the explosion centre and of the blade.
        HitZone(go).transform.localPosition = new Vector3(0f, 1f, 0f);
        go.SetActive(true);
        EngineLoop.RunFrame();
        return go.GetComponent<CoreEntity>();
    }

    // A state of the character's FSM that makes it jump, entered on the next frame.
    private static void JumpAction(CoreEntity character, float height)
    {
        // Each call adds another FSM component; earlier ones stay on the character.
        PlayMakerFSM fsm = character.gameObject.AddComponent<PlayMakerFSM>();
        HutongGames.PlayMaker.FsmState jump = new HutongGames.PlayMaker.FsmState(fsm.Fsm) { Name = "Jump" };
        jump.Actions = new HutongGames.PlayMaker.FsmStateAction[]
        {
            new HutongGames.PlayMaker.Actions.JumpInputAction { TargetCoreEntity = new HutongGames.PlayMaker.FsmOwnerDefault(), Height = height },
        };
        fsm.Fsm.States = new[] { jump };
        fsm.Fsm.StartState = "Jump";
    }

    [Fact]
    public void JumpActionOfTheCharactersFsmLiftsItOffTheFloorToTheJumpHeightAndItLandsAgain()
    {
        Floor();
        CoreEntity player = SpawnPlayer(0f);
        RunUntil(() => player.PhysicsComponent.Grounded, 50);
        int jumps = 0;
        player.MovementController.OnJump += () => jumps++;

        JumpAction(player, 2f);
        float top = 0f;
        for (int i = 0; i < 100; i++)
        {
            EngineLoop.RunFrame();
            top = Mathf.Max(top, player.transform.position.y);
        }

        // The Jump state stays active for all 100 frames yet counts one jump. Its action jumps on
        // entering the state, not every frame.
        Assert.Equal(1, jumps);
        Assert.InRange(top, 1.8f, 2.1f);
        Assert.True(player.PhysicsComponent.Grounded);
        // Back on the floor's top, compared to one decimal place.
        Assert.Equal(0f, player.transform.position.y, 1);
    }

    [Fact]
    public void JumpButtonLiftsTheStandingPlayerOffTheFloor()
    {
        Floor();
        CoreEntity player = SpawnPlayer(0f);
        RunUntil(() => player.PhysicsComponent.Grounded, 50);

        Input(player).SetButton((int)RewiredConsts.Action.Jump, true);
        EngineLoop.RunFrames(10);

        Assert.False(player.PhysicsComponent.Grounded);
        Assert.True(player.transform.position.y > 0.5f, player.transform.position.ToString());
    }

    [Fact]
    public void ReleasedCrouchWaitsUnderALowCeilingAndStandsUpOnceThereIsRoom()
    {
        Floor();
        CoreEntity player = SpawnPlayer(0f, go => go.GetComponent<MovementController>().CanCrouch = true);
        RunUntil(() => player.PhysicsComponent.Grounded, 50);
        Vector2 standing = player.GetComponent<CapsuleCollider2D>().size;
        Input(player).SetButton((int)RewiredConsts.Action.Crouch, true);
        EngineLoop.RunFrames(5);
        // A ceiling over the crouched circle, in the way of the standing capsule.
        GameObject ceiling = new GameObject("Ceiling", typeof(BoxCollider2D));
        ceiling.layer = PhysicsDefines.ImpassableLayer;
        // The ceiling spans y 1.5 to 2.5. Its underside is below the standing capsule's top at 2.
        ceiling.transform.position = new Vector2(0f, 2f);
        ceiling.GetComponent<BoxCollider2D>().size = new Vector2(4f, 1f);

        Input(player).SetButton((int)RewiredConsts.Action.Crouch, false);
        EngineLoop.RunFrames(5);
        // Crouch is released, but the ceiling keeps the character crouched.
        Assert.True(player.MovementController.IsCrouching);

        UnityEngine.Object.Destroy(ceiling);
        EngineLoop.RunFrames(5);
        Assert.False(player.MovementController.IsCrouching);
        Assert.Equal(standing, player.GetComponent<CapsuleCollider2D>().size);
    }

    [Theory]
    [InlineData(true, 0f)]
    [InlineData(false, 2f)]
    public void JumpWithCrouchHeldDropsThroughATwoWayFloorOnly(bool twoWay, float landedHeight)
    {
        Floor();
        GameObject platform = new GameObject("Platform", typeof(BoxCollider2D));
        platform.layer = twoWay ? PhysicsDefines.TwoWayPassableLayer : PhysicsDefines.ImpassableLayer;
        // The platform's top is at y 2, where the player is placed. A landed height of 2 means it
        // stayed on; 0 means it dropped to the floor.
        platform.transform.position = new Vector2(0f, 1.5f);
        platform.GetComponent<BoxCollider2D>().size = new Vector2(4f, 1f);
        CoreEntity player = SpawnPlayer(0f);
        player.transform.position = new Vector2(0f, 2f);
        RunUntil(() => player.PhysicsComponent.Grounded, 50);

        Input(player).SetButton((int)RewiredConsts.Action.Crouch, true);
        EngineLoop.RunFrame();
        Input(player).SetButton((int)RewiredConsts.Action.Jump, true);
        EngineLoop.RunFrames(100);

        Assert.True(player.PhysicsComponent.Grounded);
        Assert.Equal(landedHeight, player.transform.position.y, 1);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void SidewaysKnockbackIsBentUpOffTheFloorOnlyWhenGrounded(bool grounded)
    {
        Floor();
        // The floor spans x -50 to 50, so at x 200 nothing is beneath and the character is
        // falling.
        CoreEntity player = SpawnPlayer(grounded ? 0f : 200f);
        EngineLoop.RunFrames(10);
        Assert.Equal(grounded, player.PhysicsComponent.Grounded);
        float y = player.transform.position.y;

        player.MovementController.Knockback(new Vector2(20f, 0f));
        EngineLoop.RunFrames(5);

        Assert.True(player.transform.position.x > 0.5f + (grounded ? 0f : 200f), player.transform.position.ToString());
        // Only on the ground does a purely sideways knockback also raise the character.
        Assert.Equal(grounded, player.transform.position.y > y);
    }

    [Fact]
    public void AKnockbackReachesOnlyTheKnockbackEventOfTheFsmsCurrentState()
    {
        CoreEntity player = SpawnPlayer(200f);
        PlayMakerFSM fsm = player.gameObject.AddComponent<PlayMakerFSM>();
        fsm.Fsm.States = new[]
        {
            State(fsm.Fsm, "Idle", "KNOCKED", "Staggered", new HutongGames.PlayMaker.Actions.OnKnockbackEvent { KnockbackEvent = new HutongGames.PlayMaker.FsmEvent("KNOCKED") }),
            State(fsm.Fsm, "Staggered", "KNOCKED", "Down", new HutongGames.PlayMaker.Actions.OnKnockbackEvent { KnockbackEvent = new HutongGames.PlayMaker.FsmEvent("KNOCKED"), MinKnockbackPower = 50f }),
            State(fsm.Fsm, "Down", null, null),
        };
        EngineLoop.RunFrame();

        player.MovementController.Knockback(new Vector2(60f, 0f));
        EngineLoop.RunFrame();
        // 60 also passes the staggered state's threshold of 50, yet the state is still Staggered:
        // one knockback moves the machine one state.
        Assert.Equal("Staggered", fsm.ActiveStateName);
        // Below the staggered state's own threshold: the idle state's listener, left behind, must not answer.
        player.MovementController.Knockback(new Vector2(20f, 0f));
        EngineLoop.RunFrame();
        Assert.Equal("Staggered", fsm.ActiveStateName);
    }

    [Fact]
    public void MidAirJumpsStopAtTheMaximumUntilTheCharacterLandsAgain()
    {
        Floor();
        CoreEntity player = SpawnPlayer(0f, go => go.GetComponent<MovementController>().MaxMidAirJumps = 1);
        RunUntil(() => player.PhysicsComponent.Grounded, 50);
        int jumps = 0;
        player.MovementController.OnJump += () => jumps++;

        for (int i = 0; i < 3; i++)
        {
            JumpAction(player, 2f);
            EngineLoop.RunFrames(10);
        }
        // One mid-air jump is allowed, so of the three tries the ground jump and one mid-air jump
        // count and the third is refused.
        Assert.Equal(2, jumps);
        RunUntil(() => player.PhysicsComponent.Grounded, 300);
        EngineLoop.RunFrame();
        JumpAction(player, 2f);
        EngineLoop.RunFrames(10);
        JumpAction(player, 2f);
        EngineLoop.RunFrames(2);

        // Landing restores the mid-air jump, so a ground jump and a mid-air jump more make 4.
        Assert.Equal(4, jumps);
    }

    [Fact]
    public void CrouchInputShrinksTheGroundedPlayersCapsuleToACircleAndWalksAtTheCrouchSpeed()
    {
        Floor();
        CoreEntity player = SpawnPlayer(0f, go => go.GetComponent<MovementController>().CanCrouch = true);
        RunUntil(() => player.PhysicsComponent.Grounded, 50);
        CapsuleCollider2D capsule = player.GetComponent<CapsuleCollider2D>();
        Vector2 standing = capsule.size;

        Input(player).SetButton((int)RewiredConsts.Action.Crouch, true);
        Input(player).SetAxis((int)RewiredConsts.Action.HorizontalMovement, 1f);
        // Half a second to settle into the crouch and its speed before measuring.
        EngineLoop.RunFrames((int)(0.5f / Time.fixedDeltaTime));
        float x = player.transform.position.x;
        // One second of fixed steps. At 0.02 s a step that is 50 frames, so the distance expected
        // is CrouchMoveSpeed × 50 × 0.02, the crouch speed for one second.
        int frames = (int)(1f / Time.fixedDeltaTime);
        EngineLoop.RunFrames(frames);

        Assert.True(player.MovementController.IsCrouching);
        // Half the height would leave it shorter than wide: the crouched capsule is a circle of its smaller side.
        Assert.Equal(new Vector2(standing.x, standing.x), capsule.size);
        Assert.Equal(player.MovementController.CrouchMoveSpeed * frames * Time.fixedDeltaTime, player.transform.position.x - x, 2);
    }

    [Theory]
    [InlineData(false, 100f)]
    [InlineData(true, 90f)]
    public void DashInputBashesTheGroundedPlayerForTheBashTimeGrazingAnEnemyInItsPathOnce(bool collidesWithEntities, float enemyHealth)
    {
        Floor();
        CoreEntity player = SpawnPlayer(0f, go =>
        {
            MovementController movement = go.GetComponent<MovementController>();
            movement.CanShoulderBash = true;
            movement.ShoulderBashSpeed = 20f;
            movement.ShoulderBashTime = 0.5f;
            movement.ShoulderBashCollidesWithEntities = collidesWithEntities;
            movement.ShoulderBashGrazeDamage = new DamageDescription { Damage = 10f };
            movement.ShoulderBashFinalDamage = new DamageDescription { Damage = 25f };
            GameObject shoulder = Child(go, "Shoulder");
            shoulder.transform.localPosition = new Vector3(0f, 1f, 0f);
            movement.ShoulderBashCollider = shoulder.AddComponent<BoxCollider2D>();
            movement.ShoulderBashCollider.isTrigger = true;
        });
        // The enemy's hit zone is a trigger: bodies pass through it.
        CoreEntity enemy = Enemy(-4f, 100f);
        enemy.GetComponentInChildren<HealthComponentProxy>().GetComponent<Collider2D>().isTrigger = true;
        RunUntil(() => player.PhysicsComponent.Grounded, 50);
        // The gap between bashes counts from time 0 as from a bash's end.
        EngineLoop.RunFrames((int)(0.5f / Time.fixedDeltaTime));
        Input(player).SetAxis((int)RewiredConsts.Action.HorizontalMovement, -1f);
        EngineLoop.RunFrame();

        Input(player).SetButton((int)RewiredConsts.Action.Dash, true);
        EngineLoop.RunFrames(2);
        Assert.True(player.MovementController.IsShoulderBashing);
        Assert.Equal(1, player.MovementController.CurrentNumberOfShoulderBashCharges);
        EngineLoop.RunFrames((int)(0.6f / Time.fixedDeltaTime));

        Assert.False(player.MovementController.IsShoulderBashing);
        // Speed 20 for 0.5 s carries the bash 10 units left from near x 0. That is well past -6
        // and through the enemy at -4.
        Assert.True(player.transform.position.x < -6f, player.transform.position.ToString());
        // Not colliding with entities leaves the enemy at 100. Colliding grazes it once for 10,
        // leaving 90; the final 25 is not dealt.
        Assert.Equal(enemyHealth, enemy.HealthComponent.CurrentHealth);
    }

    [Fact]
    public void MeleeInputSwingsTheBladeWhoseContactHitsTheEnemyOncePerSwing()
    {
        MeleeWeapon choppa = ScriptableObject.CreateInstance<MeleeWeapon>();
        choppa.Category = WeaponCategory.Melee;
        choppa.UniqueHash = 300;
        choppa.InfiniteClipSize = true;
        choppa.Damage = new DamageDescription { Damage = 30f };
        choppa.DamageColliderSlots.Add(new MeleeWeapon.ColliderSlot { SlotName = "blade", BoneName = "blade" });
        CoreEntity player = SpawnPlayer(0f, go =>
        {
            GameObject skeleton = go.transform.Find("Skeleton").gameObject;
            // The controller's base, upper body and first weapon layers.
            SetField(skeleton.GetComponent<Animator>().runtimeAnimatorController, "layers", 3);
            Child(skeleton, "Melee").AddComponent<MeleeCollisionHandler>();
        }, choppa);
        // There is no floor in this test; frozen, the player stays at x 0 for the swing.
        player.PhysicsComponent.SetFreeze(true);
        CoreEntity enemy = Enemy(1.5f, 100f);

        Input(player).SetButton((int)RewiredConsts.Action.UseMeleeWeapon, true);
        EngineLoop.RunFrames(2);
        // The loadout's melee weapon, hash 300, is the default active one.
        Assert.Equal(300, player.WeaponManagerComponent.DefaultActiveWeapon.UniqueHash);
        // The Animator enters the swing on the first weapon layer, whose clip raises the swing's start event.
        player.AnimationComponent.AnimationEventHandler.FireAnimationStarted(0);
        Animator animator = player.GetComponentInChildren<Animator>();
        animator.Play("Melee", 2, 0f);
        AnimationEvent swing = new AnimationEvent();
        // Layer 2 is the first weapon layer, after base 0 and upper body 1, and the one the swing
        // plays on.
        SetField(swing, "m_StateInfo", animator.GetCurrentAnimatorStateInfo(2));
        player.GetComponentInChildren<AnimationEventHandlerComponent>().MeleeStart(swing);
        // The blade's bounding box collider over the enemy (the Spine stand-in reads no bounding boxes).
        GameObject blade = player.GetComponentInChildren<MeleeCollisionProxy>().gameObject;
        blade.transform.position = new Vector2(1.2f, 1f);
        blade.AddComponent<BoxCollider2D>().isTrigger = true;
        Collider2D hitZone = enemy.GetComponentInChildren<HealthComponentProxy>().GetComponent<Collider2D>();

        Contact(blade, "OnTriggerEnter2D", hitZone);
        Contact(blade, "OnTriggerStay2D", hitZone);
        // Enter and stay in one swing hit once: 100 minus 30.
        Assert.Equal(70f, enemy.HealthComponent.CurrentHealth);

        player.GetComponentInChildren<AnimationEventHandlerComponent>().MeleeStop(swing);
        Contact(blade, "OnTriggerStay2D", hitZone);
        // After the swing's stop event, the blade's contact deals nothing.
        Assert.Equal(70f, enemy.HealthComponent.CurrentHealth);
    }

    [Theory]
    [InlineData(2.91f, false, 62.5f)]
    [InlineData(2.91f, true, 100f)]
    [InlineData(10f, false, 100f)]
    public void ExplosionDamagesTheEntityInItsRadiusLessWithDistanceUnlessAWallIsBetween(float distance, bool wall, float healthLeft)
    {
        CoreEntity enemy = Enemy(distance, 100f);
        if (wall)
        {
            GameObject block = new GameObject("Wall", typeof(BoxCollider2D));
            block.layer = PhysicsDefines.ImpassableLayer;
            block.transform.position = new Vector2(1f, 1f);
            block.GetComponent<BoxCollider2D>().size = new Vector2(0.2f, 10f);
        }
        ExplosionDescription explosion = new ExplosionDescription { Radius = 4f, ExplosionFX = new FXDescription() };
        explosion.Damage.Damage = 50f;

        // The nearest ray reaches the hit zone 2 units out, half the radius: three quarters of the damage.
        explosion.Explode(new Vector2(0f, 1f), Vector2.up, null);

        // 62.5 is 100 less three quarters of 50. At 10 units the enemy is outside the radius of 4,
        // and the wall at x 1, 10 high, stands between the centre and the hit zone.
        Assert.Equal(healthLeft, enemy.HealthComponent.CurrentHealth, 1);
        // The scaled damage is not written back. The description still holds 50 and can explode
        // again.
        Assert.Equal(50f, explosion.Damage.Damage);
    }

    [Theory]
    [InlineData(false, false, 62.5f, 62.5f)]
    [InlineData(true, false, 100f, 62.5f)]
    [InlineData(false, true, 62.5f, 100f)]
    public void ExplosionSparesItsImmuneSourceAndWithOnlyOtherTeamsTheSourcesTeammates(bool sourceIsImmune, bool onlyOtherTeams, float sourceHealth, float teammateHealth)
    {
        // Source and teammate are both on the enemy team, 2.91 units either side of the centre.
        // Each takes 37.5 when hit.
        CoreEntity source = Enemy(2.91f, 100f);
        CoreEntity teammate = Enemy(-2.91f, 100f);
        ExplosionDescription explosion = new ExplosionDescription { Radius = 4f, ExplosionFX = new FXDescription(), SourceIsImmune = sourceIsImmune, OnlyAffectOtherTeams = onlyOtherTeams };
        explosion.Damage.Damage = 50f;

        explosion.Explode(new Vector2(0f, 1f), Vector2.up, source);

        // With only other teams affected, the source itself still takes damage; only its teammates
        // are spared.
        Assert.Equal(sourceHealth, source.HealthComponent.CurrentHealth, 1);
        Assert.Equal(teammateHealth, teammate.HealthComponent.CurrentHealth, 1);
    }
}
