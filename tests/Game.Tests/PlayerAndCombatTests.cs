using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Photon.Pun;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

/// <summary>
/// Issue 17: player control, aiming, weapons, damage and death, WAAAGH, pickups, interactables,
/// camera and HUD, each run from its component's own entry in an offline room.
/// </summary>
public class PlayerAndCombatTests : GameTest
{
    private readonly ITestOutputHelper _out;

    public PlayerAndCombatTests(ITestOutputHelper output)
    {
        _out = output;
        Application.logMessageReceived += OnLog;
        // The game's references, as the start program registers them: the room needs the game manager
        // and the local player prefabs.
        GameObject gameManager = PrefabStandIn.Create("GameManager");
        gameManager.AddComponent<GameManager>();
        GlobalReferences globalReferences = ScriptableObject.CreateInstance<GlobalReferences>();
        Set(globalReferences, "_gameManagerPrefab", gameManager.GetComponent<GameManager>());
        GameObject localPlayer = PrefabStandIn.Create("LocalPlayer");
        localPlayer.AddComponent<PhotonView>().AssetReferenceGuid = "LocalPlayer";
        Set(globalReferences, "_playerToSpawn", localPlayer.AddComponent<ZENMERENPlayer>());
        localPlayer.AddComponent<PlayerInputComponent>();
        localPlayer.AddComponent<PlayerLoadoutManager>();
        UnityEngine.AddressableAssets.AddressablesStandIn.Register("LocalPlayer", localPlayer);
        UnityEngine.AddressableAssets.AddressablesStandIn.Register("GlobalReferences", globalReferences);
        ManagerReferences managerReferences = ScriptableObject.CreateInstance<ManagerReferences>();
        foreach (FieldInfo field in typeof(ManagerReferences).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
        {
            field.SetValue(managerReferences, Activator.CreateInstance(field.FieldType, field.FieldType.GetGenericArguments()[0].Name));
        }
        ResourcesStandIn.Register("ManagerReferences", managerReferences);
        // The global settings asset: every team hurts every team fully, no difficulty scaling.
        UnityEngine.AddressableAssets.AddressablesStandIn.Register("ZENMERENGlobalSettings", ScriptableObject.CreateInstance<ZENMERENGlobalSettings>());
        int teams = Enum.GetValues(typeof(EntityTeam)).Length;
        ZENMERENGlobalSettings.TeamDamageMultiplier = Enumerable.Repeat(1f, teams * teams).ToList();
        ZENMERENGlobalSettings.DifficultyMultiplier_Outgoing = Difficulties(1f);
        ZENMERENGlobalSettings.DifficultyMultiplier_Incoming = Difficulties(1f);
        GameSettings.SelectedDifficulty = Difficulty.Normal;
        new GameObject("Rewired").AddComponent<Rewired.InputManager>();
        // The level's canvas with its safe area.
        GameObject canvas = new GameObject("Canvas", typeof(Canvas));
        GameObject safeArea = new GameObject("SafeArea");
        safeArea.tag = "SafeArea";
        safeArea.transform.SetParent(canvas.transform);
        System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(GGWPUNRoomManager).TypeHandle);
        PhotonNetwork.PrefabPool = new AssetReferencePool();
        PhotonNetwork.OfflineMode = true;
        PhotonNetwork.CreateRoom("combat");
        EngineLoop.RunFrame();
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

    private static DifficultyMultiplierDictionary Difficulties(float value)
    {
        DifficultyMultiplierDictionary multipliers = new DifficultyMultiplierDictionary();
        foreach (Difficulty_Internal level in Enum.GetValues(typeof(Difficulty_Internal)))
        {
            multipliers[level] = value;
        }
        return multipliers;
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

    // The player character prefab: body, physics, movement, aiming, health with a hit zone, weapons and
    // rage, with its Spine skeleton and Animator on a child.
    private static GameObject CharacterPrefab(Action<GameObject> prefab = null)
    {
        GameObject go = PrefabStandIn.Create("PlayerCharacter");
        go.AddComponent<PhotonView>().AssetReferenceGuid = "PlayerCharacter";
        go.AddComponent<CoreEntity>().EntityTeam = EntityTeam.ET_TEAM_1_Players;
        go.AddComponent<Rigidbody2D>();
        go.AddComponent<CapsuleCollider2D>();
        GameObject skeleton = new GameObject("Skeleton", typeof(Animator), typeof(AnimationEventHandlerComponent));
        skeleton.GetComponent<Animator>().runtimeAnimatorController = AnimatorController();
        skeleton.AddComponent<Spine.Unity.SkeletonMecanim>().skeletonDataAsset = ScriptableObject.CreateInstance<Spine.Unity.SkeletonDataAsset>();
        skeleton.transform.SetParent(go.transform, false);
        go.AddComponent<PhysicsComponent>();
        go.AddComponent<PlayerWeaponManagerComponent>();
        go.AddComponent<AnimationComponent>().Skins = new List<SkinSet> { new SkinSet() };
        go.AddComponent<MovementController>();
        go.AddComponent<PlayerAimingComponent>();
        go.AddComponent<HealthComponent>();
        go.AddComponent<WAAAGHComponent>();
        go.AddComponent<PathfinderComponent>();
        HitZone(go);
        prefab?.Invoke(go);
        UnityEngine.AddressableAssets.AddressablesStandIn.Register("PlayerCharacter", go);
        return go;
    }

    // The character's animator controller: its states play the placeholder clips that the animation
    // component overrides per weapon.
    private static RuntimeAnimatorController AnimatorController()
    {
        List<string> names = new List<string> { "PlaceHolder_Idle" };
        foreach (FieldInfo field in typeof(AnimationComponent).GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
        {
            if (field.Name.StartsWith("Override_AnimationName"))
            {
                object value = field.GetValue(null);
                names.AddRange(value as string[] ?? new[] { (string)value });
            }
        }
        RuntimeAnimatorController controller = new RuntimeAnimatorController();
        Set(controller, "clips", names.Select(name => new AnimationClip { name = name }).ToList());
        return controller;
    }

    // A hit zone (health proxy with its collider) on a child of the entity.
    private static HealthComponentProxy HitZone(GameObject entity)
    {
        GameObject body = new GameObject("Body", typeof(BoxCollider2D));
        body.transform.SetParent(entity.transform, false);
        HealthComponentProxy proxy = body.AddComponent<HealthComponentProxy>();
        Set(proxy, "_linkedHealthComponent", entity.GetComponent<HealthComponent>());
        return proxy;
    }

    private static int _enemyPrefabs;

    // An enemy as its prefab holds it (body collider, health without shield by default and a hit
    // zone), spawned through Photon as the waves spawn it.
    private static CoreEntity Enemy(Vector2 position, float health, Action<HealthComponent> settings = null)
    {
        string guid = "Enemy" + ++_enemyPrefabs;
        GameObject prefab = PrefabStandIn.Create(guid);
        prefab.AddComponent<PhotonView>().AssetReferenceGuid = guid;
        prefab.AddComponent<CoreEntity>().EntityTeam = EntityTeam.ET_TEAM_2_Enemies;
        prefab.AddComponent<BoxCollider2D>();
        HealthComponent component = prefab.AddComponent<HealthComponent>();
        component._baseMaxHealth = health;
        component._baseMaxShieldHealth = 0f;
        settings?.Invoke(component);
        HitZone(prefab);
        UnityEngine.AddressableAssets.AddressablesStandIn.Register(guid, prefab);
        return PhotonNetwork.Instantiate(guid, position, Quaternion.identity).GetComponent<CoreEntity>();
    }

    // The local player joins and the level spawns its character, as the campaign level manager does.
    private static CoreEntity SpawnPlayer(GameObject characterPrefab, Vector2 position, params Weapon[] loadout)
    {
        CampaignLevelManager level = new GameObject("LevelManager").AddComponent<CampaignLevelManager>();
        level.PlayerCharacterToSpawn = characterPrefab.GetComponent<CoreEntity>();
        GameObject camera = new GameObject("GameCamera", typeof(Camera));
        camera.tag = "MainCamera";
        camera.AddComponent<GameCamera>();
        ZENMERENPlayer player = GameManager.SpawnLocalPlayer();
        EngineLoop.RunFrame();
        foreach (Weapon weapon in loadout)
        {
            player.Loadout.WeaponLoadout[weapon.Category] = weapon;
        }
        CoreEntity character = level.SpawnPlayerCharacter(position, player, EntityTeam.ET_TEAM_1_Players, true);
        EngineLoop.RunFrame();
        return character;
    }

    private static Rewired.Player Input(CoreEntity character)
    {
        return character.Owner.InputComponent.RewiredPlayerController;
    }

    [Fact]
    public void MovementInputWalksThePlayerCharacterRight()
    {
        CoreEntity character = SpawnPlayer(CharacterPrefab(), Vector2.zero);

        Input(character).SetAxis((int)RewiredConsts.Action.HorizontalMovement, 1f);
        EngineLoop.RunFrames(20);

        Assert.Equal(new Vector2(1f, 0f), character.MovementController.DirectionalInput);
        Assert.True(character.transform.position.x > 0.5f, character.transform.position.ToString());
    }

    [Fact]
    public void PlayerHitKillsTheEnemyAndTheKillIsReportedToThePlayer()
    {
        CoreEntity player = SpawnPlayer(CharacterPrefab(), Vector2.zero);
        CoreEntity enemy = Enemy(new Vector2(3f, 0f), 30f, health => health.DestroyOnDeath = true);
        EngineLoop.RunFrame();
        List<string> events = new List<string>();
        enemy.HealthComponent.OnDeathEvent += (context, source, type) => events.Add("death by " + source.name + " " + type);
        player.OnKill += (context, killed, hash) => events.Add(killed == enemy ? "kill of the enemy" : "other kill");

        Assert.True(new DamageDescription { Damage = 40f, DamageType = EDamageType.EDT_Physical }.Hit(enemy.GetComponentInChildren<HealthComponentProxy>(), player));
        EngineLoop.RunFrames(2);

        Assert.Equal(0f, enemy.HealthComponent.CurrentHealth);
        Assert.Equal(new[] { "death by " + player.name + " EDT_Physical", "kill of the enemy" }, events);
        Assert.True(enemy == null);
    }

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

        enemy.HealthComponent.TakeDamage(new DamageDescription { Damage = damage }, null, null, Vector2.zero);

        Assert.Equal(health, enemy.HealthComponent.CurrentHealth);
        Assert.Equal(shieldLeft, enemy.HealthComponent.CurrentShieldHealth);
        Assert.Equal(armorLeft, enemy.HealthComponent.ArmorValue);
    }

    [Theory]
    [InlineData(Difficulty.Normal, 10f)]
    [InlineData(Difficulty.Hard, 20f)]
    public void EnemyDamageToThePlayerIsScaledByTheDifficulty(Difficulty difficulty, float damageTaken)
    {
        DifficultyMultiplierDictionary incoming = Difficulties(1f);
        incoming[Difficulty_Internal.Hard] = 2f;
        ZENMERENGlobalSettings.DifficultyMultiplier_Incoming = incoming;
        GameSettings.SelectedDifficulty = difficulty;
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
            component.OnlyTakeDamageThroughProxys = true;
            component.DamageTakenMultipliers[EDamageType.EDT_Fire] = 2f;
        });
        EngineLoop.RunFrame();
        DamageDescription fire = new DamageDescription { Damage = 10f, DamageType = EDamageType.EDT_Fire };

        fire.Hit(enemy.HealthComponent, null);
        Assert.Equal(100f, enemy.HealthComponent.CurrentHealth);

        enemy.HealthComponent.TakeDamage(fire, null, enemy.GetComponentInChildren<HealthComponentProxy>(), Vector2.zero);
        Assert.Equal(80f, enemy.HealthComponent.CurrentHealth);
    }

