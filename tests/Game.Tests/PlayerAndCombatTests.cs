/*
 * Exercises the player character and combat systems end to end in an offline room. Each test
 * builds its prefabs in code, spawns them through Photon and the addressable registry the way the
 * level does, and drives them by setting input actions or sending trigger contacts. It then
 * advances the engine loop frame by frame and checks the resulting state. The constructor wires
 * the global references, settings asset, input manager, canvas and room, and Dispose restores the
 * static difficulty afterwards. The private builders (character, networked entity, enemy, gun,
 * burna, trigger, pickup) take an optional callback that runs on the prefab before it is
 * registered or activated, so per-test settings become part of what gets spawned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Photon.Pun;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

/// <summary>
/// Player control, aiming, weapons, damage and death, WAAAGH, pickups, interactables,
/// camera and HUD, each run from its component's own entry in an offline room.
/// </summary>
public class PlayerAndCombatTests : GameTest
{
    /// <summary>
    /// xUnit builds a new instance for every test, so this runs before each one. The offline room
    /// is opened last, once the references, settings asset, input objects and canvas are all in
    /// place.
    /// </summary>
    public PlayerAndCombatTests(ITestOutputHelper output)
        : base(output)
    {
        // The game's references, as the start program registers them: the room needs the game manager
        // and the local player prefabs.
        GameObject localPlayer = LocalPlayerAssets(out GlobalReferences globalReferences);
        // The pause window closes on the back action. The pause test finds it on top of the window
        // stack by the "PauseWindow" name prefix set here.
        UIWindow pauseWindow = Prefab("PauseWindow").AddComponent<UIWindow>();
        pauseWindow.CloseOnBack = true;
        SetField(globalReferences, "_defaultPauseWindowPrefab", pauseWindow);
        SetField(globalReferences, "_pauseWindowName", "PauseWindow");
        // The weapon wheel: a radial layout that gets one item (sprite and ammo) per weapon.
        GameObject item = Prefab("WeaponWheelItem");
        // The ammo label is a TextMeshProUGUI on the item itself. The weapon wheel test reads its
        // text, such as "12 / 12", from every item in the opened wheel.
        WeaponWheelItem itemComponent = item.AddComponent<WeaponWheelItem>();
        itemComponent.WeaponAmmo = item.AddComponent<TMPro.TextMeshProUGUI>();
        GameObject wheel = Prefab("WeaponWheel");
        // The wheel's layout child carries the RadialLayout. It is parented without keeping world
        // position, so it sits at the wheel's origin.
        new GameObject("Layout", typeof(RadialLayout)).transform.SetParent(wheel.transform, false);
        wheel.AddComponent<WeaponWheelWindow>().WeaponItemPrefab = itemComponent;
        SetField(globalReferences, "_weaponWheelWindowPrefab", wheel.GetComponent<WeaponWheelWindow>());
        // The local player object gets its input, loadout and haptic components here. The
        // vibration and input-driven tests all go through them.
        localPlayer.AddComponent<PlayerInputComponent>();
        localPlayer.AddComponent<PlayerLoadoutManager>();
        localPlayer.AddComponent<PlayerHapticController>();
        // The global settings asset: every team hurts every team fully, no difficulty scaling.
        ZENMERENGlobalSettings settings = ScriptableObject.CreateInstance<ZENMERENGlobalSettings>();
        // Three start grenades. The grenade test expects its physics projectile weapon to hold 3
        // before the throw and 2 after.
        SetField(settings, "_amountOfStartGrenades", 3);
        FullDamageSettings(settings);
        // The input manager with the controller manager, as the game's start adds them.
        new GameObject("Rewired").AddComponent<Rewired.InputManager>().gameObject.AddComponent<ControllerManager>();
        // The window stack is static and outlives a test. Clearing it means GetTopLevelWindow only
        // sees windows opened in the current test, which the pause test relies on when it expects
        // null after unpausing.
        UIWindow.ActiveUIWindowStack.Clear();
        CanvasWithSafeArea();
        OfflineRoom("combat");
        // One frame runs the room's start-up before the player's room properties are initialised.
        EngineLoop.RunFrame();
        // The level load sets the player's room flags.
        GGWPUNCustomPlayerProperties.InitCustomPlayerProperties();
    }

    public override void Dispose()
    {
        // SelectedDifficulty is static and the difficulty theory sets it to Hard. Resetting it
        // before the base teardown keeps later tests on normal damage scaling.
        GameSettings.SelectedDifficulty = Difficulty.Normal;
        base.Dispose();
    }

    // The player character prefab: body, physics, movement, aiming, health with a hit zone, weapons and
    // rage, with its Spine skeleton and Animator on a child.
    private static GameObject CharacterPrefab(Action<GameObject> prefab = null)
    {
        // The GameObject comes from Prefab, and its asset reference guid matches the key it is
        // registered under below, so spawning by that key finds this object.
        GameObject go = Prefab("PlayerCharacter");
        go.AddComponent<PhotonView>().AssetReferenceGuid = "PlayerCharacter";
        // The character is on the players' team. The pickups' TeamFilter and the teammate in the
        // rage test use the same team.
        go.AddComponent<CoreEntity>().EntityTeam = EntityTeam.ET_TEAM_1_Players;
        go.AddComponent<Rigidbody2D>();
        go.AddComponent<CapsuleCollider2D>();
        // The Animator and the animation event handler share a child. Tests reach them with
        // GetComponentInChildren, for example to play the reload state or call the reload event by
        // hand.
        GameObject skeleton = new GameObject("Skeleton", typeof(Animator), typeof(AnimationEventHandlerComponent));
        skeleton.GetComponent<Animator>().runtimeAnimatorController = AnimatorController();
        skeleton.AddComponent<Spine.Unity.SkeletonMecanim>().skeletonDataAsset = ScriptableObject.CreateInstance<Spine.Unity.SkeletonDataAsset>();
        skeleton.transform.SetParent(go.transform, false);
        go.AddComponent<PhysicsComponent>();
        go.AddComponent<PlayerWeaponManagerComponent>();
        go.AddComponent<HealthComponent>();
        go.AddComponent<MovementController>();
        // One empty skin set is given, so the animation component has a skin entry to work with.
        go.AddComponent<AnimationComponent>().Skins = new List<SkinSet> { new SkinSet() };
        // After the animation component, so a weapon's muzzles are set before the aim is re-taken
        // on a weapon switch.
        go.AddComponent<PlayerAimingComponent>();
        go.AddComponent<WAAAGHComponent>();
        go.AddComponent<PathfinderComponent>();
        HitZone(go);
        // The callback runs after every default component exists, so it can fetch and change them
        // before registration, for example zeroing the shield or adding a ClassComponent.
        prefab?.Invoke(go);
        // The same key is registered again on every call, so the prefab built most recently is the
        // one that is spawned.
        UnityEngine.AddressableAssets.AddressablesStandIn.Register("PlayerCharacter", go);
        return go;
    }

    /// <summary>
    /// Counts every Networked call. It is static, so numbering continues across tests and each
    /// registered guid stays distinct for the life of the process.
    /// </summary>
    private static int _prefabs;

    // A networked entity as its prefab holds it, spawned through Photon as the level spawns it.
    private static CoreEntity Networked(string name, EntityTeam team, Vector2 position, Action<GameObject> prefab, params Type[] components)
    {
        // The pre-increment makes numbering start at 1. The first enemy built is "Enemy1", the
        // next "Enemy2", so two enemies in one test get separate prefabs and separate settings.
        string guid = name + ++_prefabs;
        GameObject go = Prefab(guid);
        go.AddComponent<PhotonView>().AssetReferenceGuid = guid;
        go.AddComponent<CoreEntity>().EntityTeam = team;
        // The requested components are added in order before the callback runs, so the callback
        // can fetch them with GetComponent.
        foreach (Type type in components)
        {
            go.AddComponent(type);
        }
        prefab?.Invoke(go);
        UnityEngine.AddressableAssets.AddressablesStandIn.Register(guid, go);
        // Spawns the registered prefab through PhotonNetwork at the given position with no
        // rotation. The caller gets the spawned copy's CoreEntity, not the prefab.
        return PhotonNetwork.Instantiate(guid, position, Quaternion.identity).GetComponent<CoreEntity>();
    }

    // An enemy: body collider, health (without shield by default) and a hit zone.
    private static CoreEntity Enemy(Vector2 position, float health, Action<HealthComponent> settings = null)
    {
        return Networked("Enemy", EntityTeam.ET_TEAM_2_Enemies, position, go =>
        {
            // HealthComponent was already added through the components list, so this lookup finds
            // it.
            HealthComponent component = go.GetComponent<HealthComponent>();
            component._baseMaxHealth = health;
            // The shield starts at zero, so damage goes straight to health unless settings restore
            // it, as the shield and armor theories do.
            component._baseMaxShieldHealth = 0f;
            // Settings run after the defaults, so they can override health, shield, armor or death
            // behaviour. The hit zone is added after them.
            settings?.Invoke(component);
            HitZone(go);
        }, typeof(BoxCollider2D), typeof(HealthComponent));
    }

    [Fact]
    public void MovementInputWalksThePlayerCharacterRight()
    {
        // The character is spawned with no weapons, at the origin.
        CoreEntity character = SpawnPlayer(CharacterPrefab(), Vector2.zero);

        // An axis value of 1 is full right. After 20 frames the directional input is expected to
        // read exactly (1, 0) and the body to be more than half a unit right.
        Input(character).SetAxis((int)RewiredConsts.Action.HorizontalMovement, 1f);
        EngineLoop.RunFrames(20);

        Assert.Equal(new Vector2(1f, 0f), character.MovementController.DirectionalInput);
        Assert.True(character.transform.position.x > 0.5f, character.transform.position.ToString());
    }

    [Fact]
    public void PlayerHitKillsTheEnemyAndTheKillIsReportedToThePlayer()
    {
        CoreEntity player = SpawnPlayer(CharacterPrefab(), Vector2.zero);
        // 30 health with DestroyOnDeath set, so the killing hit is expected to remove the enemy
        // object.
        CoreEntity enemy = Enemy(new Vector2(3f, 0f), 30f, health => health.DestroyOnDeath = true);
        EngineLoop.RunFrame();
        List<string> events = new List<string>();
        // Both handlers append to one list, so the assertion checks the order: the death event
        // with its source and damage type first, then the kill on the player.
        enemy.HealthComponent.OnDeathEvent += (context, source, type) => events.Add("death by " + source.name + " " + type);
        player.OnKill += (context, killed, hash) => events.Add(killed == enemy ? "kill of the enemy" : "other kill");

        // 40 damage against 30 health, delivered through the enemy's hit zone proxy with the
        // player as source. Hit is expected to return true for the accepted hit.
        Assert.True(new DamageDescription { Damage = 40f, DamageType = EDamageType.EDT_Physical }.Hit(enemy.GetComponentInChildren<HealthComponentProxy>(), player));
        // Two frames give the death, the kill report and the destruction time to happen.
        EngineLoop.RunFrames(2);

        Assert.Equal(0f, enemy.HealthComponent.CurrentHealth);
        Assert.Equal(new[] { "death by " + player.name + " EDT_Physical", "kill of the enemy" }, events);
        // Unity's overloaded == treats a destroyed object as null, so this checks the enemy was
        // destroyed.
        Assert.True(enemy == null);
    }

    /// <summary>
    /// Each row is shield, armor, damage, then expected health, shield and armor, with health
    /// starting at 100. With 30 shield, 50 damage leaves 0 shield and 20 goes to health (80). With
    /// 60 shield, 10 shield remains and health is untouched. With 50 shield, the shield is exactly
    /// emptied. With 2 armor, one armor point is lost and the whole hit is absorbed.
    /// </summary>
    [Theory]
    [InlineData(30f, 0, 50f, 80f, 0f, 0)]
    [InlineData(60f, 0, 50f, 100f, 10f, 0)]
    [InlineData(50f, 0, 50f, 100f, 0f, 0)]
    [InlineData(30f, 2, 50f, 100f, 30f, 1)]
    public void DamagePassesArmorThenShieldThenHealth(float shield, int armor, float damage, float health, float shieldLeft, int armorLeft)
    {
        CoreEntity enemy = Enemy(Vector2.zero, 100f, component =>
        {
            component._baseMaxShieldHealth = shield;
            component.ArmorValue = armor;
        });
        EngineLoop.RunFrame();

        // Damage is applied directly, with no source or proxy and a zero direction, so only the
        // armor, shield and health order is involved.
        enemy.HealthComponent.TakeDamage(new DamageDescription { Damage = damage }, null, null, Vector2.zero);

        Assert.Equal(health, enemy.HealthComponent.CurrentHealth);
        Assert.Equal(shieldLeft, enemy.HealthComponent.CurrentShieldHealth);
        Assert.Equal(armorLeft, enemy.HealthComponent.ArmorValue);
    }

    [Fact]
    public void ArmorLostToAHitReachesTheArmorVariableOfTheEnemysFsm()
    {
        // Two armor points, so the hit below is expected to leave one.
        CoreEntity enemy = Enemy(Vector2.zero, 100f, component => component.ArmorValue = 2);
        // The FSM variable that the action's field is bound to.
        HutongGames.PlayMaker.FsmInt armor = new HutongGames.PlayMaker.FsmInt();
        PlayMakerFSM fsm = enemy.gameObject.AddComponent<PlayMakerFSM>();
        fsm.Fsm.States = new[]
        {
            State(fsm.Fsm, "Armored", "ARMOR", "Cracked", new HutongGames.PlayMaker.ArmorChangeEvent { SendEventOnChange = new HutongGames.PlayMaker.FsmEvent("ARMOR"), NewArmorValue = armor }),
            State(fsm.Fsm, "Cracked", null, null),
        };
        // One frame starts the FSM in its first state before the hit.
        EngineLoop.RunFrame();

        // As in the armor theory's last row, this hit is expected to cost one armor point. The
        // change event then moves the FSM from Armored to Cracked.
        enemy.HealthComponent.TakeDamage(new DamageDescription { Damage = 50f }, null, null, Vector2.zero);

        Assert.Equal("Cracked", fsm.ActiveStateName);
        Assert.Equal(1, armor.Value);
    }

    [Theory]
    [InlineData(Difficulty.Normal, 10f)]
    [InlineData(Difficulty.Hard, 20f)]
    public void EnemyDamageToThePlayerIsScaledByTheDifficulty(Difficulty difficulty, float damageTaken)
    {
        // All difficulties start at a multiplier of 1 and Hard is raised to 2. A 10-point enemy
        // hit should therefore cost 10 on Normal and 20 on Hard.
        DifficultyMultiplierDictionary incoming = Difficulties(1f);
        incoming[Difficulty_Internal.Hard] = 2f;
        ZENMERENGlobalSettings.DifficultyMultiplier_Incoming = incoming;
        GameSettings.SelectedDifficulty = difficulty;
        // The shield is zeroed so the damage lands on health, which starts at 100: 90 on Normal,
        // 80 on Hard.
        CoreEntity player = SpawnPlayer(CharacterPrefab(go => go.GetComponent<HealthComponent>()._baseMaxShieldHealth = 0f), Vector2.zero);
        CoreEntity enemy = Enemy(new Vector2(3f, 0f), 30f);
        EngineLoop.RunFrame();

        new DamageDescription { Damage = 10f }.Hit(player.GetComponentInChildren<HealthComponentProxy>(), enemy);

        Assert.Equal(100f - damageTaken, player.HealthComponent.CurrentHealth);
    }

    [Fact]
    public void DamageTypeMultiplierOfTheHitZoneAndOnlyThroughProxiesRuleApply()
    {
        CoreEntity enemy = Enemy(Vector2.zero, 100f, component =>
        {
            // With OnlyTakeDamageThroughProxys set, a hit straight on the HealthComponent is
            // expected to do nothing. Fire damage taken is doubled.
            component.OnlyTakeDamageThroughProxys = true;
            component.DamageTakenMultipliers[EDamageType.EDT_Fire] = 2f;
        });
        EngineLoop.RunFrame();
        DamageDescription fire = new DamageDescription { Damage = 10f, DamageType = EDamageType.EDT_Fire };

        // A hit on the component itself: health is expected to stay at 100.
        fire.Hit(enemy.HealthComponent, null);
        Assert.Equal(100f, enemy.HealthComponent.CurrentHealth);

        // The same 10 fire damage through the hit zone proxy is doubled to 20, leaving 80.
        enemy.HealthComponent.TakeDamage(fire, null, enemy.GetComponentInChildren<HealthComponentProxy>(), Vector2.zero);
        Assert.Equal(80f, enemy.HealthComponent.CurrentHealth);
    }

    [Fact]
    public void AHitOnOneOfSeveralHitZonesArrivesThroughTheNetworkAsThatHitZone()
    {
        // The callback adds two hit zones and Enemy adds one more after it, so the enemy has
        // three.
        CoreEntity enemy = Enemy(Vector2.zero, 100f, component => { HitZone(component.gameObject); HitZone(component.gameObject); });
        EngineLoop.RunFrame();
        HealthComponentProxy[] zones = enemy.GetComponentsInChildren<HealthComponentProxy>();

        // Every zone is hit in turn with no source. Each one is expected to be recorded as
        // LastDamagedProxy after the hit passes through the network.
        foreach (HealthComponentProxy zone in zones)
        {
            new DamageDescription { Damage = 10f }.Hit(zone, (CoreEntity)null);
            Assert.Same(zone, enemy.HealthComponent.LastDamagedProxy);
        }
    }

    [Fact]
    public void DamageDealtAndKillsFillRageAndAWaaaghFromInputBoostsTeammates()
    {
        CoreEntity player = SpawnPlayer(CharacterPrefab(), Vector2.zero);
        // The teammate is on the players' team with its own health and rage, so the player's
        // WAAAGH can reach it.
        CoreEntity teammate = Entity("Teammate", EntityTeam.ET_TEAM_1_Players, new Vector2(-2f, 0f), null, typeof(HealthComponent), typeof(WAAAGHComponent));
        CoreEntity enemy = Enemy(new Vector2(3f, 0f), 30f);
        EngineLoop.RunFrame();
        WAAAGHComponent rage = player.WaaaghComponent;

        // 40 damage against an enemy with 30 health. Per the comment below, the rage gained is 15
        // for the damage plus 5 for the kill.
        new DamageDescription { Damage = 40f }.Hit(enemy.GetComponentInChildren<HealthComponentProxy>(), player);
        EngineLoop.RunFrames(2);
        // Half the damage dealt, capped at the health left (30), plus the kill's 5.
        Assert.Equal(20f, rage.CurrentRage);

        // Filling the meter to MaxRage is what lets the Start_WAAAGH input begin a WAAAGH.
        rage.ChangeRage(rage.MaxRage);
        bool started = false;
        rage.OnWaaaghStart += _ => started = true;
        Input(player).SetButton((int)RewiredConsts.Action.Start_WAAAGH, true);
        EngineLoop.RunFrames(2);

        Assert.True(started);
        // Starting the WAAAGH is expected to spend the whole meter. The teammate is expected to
        // receive 15 rage from it.
        Assert.Equal(0f, rage.CurrentRage);
        Assert.Equal(15f, teammate.WaaaghComponent.CurrentRage);
    }

    [Fact]
    public void HealthPickupHealsTheEnteringPlayerOnceAndIsRemoved()
    {
        CoreEntity player = SpawnPlayer(CharacterPrefab(go => go.GetComponent<HealthComponent>()._baseMaxShieldHealth = 0f), Vector2.zero);
        // The object is deactivated before HealthPickup is added. Unity then defers the
        // component's Awake until activation, so the filter, local-only flag and heal value are
        // set first.
        GameObject pickupObject = new GameObject("HealthPickup", typeof(PhotonView), typeof(BoxCollider2D));
        pickupObject.SetActive(false);
        HealthPickup pickup = pickupObject.AddComponent<HealthPickup>();
        pickup.TeamFilter = EntityTeam.ET_TEAM_1_Players;
        pickup.RequireAll = false;
        pickup.LocalOnly = true;
        SetField(pickup, "_addedHealthValue", 25f);
        pickupObject.SetActive(true);
        EngineLoop.RunFrame();
        // 50 health is removed first so there is room to heal: 50 + 25 = 75.
        player.HealthComponent.ChangeHealth(-50f);
        int pickedUp = 0;
        pickup.OnPickedUp += _ => pickedUp++;

        // Both enter and stay contacts are sent. The counter staying at 1 shows the pickup applies
        // once, and the null check shows it is destroyed afterwards.
        Contact(pickupObject, "OnTriggerEnter2D", player.GetComponent<Collider2D>());
        Contact(pickupObject, "OnTriggerStay2D", player.GetComponent<Collider2D>());
        EngineLoop.RunFrame();

        Assert.Equal(75f, player.HealthComponent.CurrentHealth);
        Assert.Equal(1, pickedUp);
        Assert.True(pickupObject == null);
    }

    // A Spine slot showing a point attachment whose name holds "Nozzle", as the character's skeleton
    // file holds one for its weapon muzzle (the stand-in reads no skeleton file).
    private static void Nozzle(CoreEntity character, Vector2 offset)
    {
        // Uses the skeleton of the character's SkeletonMecanim child and puts the point at the
        // given offset.
        Nozzle(character.GetComponentInChildren<Spine.Unity.SkeletonMecanim>().skeleton, offset);
    }

    // A gun asset firing pooled bullets that deal the given damage on impact.
    private static RangedWeapon Gun(WeaponCategory category, int hash, float damage, int clipSize = 6)
    {
        // Shorthand for a plain RangedWeapon, with a clip of 6 unless stated otherwise.
        return Gun<RangedWeapon>(category, hash, damage, clipSize);
    }

    // A burna asset of 50 shots firing every 0.1 s (no fire events in its clips).
    private static ParticleWeapon Burna(int hash)
    {
        ParticleWeapon burna = ScriptableObject.CreateInstance<ParticleWeapon>();
        burna.Category = WeaponCategory.Burna;
        burna.UniqueHash = hash;
        // 50 shots at one shot per 0.1 s. The particle test expects about 45 left (44 to 46) after
        // half a second of firing.
        burna.ClipSize = 50;
        burna.UseAnimationFireEvents = false;
        burna.FireEventInterval = 0.1f;
        return burna;
    }

    private static T Gun<T>(WeaponCategory category, int hash, float damage, int clipSize = 6) where T : RangedWeapon
    {
        // Each gun's bullet prefab is named by the gun's hash, so two guns in one test get
        // separate bullet prefabs.
        GameObject bullet = Prefab("Bullet" + hash);
        bullet.AddComponent<BoxCollider2D>();
        bullet.AddComponent<Rigidbody2D>();
        bullet.AddComponent<ProjectileComponent>();
        // The bullet's HitBoxComponent deals the gun's damage on impact. The shooting test expects
        // a 12-damage bullet to take 50 health down to 38.
        bullet.AddComponent<HitBoxComponent>().ImpactDamage = new DamageDescription { Damage = damage };
        T gun = ScriptableObject.CreateInstance<T>();
        gun.name = "Gun" + hash;
        gun.Category = category;
        gun.UniqueHash = hash;
        gun.ClipSize = clipSize;
        // Fire events come from a 0.5 s timer instead of animation events. The overheat test
        // relies on this interval for its four shots in 1.6 s.
        gun.UseAnimationFireEvents = false;
        gun.FireEventInterval = 0.5f;
        gun.Projectile = bullet;
        // Two bullets are prepared in advance. Pooled bullets that have not been fired are
        // inactive, and FindObjectsOfType skips inactive objects, so the single-shot test finds
        // exactly one projectile.
        gun.PregenerationPoolSize = 2;
        // Zero spread keeps each bullet on the aim line, which is how a bullet lands exactly at
        // the nozzle offset.
        SetField(gun, "_maximumSpread", 0f);
        return gun;
    }

    [Fact]
    public void ShootInputFiresThePooledBulletFromTheNozzleAndItsImpactDamagesTheEnemy()
    {
        // The Slugga (hash 100) is the default active weapon. The Shoota (101, 12 damage) is
        // equipped by input below.
        CoreEntity player = SpawnPlayer(CharacterPrefab(), Vector2.zero, Gun(WeaponCategory.Slugga, 100, 5f), Gun(WeaponCategory.Shoota, 101, 12f));
        CoreEntity enemy = Enemy(new Vector2(5f, 0f), 50f);
        Assert.Equal(100, player.WeaponManagerComponent.DefaultActiveWeapon.UniqueHash);
        Nozzle(player, new Vector2(1f, 1f));
        // The equip button is held for two frames before the active weapon is checked.
        Input(player).SetButton((int)RewiredConsts.Action.EquipShoota, true);
        EngineLoop.RunFrames(2);
        Weapon equipped = player.WeaponManagerComponent.DefaultActiveWeapon;
        Assert.Equal(101, equipped.UniqueHash);

        Input(player).SetButton((int)RewiredConsts.Action.Shoot, true);
        EngineLoop.RunFrames(2);
        // The Animator enters the weapon's fire state.
        player.AnimationComponent.AnimationEventHandler.FireAnimationStarted(0);

        // One shot from a clip of 6 leaves 5.
        Assert.Equal(5, equipped.AmmoInClip);
        ProjectileComponent bullet = UnityEngine.Object.FindObjectsOfType<ProjectileComponent>().Single();
        Assert.Same(player, bullet.Owner);
        // The bullet spawns at the player's position plus the (1, 1) nozzle offset, since the
        // spread is zero.
        Assert.Equal(player.transform.position + new Vector3(1f, 1f, 0f), bullet.transform.position);
        // Sends the bullet's trigger-enter contact with the collider of the enemy's hit zone. 50 -
        // 12 = 38.
        Contact(bullet.gameObject, "OnTriggerEnter2D", enemy.GetComponentInChildren<HealthComponentProxy>().GetComponent<Collider2D>());
        Assert.Equal(38f, enemy.HealthComponent.CurrentHealth);
    }

    [Fact]
    public void DamageVibratesTheGamepadFadingOverItsDurationByTheOptionsStrength()
    {
        CoreEntity player = SpawnPlayer(CharacterPrefab(go => go.GetComponent<HealthComponent>()._baseMaxShieldHealth = 0f), Vector2.zero);
        // Connecting a joystick to this player's input makes the haptic controller drive its two
        // motors.
        Rewired.Joystick gamepad = Rewired.ReInput.ConnectJoystick(Input(player));
        EngineLoop.RunFrame();

        // 6 of the 15 damage that vibrates fully, for 0.1 s, at the default strength 6 of 10.
        new DamageDescription { Damage = 6f }.Hit(player.GetComponentInChildren<HealthComponentProxy>(), (CoreEntity)null);
        EngineLoop.RunFrame();
        // The expected level is 0.4, from 6 of 15 damage, faded by the fraction of the 0.1 s
        // already gone, times strength 0.6. If a frame were 0.02 s, that would be 0.4 × 0.8 × 0.6
        // = 0.192.
        Assert.Equal(0.4f * (1f - Time.deltaTime / 0.1f) * 0.6f, gamepad.GetVibration(0), 4);
        // Both motors are expected to vibrate at the same level.
        Assert.Equal(gamepad.GetVibration(0), gamepad.GetVibration(1));

        // Enough frames to pass the 0.1 s duration, with one extra, after which both motors are
        // expected to be still.
        EngineLoop.RunFrames((int)(0.1f / Time.deltaTime) + 1);
        Assert.Equal(0f, gamepad.GetVibration(0));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void AimAssistBendsTheGamepadAimTowardsAnEnemyNearTheStickDirectionWhenTheOptionIsOn(bool aimAssist)
    {
        RangedWeapon gun = Gun(WeaponCategory.Shoota, 101, 5f);
        // Only this Shoota allows auto aim, so the assist applies once it is equipped.
        gun.AllowAutoAim = true;
        CoreEntity player = SpawnPlayer(CharacterPrefab(), Vector2.zero, Gun(WeaponCategory.Slugga, 100, 5f), gun);
        Nozzle(player, new Vector2(1f, 1f));
        // The enemy at (8, 2) is a little above the stick's straight-right aim. With assist on,
        // the aim is expected to gain a y component above 0.01; with it off, the aim stays flat.
        Enemy(new Vector2(8f, 2f), 50f);
        Options.SetToggleValue(ToggleOptions.AimAssist, aimAssist);
        Rewired.ReInput.ConnectJoystick(Input(player));

        Input(player).SetButton((int)RewiredConsts.Action.EquipShoota, true);
        Input(player).SetAxis((int)RewiredConsts.Action.AimHorizontal, 1f);
        EngineLoop.RunFrames(30);

        // Confirms the aim came through the gamepad path, which is where the assist applies.
        Assert.True(player.Owner.InputComponent.IsUsingGamepad);
        Vector2 aim = player.AimingComponent.CurrentAimDirection[0];
        Assert.True(aim.x > 0f);
        Assert.Equal(aimAssist, aim.y > 0.01f);
    }

    [Theory]
    [InlineData(-1, 6, true)]
    [InlineData(2, 3, false)]
    public void ReloadInputLoadsTheClipOnTheReloadClipsEventByTheGainPerReload(int gainPerReload, int ammo, bool done)
    {
        // A gain of -1 should refill the clip in one reload: 1 to 6, and done. A gain of 2 should
        // go from 1 to 3 and still want another reload.
        RangedWeapon gun = Gun(WeaponCategory.Slugga, 100, 5f);
        gun.AmmoGainPerReload = gainPerReload;
        // Sets the controller's layer count to 3, so layer index 2, used for the reload below,
        // exists.
        CoreEntity player = SpawnPlayer(CharacterPrefab(go => SetField(go.GetComponentInChildren<Animator>().runtimeAnimatorController, "layers", 3)), Vector2.zero, gun);
        Weapon weapon = player.WeaponManagerComponent.DefaultActiveWeapon;
        // One round left, so the reload has room to add ammo.
        weapon.SetAmmoInClip(1);

        Input(player).SetButton((int)RewiredConsts.Action.ReloadWeapon, true);
        EngineLoop.RunFrames(2);
        Assert.True(weapon.WantsToReload);
        // The Animator enters the reload on the first weapon layer, whose clip raises the reload event.
        player.AnimationComponent.AnimationEventHandler.ReloadAnimationStarted(0);
        Animator animator = player.GetComponentInChildren<Animator>();
        animator.Play("Reload", 2, 0f);
        AnimationEvent reload = new AnimationEvent();
        // The event's state info is taken from the Animator's state on layer 2, now in "Reload",
        // so the handler reads which layer raised it.
        SetField(reload, "m_StateInfo", animator.GetCurrentAnimatorStateInfo(2));
        player.GetComponentInChildren<AnimationEventHandlerComponent>().Reload(reload);

        Assert.Equal(ammo, weapon.AmmoInClip);
        Assert.Equal(!done, weapon.WantsToReload);
    }

    [Theory]
    [InlineData(1f, 6)]
    [InlineData(0f, 5)]
    public void FlashGitShotRefundsTheSpentRoundByItsChance(float chance, int ammo)
    {
        CharacterClassFlashGit flashGit = ScriptableObject.CreateInstance<CharacterClassFlashGit>();
        // A chance of 1 always refunds the fired round (clip stays at 6). A chance of 0 never does
        // (clip drops to 5).
        flashGit.ChanceToGenerateBonusAmmo = chance;
        // The class asset is installed for the local player's loadout class before spawning, so
        // the ClassComponent added below picks it up.
        GlobalReferences.CharacterClasses[GameManager.FirstLocalPlayer.Loadout.CharacterClass] = flashGit;
        CoreEntity player = SpawnPlayer(CharacterPrefab(go => go.AddComponent<ClassComponent>()), Vector2.zero, Gun(WeaponCategory.Slugga, 100, 5f));
        Nozzle(player, new Vector2(1f, 1f));
        EngineLoop.RunFrame();

        Input(player).SetButton((int)RewiredConsts.Action.Shoot, true);
        EngineLoop.RunFrames(2);
        player.AnimationComponent.AnimationEventHandler.FireAnimationStarted(0);

        Assert.Equal(ammo, player.WeaponManagerComponent.DefaultActiveWeapon.AmmoInClip);
    }

    [Theory]
    [InlineData(false, 10f)]
    [InlineData(true, 20f)]
    public void StormboyClassBashesAtItsOwnSpeed(bool stormboy, float speed)
    {
        CharacterClassStormboy characterClass = ScriptableObject.CreateInstance<CharacterClassStormboy>();
        // The class bash speed of 20 differs from the movement controller's own 10, so the
        // measured speed shows which one applies.
        characterClass.StormboyShoulderBashSpeed = 20f;
        GlobalReferences.CharacterClasses[GameManager.FirstLocalPlayer.Loadout.CharacterClass] = stormboy ? characterClass : ScriptableObject.CreateInstance<CharacterClass>();
        CoreEntity player = SpawnPlayer(CharacterPrefab(go =>
        {
            go.GetComponent<MovementController>().CanShoulderBash = true;
            go.GetComponent<MovementController>().ShoulderBashSpeed = 10f;
            go.AddComponent<ClassComponent>();
        }), Vector2.zero);
        // Waits one shoulder-bash cooldown plus a fixed step, so the dash input is not refused by
        // the cooldown.
        EngineLoop.RunFrames((int)(player.MovementController.CooldownBetweenShoulderBashes / Time.fixedDeltaTime) + 1);
        Input(player).SetButton((int)RewiredConsts.Action.Dash, true);
        EngineLoop.RunFrames(2);
        float startX = player.transform.position.x;

        EngineLoop.RunFrames(10);

        // Speed is the distance covered over 10 fixed steps divided by their duration. It must
        // fall within 5% of 10 for a plain class or 20 for the Stormboy.
        Assert.InRange(Mathf.Abs(player.transform.position.x - startX) / (10 * Time.fixedDeltaTime), speed * 0.95f, speed * 1.05f);
    }

    [Fact]
    public void MekkClassAddsItsWeaponToTheCharactersArsenal()
    {
        CharacterClassMekk mekk = ScriptableObject.CreateInstance<CharacterClassMekk>();
        // Hash 200 marks the class weapon, separate from the loadout's Slugga (100).
        mekk.MekkWeapon = Gun(WeaponCategory.Shoota, 200, 5f);
        GlobalReferences.CharacterClasses[GameManager.FirstLocalPlayer.Loadout.CharacterClass] = mekk;

        CoreEntity player = SpawnPlayer(CharacterPrefab(go => go.AddComponent<ClassComponent>()), Vector2.zero, Gun(WeaponCategory.Slugga, 100, 5f));

        // The class weapon is expected to come after the loadout weapon in the equipped list.
        Assert.Equal(new[] { 100, 200 }, player.WeaponManagerComponent.EquippedWeapons.Select(weapon => weapon.UniqueHash));
    }

    [Fact]
    public void GameCameraFollowsThePlayerCharacter()
    {
        // Spawned away from the origin so that following is visible.
        CoreEntity player = SpawnPlayer(CharacterPrefab(), new Vector2(20f, 5f));

        EngineLoop.RunFrames(200);

        Vector3 camera = GameCamera.MainCamera.transform.position;
        // 200 frames later the camera x matches the player's x when rounded to whole units. The
        // origin, 20 units away, is expected to be outside the camera bounds.
        Assert.Equal(player.transform.position.x, camera.x, 0);
        Assert.True(GameCamera.IsWithinCameraBounds(player.transform.position));
        Assert.False(GameCamera.IsWithinCameraBounds(Vector2.zero));
    }

    [Fact]
    public void MouseAimTurnsThePlayerCharacterToTheCursorSide()
    {
        // The 100 frames let the camera settle on the player before aiming.
        CoreEntity player = SpawnPlayer(CharacterPrefab(), new Vector2(20f, 5f));
        EngineLoop.RunFrames(100);
        // Large aim axis values push the cursor well to one side of the character, first right
        // (facing 1), then left (facing -1).
        Input(player).SetAxis((int)RewiredConsts.Action.AimHorizontal, 10000f);
        EngineLoop.RunFrames(3);
        Assert.Equal(1f, player.AimingComponent.FacingDirection);

        Input(player).SetAxis((int)RewiredConsts.Action.AimHorizontal, -20000f);
        EngineLoop.RunFrames(3);

        Assert.Equal(-1f, player.AimingComponent.FacingDirection);
    }

    // A level trigger as placed in the scene: a networked trigger zone with its collider.
    private static T Trigger<T>(Action<T> settings) where T : EntityTrigger
    {
        // Each trigger gets a PhotonView and a BoxCollider2D.
        GameObject go = new GameObject(typeof(T).Name, typeof(PhotonView), typeof(BoxCollider2D));
        // The object is deactivated before the trigger component is added, so its Awake is
        // deferred until settings have run and the object is activated again.
        go.SetActive(false);
        T trigger = go.AddComponent<T>();
        trigger.RequireAll = false;
        trigger.LocalOnly = true;
        settings(trigger);
        go.SetActive(true);
        return trigger;
    }

    [Theory]
    [InlineData(0.5f, false, 0f)]
    [InlineData(1.2f, false, 1f)]
    [InlineData(1.2f, true, 0f)]
    public void HoldingInteractInTheZoneCompletesTheInteractionAfterTheHoldTimeUnlessDamaged(float heldSeconds, bool damaged, float completions)
    {
        // The shield is zeroed so the 5-damage hit reaches health.
        CoreEntity player = SpawnPlayer(CharacterPrefab(go => go.GetComponent<HealthComponent>()._baseMaxShieldHealth = 0f), Vector2.zero);
        // The lever needs Interact held for 1 s. Held 0.5 s, it does not complete and its progress
        // is about 0.5. Held 1.2 s, it completes once and progress reads 0. A 5-damage hit during
        // the hold is expected to cancel it, so it never completes and progress reads 0.
        InteractableComponent lever = Trigger<InteractableComponent>(trigger => trigger.TimeToHoldUntillTriggered = 1f);
        int completed = 0;
        lever.InteractionCompleteEvent += _ => completed++;
        EngineLoop.RunFrame();
        Contact(lever.gameObject, "OnTriggerEnter2D", player.GetComponent<Collider2D>());

        Input(player).SetButton((int)RewiredConsts.Action.Interact, true);
        EngineLoop.RunFrames(3);
        // While Interact is held, no horizontal movement input is expected.
        Assert.Equal(0f, player.MovementController.DirectionalInput.x);
        if (damaged)
        {
            new DamageDescription { Damage = 5f }.Hit(player.GetComponentInChildren<HealthComponentProxy>(), (CoreEntity)null);
        }
        // Frames matching the hold time, counted in fixed steps, after the three already run.
        EngineLoop.RunFrames((int)(heldSeconds / Time.fixedDeltaTime));

        Assert.Equal(completions, completed);
        Assert.Equal(completions == 1f || damaged ? 0f : heldSeconds, lever.Progress, 1);
    }

    [Fact]
    public void NetworkedDoorOpensForTheFirstEntityAndClosesWhenTheLastLeaves()
    {
        CoreEntity player = SpawnPlayer(CharacterPrefab(), Vector2.zero);
        // The enemy is placed inside the door zone as well, so two entities are counted.
        CoreEntity enemy = Enemy(new Vector2(1f, 0f), 10f);
        GameObject wall = new GameObject("DoorWall", typeof(BoxCollider2D), typeof(Animator));
        NetworkedDoor door = Trigger<NetworkedDoor>(trigger =>
        {
            // The door opens by disabling this wall collider and closes by enabling it again.
            trigger.DoorEnvironmentCollision = wall.GetComponent<Collider2D>();
            trigger.DoorAnimator = wall.GetComponent<Animator>();
        });
        EngineLoop.RunFrame();

        Contact(door.gameObject, "OnTriggerEnter2D", player.GetComponent<Collider2D>());
        Contact(door.gameObject, "OnTriggerEnter2D", enemy.GetComponent<Collider2D>());
        // After the first entity enters, the wall is expected to stop blocking.
        Assert.False(wall.GetComponent<Collider2D>().enabled);

        Contact(door.gameObject, "OnTriggerExit2D", player.GetComponent<Collider2D>());
        // One entity is still inside, so the door is expected to stay open. Only when the last one
        // leaves does the wall collider come back.
        Assert.False(wall.GetComponent<Collider2D>().enabled);
        Contact(door.gameObject, "OnTriggerExit2D", enemy.GetComponent<Collider2D>());
        Assert.True(wall.GetComponent<Collider2D>().enabled);
    }



    [Fact]
    public void HitWithKnockbackPushesThePlayerCharacterAlongTheHitDirection()
    {
        // The shield is zeroed so the hit reaches health.
        CoreEntity player = SpawnPlayer(CharacterPrefab(go => go.GetComponent<HealthComponent>()._baseMaxShieldHealth = 0f), Vector2.zero);
        CoreEntity enemy = Enemy(new Vector2(-3f, 0f), 30f);
        Vector2 pushed = Vector2.zero;
        player.MovementController.OnKnockback += force => pushed = force;

        // 20 knockback power along Vector2.right. The OnKnockback force is expected to be (20, 0),
        // and the body to travel more than half a unit right.
        new DamageDescription { Damage = 5f, KnockbackPower = 20f }.Hit(player.GetComponentInChildren<HealthComponentProxy>(), enemy, Vector2.right);
        EngineLoop.RunFrames(3);

        Assert.Equal(new Vector2(20f, 0f), pushed);
        Assert.True(player.transform.position.x > 0.5f, player.transform.position.ToString());
    }

    [Theory]
    [InlineData(1f)]
    [InlineData(0.5f)]
    public void MovementModifierZoneScalesTheWalkingSpeedOfCharactersInside(float modifier)
    {
        CoreEntity player = SpawnPlayer(CharacterPrefab(), Vector2.zero);
        GameObject zoneObject = new GameObject("SlowZone", typeof(BoxCollider2D));
        zoneObject.GetComponent<BoxCollider2D>().isTrigger = true;
        // The zone scales horizontal movement by the modifier and leaves vertical movement at 1.
        MovementModifierZone zone = zoneObject.AddComponent<MovementModifierZone>();
        zone.RequireAll = false;
        zone.MovementModifier = new Vector2(modifier, 1f);
        EngineLoop.RunFrame();
        Contact(zoneObject, "OnTriggerEnter2D", player.GetComponent<Collider2D>());

        Input(player).SetAxis((int)RewiredConsts.Action.HorizontalMovement, 1f);
        EngineLoop.RunFrames(100);
        // Horizontal velocity after 100 frames of walking right inside the zone. It is divided by
        // the velocity after 100 frames outside, so a modifier of 0.5 gives a ratio of about 0.5.
        float inside = player.PhysicsComponent.GetVelocity().x;
        Contact(zoneObject, "OnTriggerExit2D", player.GetComponent<Collider2D>());
        EngineLoop.RunFrames(100);

        Assert.Equal(modifier, inside / player.PhysicsComponent.GetVelocity().x, 1);
    }

    [Fact]
    public void OnceOnlyDamageZoneHitsAnEntityStayingInsideOnlyOnce()
    {
        CoreEntity enemy = Enemy(Vector2.zero, 100f);
        DamageZone zone = Trigger<DamageZone>(trigger =>
        {
            trigger.Damage = new DamageDescription { Damage = 10f };
            // _onlyOnce makes the zone damage each entity once, however long it stays inside.
            SetField(trigger, "_onlyOnce", true);
        });
        EngineLoop.RunFrame();

        Contact(zone.gameObject, "OnTriggerEnter2D", enemy.GetComponent<Collider2D>());
        // 60 frames inside still cost only one 10-point hit: 100 - 10 = 90.
        EngineLoop.RunFrames(60);

        Assert.Equal(90f, enemy.HealthComponent.CurrentHealth);
    }

    [Fact]
    public void RevealDuringAHidingFadeLeavesTheCharacterShown()
    {
        CoreEntity player = SpawnPlayer(CharacterPrefab(go =>
        {
            GameObject skeleton = go.transform.Find("Skeleton").gameObject;
            // The skeleton child needs a MeshRenderer and a SkeletonColorController for the hide
            // fade to have something to fade.
            skeleton.AddComponent<MeshRenderer>();
            skeleton.AddComponent<SkeletonColorController>();
        }), Vector2.zero);
        // Hiding starts a 1 s fade. The reveal comes 10 frames into it, and after 100 more frames
        // the character is expected to be shown at full alpha.
        player.SetHidden(true, 1f);
        EngineLoop.RunFrames(10);

        player.SetHidden(false);
        EngineLoop.RunFrames(100);

        Assert.False(player.Hidden);
        Assert.Equal(1f, player.AnimationComponent.ColorController.Alpha);
    }

    [Fact]
    public void PushzonePushesACharacterInsideAwayFromItsForcePoint()
    {
        CoreEntity player = SpawnPlayer(CharacterPrefab(), new Vector2(2f, 0f));
        GameObject zoneObject = new GameObject("Pushzone", typeof(BoxCollider2D));
        zoneObject.GetComponent<BoxCollider2D>().isTrigger = true;
        Pushzone zone = zoneObject.AddComponent<Pushzone>();
        zone.RequireAll = false;
        // With PointDirection on, the push runs away from ForceCenter at the origin. A zero
        // fall-off distance is used with force 100.
        zone.PointDirection = true;
        zone.FallOffDistance = 0f;
        zone.PushForce = 100f;
        zone.ForceCenter = Vector2.zero;
        EngineLoop.RunFrame();
        Contact(zoneObject, "OnTriggerEnter2D", player.GetComponent<Collider2D>());

        EngineLoop.RunFrames(10);

        // Starting at x = 2, right of the force point, the character is expected to be pushed
        // further right, past 2.1.
        Assert.True(player.transform.position.x > 2.1f, player.transform.position.ToString());
    }

    // A pickup as its prefab holds it: a local-only player trigger with its effect descriptions.
    private static T PickupOf<T>(Action<T> settings) where T : Pickup
    {
        return Trigger<T>(pickup =>
        {
            pickup.TeamFilter = EntityTeam.ET_TEAM_1_Players;
            // Both FX descriptions are given as empty objects, so the success and failure effects
            // are not null.
            pickup.FXOnPickup = new FXDescription();
            pickup.FXOnPickupFailed = new FXDescription();
            settings(pickup);
        });
    }

    [Theory]
    [InlineData("Shield", 85f)]
    [InlineData("Waaagh", 25f)]
    [InlineData("Ammo", 5f)]
    public void PickupGivesWhatItNamesOnceToTheEnteringPlayer(string kind, float expected)
    {
        RangedWeapon gun = Gun(WeaponCategory.Slugga, 100, 5f);
        // An ammo pickup of the default size gives 2 rounds. 6 - 3 + 2 = 5.
        gun.DefaultAmmoPickupSize = 2;
        CoreEntity player = SpawnPlayer(CharacterPrefab(), Vector2.zero, gun);
        // The 40-damage hit leaves room for the shield pickup. The expected shield is 85 after
        // that hit and the 25 added.
        player.HealthComponent.TakeDamage(new DamageDescription { Damage = 40f }, null, null, Vector2.zero);
        Weapon weapon = player.WeaponManagerComponent.GetEquippedWeapon(WeaponCategory.Slugga);
        weapon.ChangeAmmoInClip(-3);
        Pickup pickup = kind == "Shield" ? PickupOf<ShieldPickup>(shield => SetField(shield, "_addedShieldValue", 25f))
            : kind == "Waaagh" ? PickupOf<WaaaghPickup>(waaagh => SetField(waaagh, "_addedWaaaghValue", 25f))
            : (Pickup)PickupOf<AmmoPickup>(ammo => ammo.AmmoCategory = WeaponCategory.Slugga);
        EngineLoop.RunFrame();
        // Rage is read before the pickup, so the Waaagh case measures only the 25 the pickup
        // gives.
        float rageBefore = player.WaaaghComponent.CurrentRage;

        // Both enter and stay contacts are sent, yet each kind is expected to apply once and then
        // destroy the pickup.
        Contact(pickup.gameObject, "OnTriggerEnter2D", player.GetComponent<Collider2D>());
        Contact(pickup.gameObject, "OnTriggerStay2D", player.GetComponent<Collider2D>());
        EngineLoop.RunFrame();

        float given = kind == "Shield" ? player.HealthComponent.CurrentShieldHealth
            : kind == "Waaagh" ? player.WaaaghComponent.CurrentRage - rageBefore
            : weapon.AmmoInClip;
        Assert.Equal(expected, given);
        Assert.True(pickup == null);
    }

    [Fact]
    public void AmmoPickupStaysWhenTheWeaponIsFullOrNotCarried()
    {
        CoreEntity player = SpawnPlayer(CharacterPrefab(), Vector2.zero, Gun(WeaponCategory.Slugga, 100, 5f));
        // The Slugga's clip is still full at 6, and no Burna is carried. Both pickups are expected
        // to stay, and the clip to stay at 6.
        AmmoPickup full = PickupOf<AmmoPickup>(ammo => ammo.AmmoCategory = WeaponCategory.Slugga);
        AmmoPickup notCarried = PickupOf<AmmoPickup>(ammo => ammo.AmmoCategory = WeaponCategory.Burna);
        EngineLoop.RunFrame();

        Contact(full.gameObject, "OnTriggerEnter2D", player.GetComponent<Collider2D>());
        Contact(notCarried.gameObject, "OnTriggerEnter2D", player.GetComponent<Collider2D>());
        EngineLoop.RunFrame();

        Assert.False(full == null);
        Assert.False(notCarried == null);
        Assert.Equal(6, player.WeaponManagerComponent.GetEquippedWeapon(WeaponCategory.Slugga).AmmoInClip);
    }

    [Fact]
    public void ClassWaaaghMakesTheCharacterInvincibleWithFrozenRageForItsDuration()
    {
        CharacterClassUniversalWaaagh characterClass = ScriptableObject.CreateInstance<CharacterClassUniversalWaaagh>();
        // The class WAAAGH is set to last 2 s.
        SetField(characterClass, "_waaaghDuration", 2f);
        GlobalReferences.CharacterClasses[GameManager.FirstLocalPlayer.Loadout.CharacterClass] = characterClass;
        CoreEntity player = SpawnPlayer(CharacterPrefab(go =>
        {
            go.AddComponent<DamageTypeEffectHandler>();
            go.AddComponent<ClassComponent>();
        }), Vector2.zero, Gun(WeaponCategory.Slugga, 100, 5f));
        // A full meter lets the input start the WAAAGH.
        player.WaaaghComponent.ChangeRage(player.WaaaghComponent.MaxRage);

        Input(player).SetButton((int)RewiredConsts.Action.Start_WAAAGH, true);
        EngineLoop.RunFrames(2);
        Assert.True(player.HealthComponent.IsInvincible);
        Assert.True(player.WaaaghComponent.RageGainIsFrozen);
        // 500 damage that ignores the energy shield is expected to leave health at 100 while
        // invincible.
        player.HealthComponent.TakeDamage(new DamageDescription { Damage = 500f, IgnoreEnergyShield = true }, null, null, Vector2.zero);
        Assert.Equal(100f, player.HealthComponent.CurrentHealth);

        // Past the 2 s duration by one step, invincibility and the rage freeze are both expected
        // to end.
        EngineLoop.RunFrames((int)(2f / Time.fixedDeltaTime) + 1);
        Assert.False(player.HealthComponent.IsInvincible);
        Assert.False(player.WaaaghComponent.RageGainIsFrozen);
    }

    [Fact]
    public void PauseInputOpensThePauseWindowWhichStopsTheCharacterUntilPausedAgain()
    {
        CoreEntity player = SpawnPlayer(CharacterPrefab(), Vector2.zero);
        // Walking right before pausing shows that the pause clears movement and unpausing restores
        // it.
        Input(player).SetAxis((int)RewiredConsts.Action.HorizontalMovement, 1f);
        EngineLoop.RunFrames(2);

        Input(player).SetButton((int)RewiredConsts.Action.Pause, true);
        // The pause is expected to set LevelManager.Paused, put the pause window on top of the
        // stack and zero the directional input.
        EngineLoop.RunFrames(3);
        Assert.True(LevelManager.Paused);
        Assert.StartsWith("PauseWindow", UIWindow.GetTopLevelWindow().name);
        Assert.Equal(Vector2.zero, player.MovementController.DirectionalInput);

        // The button is released for a frame so the next press is a fresh press. The second press
        // is expected to unpause, close the window and restore the (1, 0) input.
        Input(player).SetButton((int)RewiredConsts.Action.Pause, false);
        EngineLoop.RunFrame();
        Input(player).SetButton((int)RewiredConsts.Action.Pause, true);
        EngineLoop.RunFrames(2);
        Assert.False(LevelManager.Paused);
        Assert.Null(UIWindow.GetTopLevelWindow());
        Assert.Equal(new Vector2(1f, 0f), player.MovementController.DirectionalInput);
    }

    [Fact]
    public void NextWeaponInputCyclesThroughTheLoadoutAndWrapsAround()
    {
        CoreEntity player = SpawnPlayer(CharacterPrefab(), Vector2.zero, Gun(WeaponCategory.Slugga, 100, 5f), Gun(WeaponCategory.Shoota, 101, 5f));
        // The list starts with the default Slugga (100), then records the weapon after each
        // NextWeapon press.
        List<int> equipped = new List<int> { player.WeaponManagerComponent.DefaultActiveWeapon.UniqueHash };

        for (int i = 0; i < 2; i++)
        {
            // Each press is held for two frames, then released for two, so every cycle counts as a
            // separate press. Two presses from 100 go to 101 and wrap back to 100.
            Input(player).SetButton((int)RewiredConsts.Action.NextWeapon, true);
            EngineLoop.RunFrames(2);
            Input(player).SetButton((int)RewiredConsts.Action.NextWeapon, false);
            EngineLoop.RunFrames(2);
            equipped.Add(player.WeaponManagerComponent.DefaultActiveWeapon.UniqueHash);
        }

        Assert.Equal(new[] { 100, 101, 100 }, equipped);
    }

    [Theory]
    [InlineData(1f, 18.6f)]
    [InlineData(3f, 15f)]
    public void QuickKillsBuildAComboThatAddsRagePerKill(float secondsBetweenKills, float rage)
    {
        // Kills are reported directly through BroadcastOnKill, with no damage dealt, so only kill
        // rage is counted.
        CoreEntity player = SpawnPlayer(CharacterPrefab(), Vector2.zero);
        CoreEntity enemy = Enemy(new Vector2(5f, 0f), 30f);
        EngineLoop.RunFrame();

        for (int kill = 0; kill < 3; kill++)
        {
            // Three kills at the given spacing. Three kills 3 s apart are expected to give 15,
            // which is 5 each. At 1 s apart, the combo is expected to raise the total to 18.6.
            player.BroadcastOnKill(enemy, 0);
            EngineLoop.RunFrames((int)(secondsBetweenKills / Time.fixedDeltaTime));
        }

        Assert.Equal(rage, player.WaaaghComponent.CurrentRage, 1);
    }

    [Theory]
    [InlineData(50f, 9f, 50f)]
    [InlineData(50f, 12f, 40f)]
    [InlineData(200f, 12f, 200f)]
    public void RageFallsOffAfterTheDelayButAFullMeterWaitsForTheWaaagh(float gained, float seconds, float left)
    {
        CoreEntity player = SpawnPlayer(CharacterPrefab(), Vector2.zero);

        // Rage from ChangeRage. 50 is expected to be untouched after 9 s but down to 40 after 12
        // s. A 200 gain is expected to stay at 200 after 12 s, the full-meter case.
        player.WaaaghComponent.ChangeRage(gained);
        EngineLoop.RunFrames((int)(seconds / Time.fixedDeltaTime));

        Assert.Equal(left, player.WaaaghComponent.CurrentRage, 0);
    }

    [Fact]
    public void EachExtraHealthBarRefillsHealthBeforeTheEntityDies()
    {
        // 50 health per bar with two bars.
        CoreEntity boss = Enemy(Vector2.zero, 50f, health => health.HealthBarCount = 2);
        EngineLoop.RunFrame();
        List<int> barsLeft = new List<int>();
        bool died = false;
        boss.HealthComponent.OnDepletedHealthBar += (context, bars) => barsLeft.Add(bars);
        boss.HealthComponent.OnDeathEvent += (context, source, type) => died = true;

        // 60 damage on 50 health empties the first bar. The event reports 0 bars left, health is
        // refilled to 50 rather than carrying the extra 10, and the entity is not dead.
        boss.HealthComponent.TakeDamage(new DamageDescription { Damage = 60f }, null, null, Vector2.zero);
        EngineLoop.RunFrames(2);
        Assert.Equal(new[] { 0 }, barsLeft);
        Assert.Equal(50f, boss.HealthComponent.CurrentHealth);
        Assert.False(died);

        // A second 60-damage hit with no bars left is expected to kill it.
        boss.HealthComponent.TakeDamage(new DamageDescription { Damage = 60f }, null, null, Vector2.zero);
        EngineLoop.RunFrames(2);
        Assert.True(died);
    }

    [Fact]
    public void KilledEnemyDropsItsDeathPiecesAroundItself()
    {
        GameObject gib = Prefab("Gib");
        gib.AddComponent<Rigidbody2D>();
        CoreEntity enemy = Enemy(new Vector2(10f, 3f), 20f, health => health.gameObject.AddComponent<SpawnObjectOnDeath>().ObjectsToSpawnOnDeath.Add(
            new DeathObjectDescription { ObjectToSpawn = gib, MinimumAmount = 3, MaximumAmount = 3 }));
        EngineLoop.RunFrame();
        // No gib may exist before the death, so the pieces counted afterwards come from the death.
        Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<Rigidbody2D>(), body => body.name.StartsWith("Gib"));

        enemy.HealthComponent.TakeDamage(new DamageDescription { Damage = 50f }, null, null, Vector2.zero);
        EngineLoop.RunFrames(2);

        // Each piece is expected within 1 unit of the enemy's position at (10, 3).
        Rigidbody2D[] pieces = UnityEngine.Object.FindObjectsOfType<Rigidbody2D>().Where(body => body.name.StartsWith("Gib")).ToArray();
        Assert.Equal(3, pieces.Length);
        Assert.All(pieces, piece => Assert.InRange(Vector2.Distance(piece.transform.position, new Vector2(10f, 3f)), 0f, 1f));
    }

    [Fact]
    public void OverheatingGunHurtsItsHolderPerShotOverTheLimitAndCoolsWhenNotFiring()
    {
        RangedWeapon gun = Gun(WeaponCategory.Shoota, 101, 5f, 20);
        Overheat overheat = ScriptableObject.CreateInstance<Overheat>();
        // Heat above the limit of 2 costs health. Cooling runs at 2 heat per second while the gun
        // is not firing.
        overheat.OverheatLimit = 2;
        overheat.MaxTicksOverLimit = 3;
        overheat.CooldownSpeed = 2f;
        // IgnoreEnergyShield lets this self-damage reach health despite the character's shield.
        overheat.DamagePerShotOverLimit = new DamageDescription { Damage = 10f, IgnoreEnergyShield = true };
        gun.AppliedWeaponMods.Add(overheat);
        CoreEntity player = SpawnPlayer(CharacterPrefab(), Vector2.zero, Gun(WeaponCategory.Slugga, 100, 5f), gun);
        Nozzle(player, new Vector2(1f, 1f));
        Input(player).SetButton((int)RewiredConsts.Action.EquipShoota, true);
        EngineLoop.RunFrames(2);
        Weapon equipped = player.WeaponManagerComponent.DefaultActiveWeapon;
        Overheat heat = equipped.GetActiveMod<Overheat>();

        Input(player).SetButton((int)RewiredConsts.Action.Shoot, true);
        EngineLoop.RunFrames(2);
        player.AnimationComponent.AnimationEventHandler.FireAnimationStarted(0);
        // Shots every half second: the third and fourth go one and two over the limit.
        EngineLoop.RunFrames((int)(1.6f / Time.fixedDeltaTime));
        player.AnimationComponent.AnimationEventHandler.FireAnimationFinished(0);
        // Four shots at the 0.5 s interval from a clip of 20 leave 16, and the heat is 4. The 30
        // health lost is 10 times the one and two ticks over the limit from the third and fourth
        // shots.
        Assert.Equal(16, equipped.AmmoInClip);
        Assert.Equal(4f, heat.Heat);
        Assert.Equal(70f, player.HealthComponent.CurrentHealth);

        // One second without firing at a cooldown speed of 2 takes the heat from 4 to about 2.
        EngineLoop.RunFrames((int)(1f / Time.fixedDeltaTime));
        Assert.Equal(2f, heat.Heat, 1);
    }

    [Theory]
    [InlineData(40f, 0.1f, true)]
    [InlineData(40f, 1f, false)]
    [InlineData(2f, 0.1f, false)]
    public void OffScreenIndicatorPointsAtAnEntityOutsideTheViewAfterItsDelay(float distance, float delay, bool shown)
    {
        // The indicator prefab's arrow image is what the test checks for enabled.
        GameObject indicatorPrefab = Prefab("OffScreenIndicator");
        GameObject arrow = new GameObject("Arrow", typeof(UnityEngine.UI.Image));
        arrow.transform.SetParent(indicatorPrefab.transform, false);
        SetField(indicatorPrefab.AddComponent<OffScreenIndicator>(), "_indicator", arrow.GetComponent<UnityEngine.UI.Image>());
        CoreEntity player = SpawnPlayer(CharacterPrefab(), Vector2.zero);
        // The player is frozen so the camera stays put and the enemy's distance from the view
        // stays fixed.
        player.PhysicsComponent.SetFreeze(true);
        // At 40 units the enemy is off screen. With a 0.1 s delay the arrow is expected to show
        // within 30 frames, but a 1 s delay keeps it hidden. At 2 units the enemy is on screen, so
        // no arrow shows.
        CoreEntity enemy = Enemy(new Vector2(distance, 0f), 10f, health =>
        {
            OffScreenIndicatorEntity marker = health.gameObject.AddComponent<OffScreenIndicatorEntity>();
            SetField(marker, "_offScreenIndicator", indicatorPrefab);
            SetField(marker, "_timeBeforeVisible", delay);
        });

        EngineLoop.RunFrames(30);

        UnityEngine.UI.Image image = enemy.GetComponentInChildren<OffScreenIndicator>().GetComponentInChildren<UnityEngine.UI.Image>();
        Assert.Equal(shown, image.enabled);
        if (shown)
        {
            // When shown, the indicator is expected to have its up axis along -x and to sit inside
            // the camera bounds with a -0.1 margin.
            Assert.Equal(-1f, enemy.GetComponentInChildren<OffScreenIndicator>().transform.up.x, 1);
            Assert.True(GameCamera.IsWithinCameraBounds(enemy.GetComponentInChildren<OffScreenIndicator>().transform.position, -0.1f));
        }
    }

    [Fact]
    public void WeaponWheelInputOpensAWheelOfTheLoadoutThatAShotClosesWithoutFiring()
    {
        CoreEntity player = SpawnPlayer(CharacterPrefab(), Vector2.zero, Gun(WeaponCategory.Slugga, 100, 5f), Gun(WeaponCategory.Shoota, 101, 5f, 12));
        // One round is spent from the Slugga so the wheel shows "5 / 6". The Shoota's clip of 12
        // is full.
        player.WeaponManagerComponent.DefaultActiveWeapon.ChangeAmmoInClip(-1);

        Input(player).SetButton((int)RewiredConsts.Action.OpenWeaponWheel, true);
        EngineLoop.RunFrames(2);
        WeaponWheelWindow open = UnityEngine.Object.FindObjectOfType<WeaponWheelWindow>();
        Assert.Equal(new[] { "12 / 12", "5 / 6" }, open.GetComponentsInChildren<WeaponWheelItem>().Select(entry => entry.WeaponAmmo.text));
        // While the wheel is open the screen position is frozen.
        Assert.True(player.Owner.InputComponent.FreezeScreenPosition);

        // A shot closes the wheel and unfreezes the screen position, and the active weapon is
        // expected not to want to fire.
        Input(player).SetButton((int)RewiredConsts.Action.Shoot, true);
        EngineLoop.RunFrames(2);

        Assert.Null(UnityEngine.Object.FindObjectOfType<WeaponWheelWindow>());
        Assert.False(player.Owner.InputComponent.FreezeScreenPosition);
        Assert.False(player.WeaponManagerComponent.DefaultActiveWeapon.WantsToFire);
    }

    [Fact]
    public void ThrowInputThrowsAGrenadeThroughTheNetworkAndReturnsToTheGun()
    {
        GameObject grenade = Prefab("Grenade");
        // The grenade prefab is registered under "Grenade", which is also its PhotonView guid, so
        // it is spawned through the network.
        grenade.AddComponent<PhotonView>().AssetReferenceGuid = "Grenade";
        grenade.AddComponent<CoreEntity>();
        grenade.AddComponent<Rigidbody2D>();
        grenade.AddComponent<CircleCollider2D>();
        grenade.AddComponent<PhysicsComponent>();
        grenade.AddComponent<PhysicsProjectileComponent>();
        UnityEngine.AddressableAssets.AddressablesStandIn.Register("Grenade", grenade);
        PhysicsProjectileWeapon thrower = ScriptableObject.CreateInstance<PhysicsProjectileWeapon>();
        thrower.Category = WeaponCategory.PhysicsProjectile;
        thrower.UniqueHash = 200;
        thrower.UseAnimationFireEvents = false;
        thrower.Projectile = grenade;
        CharacterClass characterClass = ScriptableObject.CreateInstance<CharacterClass>();
        // The class supplies the physics projectile weapon. The settings' three start grenades
        // fill its clip.
        characterClass.PhysicsProjectileWeapon = thrower;
        GlobalReferences.CharacterClasses[GameManager.FirstLocalPlayer.Loadout.CharacterClass] = characterClass;
        CoreEntity player = SpawnPlayer(CharacterPrefab(go => go.AddComponent<ClassComponent>()), Vector2.zero, Gun(WeaponCategory.Slugga, 100, 5f));
        // The player is frozen so the throw happens from a fixed spot.
        player.PhysicsComponent.SetFreeze(true);
        Nozzle(player, new Vector2(0.5f, 1f));
        Weapon grenades = player.WeaponManagerComponent.EquippedPhysicsProjectiles;
        Assert.Equal(3, grenades.AmmoInClip);

        Input(player).SetButton((int)RewiredConsts.Action.ThrowGrenade, true);
        EngineLoop.RunFrames(2);
        // Holding ThrowGrenade makes the grenade weapon the active one. The release then lets the
        // throw go.
        Assert.Same(grenades, player.WeaponManagerComponent.DefaultActiveWeapon);
        Input(player).SetButton((int)RewiredConsts.Action.ThrowGrenade, false);
        EngineLoop.RunFrames(2);
        // The Animator plays the throw and leaves the fire state.
        player.AnimationComponent.AnimationEventHandler.FireAnimationStarted(0);
        EngineLoop.RunFrames(2);
        player.AnimationComponent.AnimationEventHandler.FireAnimationFinished(0);
        EngineLoop.RunFrames(2);

        // One throw spends one of the three grenades.
        Assert.Equal(2, grenades.AmmoInClip);
        PhysicsProjectileComponent thrown = UnityEngine.Object.FindObjectOfType<PhysicsProjectileComponent>();
        Assert.Same(player, thrown.Owner);
        // A positive ViewID shows the thrown grenade was spawned through Photon with a network id.
        Assert.True(thrown.PhotonView.ViewID > 0);
        // After the fire state ends, the Slugga (100) is active again.
        Assert.Equal(100, player.WeaponManagerComponent.DefaultActiveWeapon.UniqueHash);
    }

    [Theory]
    [InlineData(4.5f, 50f)]
    [InlineData(5.5f, 70f)]
    [InlineData(8.5f, 100f)]
    public void ShieldRegeneratesInChunksOnlyAfterTheDelaySinceTheLastHit(float seconds, float shield)
    {
        // 100 shield. The 50-damage hit takes it to 50.
        CoreEntity enemy = Enemy(Vector2.zero, 100f, health => health._baseMaxShieldHealth = 100f);
        EngineLoop.RunFrame();

        // After the hit the shield is expected to stay at 50 at 4.5 s, reach 70 at 5.5 s and be
        // full at 100 by 8.5 s.
        enemy.HealthComponent.TakeDamage(new DamageDescription { Damage = 50f }, null, null, Vector2.zero);
        EngineLoop.RunFrames((int)(seconds / Time.fixedDeltaTime));

        Assert.Equal(shield, enemy.HealthComponent.CurrentShieldHealth);
    }

    [Theory]
    [InlineData(false, 100f, 100f)]
    [InlineData(true, 140f, 140f)]
    public void OverriddenStartingShieldScalesWithTheMaximumOnlyWhenHealthScalesWithThePlayers(bool scale, float max, float shield)
    {
        // A second local player makes two players, which player-based health scaling reads.
        GameManager.SpawnLocalPlayer(true);
        EngineLoop.RunFrames(2);
        Assert.Equal(2, GameManager.PlayerCount);

        CoreEntity enemy = Enemy(Vector2.zero, 100f, health =>
        {
            health._baseMaxShieldHealth = 100f;
            // With scaling on, the maximum and the overridden starting shield of 100 are both
            // expected to become 140 for two players. With it off, both stay at 100.
            health.ScaleMaxHealthBasedOnPlayers = scale;
            health.OverrideStartingShieldHealth = true;
            health.StartingShieldHealth = 100f;
        });
        EngineLoop.RunFrame();

        Assert.Equal(max, enemy.HealthComponent.MaxShieldHealth, 3);
        Assert.Equal(shield, enemy.HealthComponent.CurrentShieldHealth, 3);
    }

    [Fact]
    public void ShotgunShotSpendsOneRoundForAFanOfPelletsAroundTheAim()
    {
        ShotgunWeapon shotgun = Gun<ShotgunWeapon>(WeaponCategory.Boomstikk, 102, 4f);
        // Five pooled bullets, so all five pellets of one shot are active when counted.
        shotgun.PregenerationPoolSize = 5;
        CoreEntity player = SpawnPlayer(CharacterPrefab(), Vector2.zero, Gun(WeaponCategory.Slugga, 100, 5f), shotgun);
        Nozzle(player, new Vector2(1f, 1f));
        Input(player).SetButton((int)RewiredConsts.Action.EquipBoomstikk, true);
        EngineLoop.RunFrames(2);
        Input(player).SetButton((int)RewiredConsts.Action.Shoot, true);
        EngineLoop.RunFrames(2);

        player.AnimationComponent.AnimationEventHandler.FireAnimationStarted(0);

        // One shot spends one round from 6, leaving 5, while five pellets are expected.
        Assert.Equal(5, player.WeaponManagerComponent.DefaultActiveWeapon.AmmoInClip);
        ProjectileComponent[] pellets = UnityEngine.Object.FindObjectsOfType<ProjectileComponent>();
        Assert.Equal(5, pellets.Length);
        Vector2 aim = player.AnimationComponent.GetAimDirection(0, 0);
        // Every pellet's direction is expected within 5 degrees of nozzle 0's aim direction from
        // the animation component.
        Assert.All(pellets, pellet => Assert.InRange(Vector2.Angle(aim, pellet.Direction), 0f, 5f));
    }

    [Fact]
    public void DestroyedEnemyLeavesItsDetachedBodyPartsBehind()
    {
        CoreEntity enemy = Enemy(new Vector2(3f, 0f), 20f, health =>
        {
            health.DestroyOnDeath = true;
            GameObject arm = new GameObject("Arm", typeof(Rigidbody2D));
            arm.transform.SetParent(health.transform, false);
            // The arm sits 1 unit right of the enemy at (3, 0), so its world position is (4, 0).
            arm.transform.localPosition = new Vector3(1f, 0f, 0f);
            DisconnectChildrenOnDeath disconnect = health.gameObject.AddComponent<DisconnectChildrenOnDeath>();
            disconnect.ChildrenToDisconnect.Add(arm);
            disconnect.ForceAwayFromCenterToApply = 5f;
        });
        EngineLoop.RunFrame();
        // The arm is the enemy's only Rigidbody2D child, so this finds it.
        Rigidbody2D arm = enemy.GetComponentInChildren<Rigidbody2D>();

        enemy.HealthComponent.TakeDamage(new DamageDescription { Damage = 50f }, null, null, Vector2.zero);
        EngineLoop.RunFrames(2);

        Assert.True(enemy == null);
        // The enemy is destroyed but the detached arm is not. It has no parent and is still at (4,
        // 0) two frames after the death, despite the 5-unit force.
        Assert.False(arm == null);
        Assert.Null(arm.transform.parent);
        Assert.Equal(new Vector3(4f, 0f, 0f), arm.transform.position);
    }

    [Fact]
    public void ParticleWeaponPlaysItsStreamAtTheNozzleWhoseFlamesBurnWhatTheyTouchWhileTheFireStateLasts()
    {
        GameObject stream = Prefab("FlameStream");
        ParticleSystem.MainModule main = stream.AddComponent<ParticleSystem>().main;
        // World simulation space keeps the particles placed by hand at world positions rather than
        // relative to the nozzle.
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        stream.AddComponent<ParticleEffectDamage>().Damage = new DamageDescription { Damage = 4f };
        stream.AddComponent<ParticleProjectileComponent>();
        ParticleWeapon burna = Burna(103);
        burna.Projectile = stream;
        CoreEntity player = SpawnPlayer(CharacterPrefab(), Vector2.zero, Gun(WeaponCategory.Slugga, 100, 5f), burna);
        Nozzle(player, new Vector2(1f, 1f));
        Input(player).SetButton((int)RewiredConsts.Action.EquipBurna, true);
        EngineLoop.RunFrames(2);
        Input(player).SetButton((int)RewiredConsts.Action.Shoot, true);
        EngineLoop.RunFrames(2);

        player.AnimationComponent.AnimationEventHandler.FireAnimationStarted(0);
        // Half a second of firing at 0.1 s per shot spends about five rounds, so the clip is
        // checked against 44 to 46 of 50.
        EngineLoop.RunFrames((int)(0.5f / Time.fixedDeltaTime));
        ParticleProjectileComponent flames = player.GetComponentInChildren<ParticleProjectileComponent>();
        Assert.True(flames.IsPlaying());
        Assert.Same(player, flames.Owner);
        Assert.InRange(player.WeaponManagerComponent.DefaultActiveWeapon.AmmoInClip, 44, 46);
        // A flame reaches the enemy's hit zone: it burns every damage interval.
        CoreEntity enemy = Enemy(new Vector2(3f, 0f), 50f);
        // One hand-placed flame with 1 s of life, sitting on the enemy at (3, 0).
        ParticleSystem.Particle flame = new ParticleSystem.Particle { position = new Vector2(3f, 0f), remainingLifetime = 1f, startSize3D = Vector3.one };
        flames.GetComponent<ParticleSystem>().SetParticles(new[] { flame }, 1);
        // Over 0.3 s the flame is expected to burn twice for 4 each: 50 - 8 = 42.
        EngineLoop.RunFrames((int)(0.3f / Time.fixedDeltaTime));
        Assert.Equal(42f, enemy.HealthComponent.CurrentHealth);

        // When the fire animation finishes, the stream is expected to stop playing.
        player.AnimationComponent.AnimationEventHandler.FireAnimationFinished(0);
        Assert.False(flames.IsPlaying());
    }

    [Fact]
    public void FocusedLaserOfATwoNozzleWeaponDamagesWhatEachNozzlesBeamHits()
    {
        GameObject beam = Prefab("LaserBeam");
        beam.AddComponent<LineRenderer>().startWidth = 0.2f;
        LaserFocus focus = ScriptableObject.CreateInstance<LaserFocus>();
        focus.LaserBeamDescriptions.Add(new LaserBeamDescription { LaserBeamPrefab = beam });
        focus.Length = 10f;
        // Beams are not stopped by entities, and each reaches 10 units, past the enemies 4 units
        // right.
        focus.BlockedByEntities = false;
        ParticleWeapon laser = Burna(104);
        // As a multi-nozzle weapon, it fires from both muzzles built below.
        laser.WeaponAnimations.IsMultiNozzle = true;
        laser.AppliedWeaponMods.Add(focus);
        CoreEntity player = SpawnPlayer(CharacterPrefab(), Vector2.zero, Gun(WeaponCategory.Slugga, 100, 5f), laser);
        player.PhysicsComponent.SetFreeze(true);
        // Two muzzles, one above the other.
        Spine.Skeleton skeleton = player.GetComponentInChildren<Spine.Unity.SkeletonMecanim>().skeleton;
        Nozzle(skeleton, new Vector2(1f, 2f));
        // After each Nozzle call its bone and slot are read at index 0. The pair from the first
        // call is kept aside, and both pairs are written back together so the skeleton holds two
        // nozzles.
        Spine.Bone upperBone = skeleton.Bones.Items[0];
        Spine.Slot upperSlot = skeleton.Slots.Items[0];
        Nozzle(skeleton, new Vector2(1f, -2f));
        skeleton.Bones.Items = new[] { upperBone, skeleton.Bones.Items[0] };
        skeleton.Slots.Items = new[] { upperSlot, skeleton.Slots.Items[0] };
        // The counts are set to 2 to match the two-item arrays.
        skeleton.Bones.Count = skeleton.Slots.Count = 2;
        CoreEntity upper = Enemy(new Vector2(4f, 2f), 50f);
        CoreEntity lower = Enemy(new Vector2(4f, -2f), 50f);
        Input(player).SetButton((int)RewiredConsts.Action.EquipBurna, true);
        EngineLoop.RunFrames(2);
        // Once the laser is equipped, its weapon slot is expected to report two nozzles.
        Assert.Equal(2, player.AnimationComponent.GetNozzleCount(player.WeaponManagerComponent.DefaultActiveWeapon.WeaponSlot));

        Input(player).SetButton((int)RewiredConsts.Action.Shoot, true);
        EngineLoop.RunFrames(2);
        player.AnimationComponent.AnimationEventHandler.FireAnimationStarted(0);
        EngineLoop.RunFrames((int)(0.5f / Time.fixedDeltaTime));

        // Each enemy sits on one muzzle's line, at y = 2 and y = -2, so both are expected to lose
        // health from their own beam.
        Assert.True(upper.HealthComponent.CurrentHealth < 50f);
        Assert.True(lower.HealthComponent.CurrentHealth < 50f);
    }
}