    [Fact]
    public void DamageDealtAndKillsFillRageAndAWaaaghFromInputBoostsTeammates()
    {
        CoreEntity player = SpawnPlayer(CharacterPrefab(), Vector2.zero);
        CoreEntity teammate = Entity("Teammate", EntityTeam.ET_TEAM_1_Players, new Vector2(-2f, 0f), null, typeof(HealthComponent), typeof(WAAAGHComponent));
        CoreEntity enemy = Enemy(new Vector2(3f, 0f), 30f);
        EngineLoop.RunFrame();
        WAAAGHComponent rage = player.WaaaghComponent;

        new DamageDescription { Damage = 40f }.Hit(enemy.GetComponentInChildren<HealthComponentProxy>(), player);
        EngineLoop.RunFrames(2);
        // Half the damage dealt, capped at the health left (30), plus the kill's 5.
        Assert.Equal(20f, rage.CurrentRage);

        rage.ChangeRage(rage.MaxRage);
        bool started = false;
        rage.OnWaaaghStart += _ => started = true;
        Input(player).SetButton((int)RewiredConsts.Action.Start_WAAAGH, true);
        EngineLoop.RunFrames(2);

        Assert.True(started);
        Assert.Equal(0f, rage.CurrentRage);
        Assert.Equal(15f, teammate.WaaaghComponent.CurrentRage);
    }

    [Fact]
    public void HealthPickupHealsTheEnteringPlayerOnceAndIsRemoved()
    {
        CoreEntity player = SpawnPlayer(CharacterPrefab(go => go.GetComponent<HealthComponent>()._baseMaxShieldHealth = 0f), Vector2.zero);
        GameObject pickupObject = new GameObject("HealthPickup", typeof(PhotonView), typeof(BoxCollider2D));
        pickupObject.SetActive(false);
        HealthPickup pickup = pickupObject.AddComponent<HealthPickup>();
        pickup.TeamFilter = EntityTeam.ET_TEAM_1_Players;
        pickup.RequireAll = false;
        pickup.LocalOnly = true;
        Set(pickup, "_addedHealthValue", 25f);
        pickupObject.SetActive(true);
        EngineLoop.RunFrame();
        player.HealthComponent.ChangeHealth(-50f);
        int pickedUp = 0;
        pickup.OnPickedUp += _ => pickedUp++;

        Contact(pickupObject, "OnTriggerEnter2D", player.GetComponent<Collider2D>());
        Contact(pickupObject, "OnTriggerStay2D", player.GetComponent<Collider2D>());
        EngineLoop.RunFrame();

        Assert.Equal(75f, player.HealthComponent.CurrentHealth);
        Assert.Equal(1, pickedUp);
        Assert.True(pickupObject == null);
    }

    // Calls a physics contact callback on the GameObject's behaviours, as the engine would on a contact.
    private static void Contact(GameObject go, string callback, object other)
    {
        foreach (MonoBehaviour behaviour in go.GetComponents<MonoBehaviour>())
        {
            MethodInfo method = behaviour.GetType().GetMethod(callback, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method?.Invoke(behaviour, new[] { other });
        }
    }

    // A Spine slot showing a point attachment whose name holds "Nozzle", as the character's skeleton
    // file holds one for its weapon muzzle (the stand-in reads no skeleton file).
    private static void Nozzle(CoreEntity character, Vector2 offset)
    {
        const BindingFlags Internal = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        Spine.Skeleton skeleton = character.GetComponentInChildren<Spine.Unity.SkeletonMecanim>().skeleton;
        Spine.BoneData boneData = new Spine.BoneData();
        Set(boneData, "<Name>k__BackingField", "muzzle");
        Spine.Bone bone = (Spine.Bone)Activator.CreateInstance(typeof(Spine.Bone), Internal, null, new object[] { boneData, null }, null);
        bone.X = offset.x;
        bone.Y = offset.y;
        bone.UpdateWorldTransform();
        skeleton.Bones.Items = new[] { bone };
        skeleton.Bones.Count = 1;
        Spine.Slot slot = (Spine.Slot)Activator.CreateInstance(typeof(Spine.Slot), Internal, null, new object[] { new Spine.SlotData(), bone }, null);
        slot.Attachment = (Spine.Attachment)Activator.CreateInstance(typeof(Spine.PointAttachment), Internal, null, new object[] { "Nozzle" }, null);
        skeleton.Slots.Items = new[] { slot };
        skeleton.Slots.Count = 1;
    }

    // A gun asset firing pooled bullets that deal the given damage on impact.
    private static RangedWeapon Gun(WeaponCategory category, int hash, float damage, int clipSize = 6)
    {
        GameObject bullet = PrefabStandIn.Create("Bullet" + hash);
        bullet.AddComponent<BoxCollider2D>();
        bullet.AddComponent<Rigidbody2D>();
        bullet.AddComponent<ProjectileComponent>();
        bullet.AddComponent<HitBoxComponent>().ImpactDamage = new DamageDescription { Damage = damage };
        RangedWeapon gun = ScriptableObject.CreateInstance<RangedWeapon>();
        gun.name = "Gun" + hash;
        gun.Category = category;
        gun.UniqueHash = hash;
        gun.ClipSize = clipSize;
        gun.UseAnimationFireEvents = false;
        gun.FireEventInterval = 0.5f;
        gun.Projectile = bullet;
        gun.PregenerationPoolSize = 2;
        Set(gun, "_maximumSpread", 0f);
        return gun;
    }

    [Fact]
    public void ShootInputFiresThePooledBulletFromTheNozzleAndItsImpactDamagesTheEnemy()
    {
        CoreEntity player = SpawnPlayer(CharacterPrefab(), Vector2.zero, Gun(WeaponCategory.Slugga, 100, 5f), Gun(WeaponCategory.Shoota, 101, 12f));
        CoreEntity enemy = Enemy(new Vector2(5f, 0f), 50f);
        Assert.Equal(100, player.WeaponManagerComponent.DefaultActiveWeapon.UniqueHash);
        Nozzle(player, new Vector2(1f, 1f));
        Input(player).SetButton((int)RewiredConsts.Action.EquipShoota, true);
        EngineLoop.RunFrames(2);
        Weapon equipped = player.WeaponManagerComponent.DefaultActiveWeapon;
        Assert.Equal(101, equipped.UniqueHash);

        Input(player).SetButton((int)RewiredConsts.Action.Shoot, true);
        EngineLoop.RunFrames(2);
        // The Animator enters the weapon's fire state.
        player.AnimationComponent.AnimationEventHandler.FireAnimationStarted(0);

        Assert.Equal(5, equipped.AmmoInClip);
        ProjectileComponent bullet = UnityEngine.Object.FindObjectsOfType<ProjectileComponent>().Single();
        Assert.Same(player, bullet.Owner);
        Assert.Equal(player.transform.position + new Vector3(1f, 1f, 0f), bullet.transform.position);
        Contact(bullet.gameObject, "OnTriggerEnter2D", enemy.GetComponentInChildren<HealthComponentProxy>().GetComponent<Collider2D>());
        Assert.Equal(38f, enemy.HealthComponent.CurrentHealth);
    }

    [Fact]
    public void GameCameraFollowsThePlayerCharacter()
    {
        CoreEntity player = SpawnPlayer(CharacterPrefab(), new Vector2(20f, 5f));

        EngineLoop.RunFrames(200);

        Vector3 camera = GameCamera.MainCamera.transform.position;
        Assert.Equal(player.transform.position.x, camera.x, 0);
        Assert.True(GameCamera.IsWithinCameraBounds(player.transform.position));
        Assert.False(GameCamera.IsWithinCameraBounds(Vector2.zero));
    }

    [Fact]
    public void MouseAimTurnsThePlayerCharacterToTheCursorSide()
    {
        CoreEntity player = SpawnPlayer(CharacterPrefab(), new Vector2(20f, 5f));
        EngineLoop.RunFrames(100);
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
        GameObject go = new GameObject(typeof(T).Name, typeof(PhotonView), typeof(BoxCollider2D));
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
        CoreEntity player = SpawnPlayer(CharacterPrefab(go => go.GetComponent<HealthComponent>()._baseMaxShieldHealth = 0f), Vector2.zero);
        InteractableComponent lever = Trigger<InteractableComponent>(trigger => trigger.TimeToHoldUntillTriggered = 1f);
        int completed = 0;
        lever.InteractionCompleteEvent += _ => completed++;
        EngineLoop.RunFrame();
        Contact(lever.gameObject, "OnTriggerEnter2D", player.GetComponent<Collider2D>());

        Input(player).SetButton((int)RewiredConsts.Action.Interact, true);
        EngineLoop.RunFrames(3);
        Assert.Equal(0f, player.MovementController.DirectionalInput.x);
        if (damaged)
        {
            new DamageDescription { Damage = 5f }.Hit(player.GetComponentInChildren<HealthComponentProxy>(), (CoreEntity)null);
        }
        EngineLoop.RunFrames((int)(heldSeconds / Time.fixedDeltaTime));

        Assert.Equal(completions, completed);
        Assert.Equal(completions == 1f || damaged ? 0f : heldSeconds, lever.Progress, 1);
    }

    [Fact]
    public void NetworkedDoorOpensForTheFirstEntityAndClosesWhenTheLastLeaves()
    {
        CoreEntity player = SpawnPlayer(CharacterPrefab(), Vector2.zero);
        CoreEntity enemy = Enemy(new Vector2(1f, 0f), 10f);
        GameObject wall = new GameObject("DoorWall", typeof(BoxCollider2D), typeof(Animator));
        NetworkedDoor door = Trigger<NetworkedDoor>(trigger =>
        {
            trigger.DoorEnvironmentCollision = wall.GetComponent<Collider2D>();
            trigger.DoorAnimator = wall.GetComponent<Animator>();
        });
        EngineLoop.RunFrame();

        Contact(door.gameObject, "OnTriggerEnter2D", player.GetComponent<Collider2D>());
        Contact(door.gameObject, "OnTriggerEnter2D", enemy.GetComponent<Collider2D>());
        Assert.False(wall.GetComponent<Collider2D>().enabled);

        Contact(door.gameObject, "OnTriggerExit2D", player.GetComponent<Collider2D>());
        Assert.False(wall.GetComponent<Collider2D>().enabled);
        Contact(door.gameObject, "OnTriggerExit2D", enemy.GetComponent<Collider2D>());
        Assert.True(wall.GetComponent<Collider2D>().enabled);
    }
}
