/*
 * Checks in-game systems by building each object the way a level places it and driving it through
 * the engine loop in an offline room. The systems covered are turrets, levers and vents, the game
 * camera's volumes, spectating and shake, off-screen indicators, notification stacks, and the
 * HUD's player cards. Helper builders create their objects inactive, wire private fields by
 * reflection, then activate them so the components start fully configured. Each test spawns the
 * local player's character, makes contact with trigger zones directly, and runs a set number of
 * frames before asserting. Camera tests run about 200 frames first so smoothing settles on its
 * target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

/// <summary>
/// Turrets and vents, the game camera's volumes, spectating and shake, and the
/// HUD's player cards, each run from its component's own entry in an offline room.
/// </summary>
public class HudCameraInteractionTests : GameTest
{
    /// <summary>
    /// The shared setup runs once per test: each test gets a fresh instance with its own room.
    /// </summary>
    public HudCameraInteractionTests(ITestOutputHelper output)
        : base(output)
    {
        // The game's references, as the start program registers them: the room needs the game manager
        // and the local player prefabs.
        GameObject localPlayer = LocalPlayerAssets(out _);
        // The input and loadout components go on the local player prefab before the room is
        // opened, so the player object created from it has them.
        localPlayer.AddComponent<PlayerInputComponent>();
        localPlayer.AddComponent<PlayerLoadoutManager>();
        FullDamageSettings(ScriptableObject.CreateInstance<ZENMERENGlobalSettings>());
        // Creates the scene object holding the input manager, which the player input component
        // reads from.
        new GameObject("Rewired").AddComponent<Rewired.InputManager>();
        CanvasWithSafeArea();
        OfflineRoom("hud");
        // One frame lets the room's objects finish starting before a test spawns anything.
        EngineLoop.RunFrame();
    }

    public override void Dispose()
    {
        // The shake test changes this global slider, so it is put back to its default before the
        // next test.
        Options.SetSliderValue(SliderOptions.CameraShakeIntensity, Options.GetDefault(SliderOptions.CameraShakeIntensity));
        base.Dispose();
    }

    // The player character prefab: body, physics, movement, aiming, health with a hit zone, weapons and
    // rage, with its Spine skeleton and Animator on a child.
    private static GameObject CharacterPrefab()
    {
        GameObject go = Prefab("PlayerCharacter");
        // The view's asset reference matches the key the prefab is registered under at the end of
        // this method.
        go.AddComponent<PhotonView>().AssetReferenceGuid = "PlayerCharacter";
        go.AddComponent<CoreEntity>().EntityTeam = EntityTeam.ET_TEAM_1_Players;
        go.AddComponent<Rigidbody2D>();
        go.AddComponent<CapsuleCollider2D>();
        // The skeleton child carries the Animator and the animation event handler that the
        // animation component works through.
        GameObject skeleton = new GameObject("Skeleton", typeof(Animator), typeof(AnimationEventHandlerComponent));
        RuntimeAnimatorController controller = new RuntimeAnimatorController();
        // The controller's clip list is filled by reflection with a single idle clip named as the
        // game expects.
        SetField(controller, "clips", new List<AnimationClip> { new AnimationClip { name = "PlaceHolder_Idle" } });
        skeleton.GetComponent<Animator>().runtimeAnimatorController = controller;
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
        // Registered under the same key as the view's asset reference, so spawning by that
        // reference resolves to this prefab.
        UnityEngine.AddressableAssets.AddressablesStandIn.Register("PlayerCharacter", go);
        return go;
    }

    // The level spawns the character of the local player who joined with the room, as the campaign
    // level manager does, with the level's game camera.
    private static CoreEntity SpawnPlayer(Vector2 position, params Weapon[] loadout)
    {
        // Builds a new prefab for each spawn and passes the loadout weapons through to the shared
        // spawner.
        return SpawnPlayer(CharacterPrefab(), position, loadout);
    }

    // Presses a button for a frame and lets it go, as a player taps it.
    private static void Tap(CoreEntity character, int action)
    {
        // The button is held across two frames and released across two more, so the press and the
        // release each get a full update before the caller asserts.
        Input(character).SetButton(action, true);
        EngineLoop.RunFrames(2);
        Input(character).SetButton(action, false);
        EngineLoop.RunFrames(2);
    }

    // A turret as placed in a level: a networked entity that aims and fires, with the interaction zone
    // whose FSM hands the turret to the player who uses it and takes it back when released.
    private static TurretWeaponComponent Turret(Vector2 position, Vector2 seat)
    {
        GameObject go = new GameObject("Turret", typeof(PhotonView), typeof(BoxCollider2D));
        // Kept inactive while being built, so the components' startup code runs only after the
        // FSM, the seat and the view are all set.
        go.SetActive(false);
        go.transform.position = position;
        // A fixed view ID for the networked turret; the lever uses a different one.
        go.GetComponent<PhotonView>().ViewID = 11;
        go.AddComponent<CoreEntity>().EntityTeam = EntityTeam.ET_TEAM_1_Players;
        go.AddComponent<AimingComponent>();
        go.AddComponent<WeaponManagerComponent>();
        TurretWeaponComponent turret = go.AddComponent<TurretWeaponComponent>();
        // The seat offset is relative to the turret and mirrored by its facing: with the turret at
        // x 4 and offset -1, facing right puts the seat at 3 and facing left at 5.
        SetField(turret, "_controlPosition", seat);
        InteractableComponent seatZone = go.AddComponent<InteractableComponent>();
        seatZone.RequireAll = false;
        seatZone.LocalOnly = true;
        PlayMakerFSM fsm = go.AddComponent<PlayMakerFSM>();
        // The "User" variable carries the interacting player from the trigger action into the
        // control action.
        fsm.Fsm.Variables.GameObjectVariables = new[] { new FsmGameObject { Name = "User" } };
        // Two states form a loop: Wait fires USED when an interaction completes and moves to
        // Control; Control fires RELEASED when the turret is let go and returns to Wait.
        fsm.Fsm.States = new[]
        {
            State(fsm.Fsm, "Wait", "USED", "Control", new InteractTriggerAction { Interactor = new FsmGameObject { Name = "User", UseVariable = true }, InteractionCompleteEvent = new FsmEvent("USED") }),
            State(fsm.Fsm, "Control", "RELEASED", "Wait", new ControlTurretAction { CoreEntity = new FsmOwnerDefault { OwnerOption = OwnerDefaultOption.SpecifyGameObject, GameObject = new FsmGameObject { Name = "User", UseVariable = true } }, Turret = new FsmGameObject { Value = go }, OnTurretReleased = new FsmEvent("RELEASED") }),
        };
        fsm.Fsm.StartState = "Wait";
        go.SetActive(true);
        return turret;
    }

    // The seat is one unit behind the turret, mirrored to the side it faces.
    [Theory]
    [InlineData(1f, 3f)]
    [InlineData(-1f, 5f)]
    public void InteractingAtTheTurretSeatsAndFreezesThePlayerThereAndInteractingAgainReleasesIt(float facing, float seatX)
    {
        CoreEntity player = SpawnPlayer(Vector2.zero);
        TurretWeaponComponent turret = Turret(new Vector2(4f, 0f), new Vector2(-1f, 0f));
        EngineLoop.RunFrame();
        // Aims the turret ten units to one side, which sets the facing that decides where the seat
        // is mirrored.
        turret.GetComponent<AimingComponent>().AimAtTarget(new Vector2(4f + facing * 10f, 0f), 0);
        // Entering the turret's trigger is simulated by calling the handler directly with the
        // player's collider.
        Contact(turret.gameObject, "OnTriggerEnter2D", player.GetComponent<Collider2D>());

        Tap(player, (int)RewiredConsts.Action.Interact);

        Assert.Same(turret, player.CharacterWeaponManagerComponent.CurrentTurret);
        Assert.Same(player.CharacterWeaponManagerComponent, turret.CurrentController);
        // The player starts at the origin and is moved straight onto the seat, at x 3 or 5
        // depending on facing.
        Assert.Equal(new Vector3(seatX, 0f, 0f), player.transform.position);
        EngineLoop.RunFrames(10);
        // Ten more frames leave the position unchanged, which shows the player is held in place
        // while controlling the turret.
        Assert.Equal(new Vector3(seatX, 0f, 0f), player.transform.position);

        Tap(player, (int)RewiredConsts.Action.Interact);

        Assert.Null(turret.CurrentController);
        // Unity's bool conversion is false for a null or destroyed object, so this checks that no
        // turret is held.
        Assert.False(player.CharacterWeaponManagerComponent.CurrentTurret);
        Assert.False(player.PhysicsComponent.Frozen);
        // After the release the FSM is back in Wait, ready for the next user.
        Assert.Equal("Wait", turret.GetComponent<PlayMakerFSM>().ActiveStateName);
    }

    // A camera volume as placed in the level: a trigger zone for local players.
    private static T Volume<T>(Vector2 position, Action<T> settings) where T : CameraVolume
    {
        GameObject go = new GameObject(typeof(T).Name, typeof(BoxCollider2D));
        // Built inactive so the settings callback configures the volume before it starts.
        go.SetActive(false);
        go.transform.position = position;
        T volume = go.AddComponent<T>();
        volume.RequireAll = false;
        volume.LocalOnly = true;
        settings(volume);
        go.SetActive(true);
        return volume;
    }

    [Fact]
    public void ConstraintVolumeHoldsTheCameraInsideItsBoundsWhileThePlayerIsInIt()
    {
        // The player stands at x 20, outside the volume's bounds.
        CoreEntity player = SpawnPlayer(new Vector2(20f, 5f));
        CameraConstraintsVolume volume = Volume<CameraConstraintsVolume>(new Vector2(0f, 5f), zone =>
        {
            zone.Constraint.ConstraintDirection = Direction.ED_Right;
            zone.Constraint.Bounds = new Bounds(Vector3.zero, new Vector3(30f, 30f, 0f));
        });
        EngineLoop.RunFrame();

        Contact(volume.gameObject, "OnTriggerEnter2D", player.GetComponent<Collider2D>());
        EngineLoop.RunFrames(200);
        // The 30 unit bounds around x 0 reach x 15, so the smoothed camera bounds end there, short
        // of the player at 20.
        Assert.Equal(15f, GameCamera.SmoothedCameraBounds.max.x, 1);
        // The player at x 20 lies outside the held camera bounds, which shows the volume overrides
        // following.
        Assert.False(GameCamera.IsWithinCameraBounds(player.transform.position));

        Contact(volume.gameObject, "OnTriggerExit2D", player.GetComponent<Collider2D>());
        EngineLoop.RunFrames(200);
        // After leaving the volume the camera returns to following the player's x, to the nearest
        // unit.
        Assert.Equal(player.transform.position.x, GameCamera.MainCamera.transform.position.x, 0);
    }

    [Fact]
    public void FixedBoundVolumeCentresTheCameraOnItsBoundsInsteadOfThePlayer()
    {
        CoreEntity player = SpawnPlayer(new Vector2(20f, 5f));
        // The bounds are given relative to the volume's position: centre (0, 2) plus position
        // (-10, 5) gives a world centre of (-10, 7).
        CameraFixedBoundVolume volume = Volume<CameraFixedBoundVolume>(new Vector2(-10f, 5f), zone => zone.Bounds = new Bounds(new Vector3(0f, 2f, 0f), new Vector3(30f, 16f, 0f)));
        EngineLoop.RunFrame();

        Contact(volume.gameObject, "OnTriggerEnter2D", player.GetComponent<Collider2D>());
        EngineLoop.RunFrames(300);

        Assert.Equal(-10f, GameCamera.MainCamera.transform.position.x, 1);
        // The camera sits at the bounds' world centre (-10, 7), not at the player at (20, 5).
        Assert.Equal(7f, GameCamera.MainCamera.transform.position.y, 1);
        // The 30 units wide bounds fill the screen's width.
        Assert.Equal(15f / GameCamera.MainCamera.aspect, GameCamera.MainCamera.orthographicSize, 1);
    }

    // A card slot of the HUD's player information bar, holding the health, shield and rage bars that
    // show the linked player's character.
    private static PlayerInformationCard Card(Transform layout)
    {
        GameObject go = new GameObject("PlayerCard");
        go.SetActive(false);
        go.transform.SetParent(layout);
        PlayerInformationCard card = go.AddComponent<PlayerInformationCard>();
        // The card instantiates this prefab for messages, as the message card test shows.
        SetField(card, "_playerCharacterInformationPrefab", Prefab("InfoCardMessage"));
        // Each bar child is wired to its image field by reflection, because those fields are
        // private.
        HealthVisualization health = Hud<HealthVisualization>(go);
        SetField(health, "_healthBar", SlowBar(health.gameObject));
        RageVisualizer rage = Hud<RageVisualizer>(go);
        SetField(rage, "_rageBar", SlowBar(rage.gameObject));
        EnergyShieldBar shield = Hud<EnergyShieldBar>(go);
        SetField(shield, "_shieldImage", Hud<Image>(shield.gameObject));
        Hud<WeaponUIIndicatorHandler>(go);
        go.SetActive(true);
        return card;
    }

    private static T Hud<T>(GameObject parent) where T : Component
    {
        GameObject go = new GameObject(typeof(T).Name);
        go.transform.SetParent(parent.transform);
        return go.AddComponent<T>();
    }

    // The three overlaid bars of a slowly filling bar.
    private static SlowFillingSlicedImage SlowBar(GameObject parent)
    {
        SlowFillingSlicedImage image = Hud<SlowFillingSlicedImage>(parent);
        // The field names must match the image's private fields exactly, because each is set by
        // reflection.
        foreach (string bar in new[] { "_foreGroundBar", "_delayedGainBar", "_delayedDepletionBar" })
        {
            GameObject child = new GameObject(bar);
            child.transform.SetParent(image.transform);
            SetField(image, bar, child.AddComponent<SlicedFilledImage>());
        }
        return image;
    }

    // The level HUD's information bar, with four card slots at the top and at the bottom; returns the
    // bottom cards.
    private static PlayerInformationCard[] InformationBar()
    {
        GameObject bar = new GameObject("PlayerInformationBar");
        bar.SetActive(false);
        PlayerInformationBar component = bar.AddComponent<PlayerInformationBar>();
        // Each loop pass replaces this array, so after the second pass it holds the bottom bar's
        // cards.
        PlayerInformationCard[] cards = null;
        foreach (string field in new[] { "TopBarLayoutGroup", "BottomBarLayoutGroup" })
        {
            HorizontalLayoutGroup layout = new GameObject(field, typeof(HorizontalLayoutGroup)).GetComponent<HorizontalLayoutGroup>();
            layout.transform.SetParent(bar.transform);
            // Four slots per bar, so a card can be indexed by player index.
            cards = Enumerable.Range(0, 4).Select(_ => Card(layout.transform)).ToArray();
            SetField(component, field, layout);
        }
        bar.SetActive(true);
        return cards;
    }

    // A gun asset as the loadout holds it.
    private static RangedWeapon Gun(int hash, int clipSize)
    {
        RangedWeapon gun = ScriptableObject.CreateInstance<RangedWeapon>();
        // The name and hash are tied to the hash, so the weapon and its indicator prefab are
        // unique per gun.
        gun.name = "Gun" + hash;
        gun.Category = WeaponCategory.Shoota;
        gun.UniqueHash = hash;
        gun.ClipSize = clipSize;
        // The weapon's HUD indicator prefab: its ammo counter with the clip size.
        gun.UI_Indicator = Prefab("AmmoIndicator" + hash);
        ActiveWeaponAmmoVisualizer ammo = gun.UI_Indicator.AddComponent<ActiveWeaponAmmoVisualizer>();
        // With the clip size shown, the ammo text reads "in clip/clip size", as asserted below.
        SetField(ammo, "_showClipSize", true);
        SetField(ammo, "_ammoText", Hud<TMPro.TextMeshProUGUI>(gun.UI_Indicator));
        return gun;
    }

    [Fact]
    public void PlayerCardShowsTheHealthShieldRageAndAmmoOfThePlayersCharacter()
    {
        PlayerInformationCard[] cards = InformationBar();
        CoreEntity player = SpawnPlayer(Vector2.zero, Gun(200, 8));
        // The card at the player's index in the bottom bar is the one linked to that character.
        PlayerInformationCard card = cards[player.Owner.PlayerIndex];

        // The 40 point hit goes through the hit zone proxy; the expected 0.6 shield fill shows
        // that hit being taken by the shield.
        new DamageDescription { Damage = 40f }.Hit(player.GetComponentInChildren<HealthComponentProxy>(), (CoreEntity)null);
        // Health changed directly by -30, so the health bar is expected at 0.7.
        player.HealthComponent.ChangeHealth(-30f);
        // A quarter of the maximum rage gives the 0.25 rage fill.
        player.WaaaghComponent.ChangeRage(player.WaaaghComponent.MaxRage / 4f);
        // Removing 3 rounds from a clip of 8 leaves the "5/8" text.
        player.WeaponManagerComponent.DefaultActiveWeapon.ChangeAmmoInClip(-3);
        EngineLoop.RunFrame();

        Assert.Same(player, card.GetComponentInChildren<HealthVisualization>().Owner);
        Assert.Equal(0.7f, card.GetComponentInChildren<HealthVisualization>().GetComponentInChildren<SlowFillingSlicedImage>().FillAmount, 3);
        Assert.Equal(0.6f, card.GetComponentInChildren<EnergyShieldBar>().GetComponentInChildren<Image>().fillAmount, 3);
        Assert.Equal(0.25f, card.GetComponentInChildren<RageVisualizer>().GetComponentInChildren<SlowFillingSlicedImage>().FillAmount, 3);
        Assert.Equal("5/8", card.GetComponentInChildren<ActiveWeaponAmmoVisualizer>().GetComponentInChildren<TMPro.TMP_Text>().text);
    }

    [Fact]
    public void TheControllersDeathReleasesTheTurretAndTheFsmWaitsForTheNextUser()
    {
        CoreEntity player = SpawnPlayer(Vector2.zero);
        TurretWeaponComponent turret = Turret(new Vector2(4f, 0f), new Vector2(-1f, 0f));
        EngineLoop.RunFrame();
        Contact(turret.gameObject, "OnTriggerEnter2D", player.GetComponent<Collider2D>());
        Tap(player, (int)RewiredConsts.Action.Interact);
        Assert.Same(turret, player.CharacterWeaponManagerComponent.CurrentTurret);

        // A 1000 point hit is enough to kill the controlling player.
        new DamageDescription { Damage = 1000f }.Hit(player.GetComponentInChildren<HealthComponentProxy>(), (CoreEntity)null);
        EngineLoop.RunFrames(2);

        // The controller's death releases the turret, clears its claim and returns the FSM to Wait
        // without a second interact.
        Assert.Null(turret.CurrentController);
        Assert.Null(turret.CurrentClaim);
        Assert.Equal("Wait", turret.GetComponent<PlayMakerFSM>().ActiveStateName);
    }

    [Fact]
    public void EnteringAVentObjectWithoutAVentEntranceLeavesTheEntityWhereItIs()
    {
        CoreEntity player = SpawnPlayer(new Vector2(1f, 0f));
        PlayMakerFSM fsm = player.gameObject.AddComponent<PlayMakerFSM>();
        // The vent object is a bare GameObject with no vent entrance for the action to use.
        fsm.Fsm.States = new[] { State(fsm.Fsm, "Enter", null, null, new EnterVent { VentObject = new FsmGameObject { Value = new GameObject("NoVent") } }) };
        fsm.Fsm.StartState = "Enter";

        EngineLoop.RunFrame();

        // The player stays at x 1, where it was spawned.
        Assert.Equal(1f, player.transform.position.x, 3);
        // The action finishes instead of staying active, so the state does not hang.
        Assert.True(fsm.Fsm.ActiveState.Actions[0].Finished);
    }

    [Theory]
    [InlineData(0)]
    [InlineData(10)]
    public void ScreenShakeMovesTheCameraByTheOptionsStrength(int strength)
    {
        // Shake strength is read from this slider; 0 should give no movement.
        Options.SetSliderValue(SliderOptions.CameraShakeIntensity, strength);
        SpawnPlayer(new Vector2(20f, 5f));
        // The camera settles on the player first, so any later offset comes from the shake alone.
        EngineLoop.RunFrames(200);

        GameCamera.Shake(1f, 2f, 0f, 0f);
        float largest = 0f;
        // Ten frames are sampled and the largest offset kept, because the shake varies from frame
        // to frame.
        for (int frame = 0; frame < 10; frame++)
        {
            EngineLoop.RunFrame();
            // The shake goes on the transform only, away from the smoothed camera position.
            largest = Math.Max(largest, (GameCamera.MainCamera.transform.position - GameCamera.SmoothedCameraBounds.center).magnitude);
        }

        // The offset on each axis is at most intensity * intensity * strength / 10.
        Assert.InRange(largest, strength == 0 ? 0f : 0.01f, 2f * 2f * strength * 0.1f * 1.5f);
        // The 1.5 factor allows for both axes: with intensity 2 and strength 10 each axis moves at
        // most 4 units, and the combined length is at most about 5.66, inside the bound of 6. The
        // test also expects the requested intensity to stay the current one.
        Assert.Equal(2f, GameCamera.CurrentScreenShakeIntensity);
    }

    [Fact]
    public void SpectatingCameraFollowsTheSpectatedCharacterUntilSpectatingStops()
    {
        CoreEntity player = SpawnPlayer(new Vector2(20f, 5f));
        // A bare entity with no character parts serves as the spectated teammate, thirty units
        // left.
        GameObject other = new GameObject("Teammate");
        other.transform.position = new Vector2(-30f, 5f);
        CoreEntity teammate = other.AddComponent<CoreEntity>();
        EngineLoop.RunFrames(200);

        GameCamera.Instance.StartSpectating(teammate);
        EngineLoop.RunFrames(200);
        // The camera has moved to the teammate's x of -30, away from the player at 20.
        Assert.Equal(-30f, GameCamera.MainCamera.transform.position.x, 0);

        GameCamera.Instance.StopSpectating();
        EngineLoop.RunFrames(200);
        Assert.Equal(player.transform.position.x, GameCamera.MainCamera.transform.position.x, 0);
    }

    [Fact]
    public void OffScreenIndicatorAppearsAfterItsDelayOnlyWhileTheTargetIsOffScreen()
    {
        CoreEntity player = SpawnPlayer(new Vector2(20f, 5f));
        EngineLoop.RunFrames(200);
        GameObject target = new GameObject("Objective");
        target.transform.position = new Vector2(-40f, 5f);
        GameObject go = new GameObject("OffScreenIndicator");
        go.SetActive(false);
        go.transform.SetParent(target.transform, false);
        OffScreenIndicator indicator = go.AddComponent<OffScreenIndicator>();
        Image arrow = go.AddComponent<Image>();
        SetField(indicator, "_indicator", arrow);
        // The arrow should stay hidden for half a second after the target goes off screen.
        SetField(indicator, "_timeBeforeVisible", 0.5f);
        go.SetActive(true);

        // Frame counts are derived from the frame time: 0.4 seconds is before the 0.5 second
        // delay, and a further 0.2 seconds takes it past.
        EngineLoop.RunFrames((int)(0.4f / Time.deltaTime));
        Assert.False(arrow.enabled);
        EngineLoop.RunFrames((int)(0.2f / Time.deltaTime));
        Assert.True(arrow.enabled);
        // The arrow's down axis points at the target, left of the camera.
        Assert.True(go.transform.up.x > 0.5f, go.transform.up.ToString());

        // Moving the target onto the player puts it on screen, and the arrow hides within a frame.
        target.transform.position = player.transform.position;
        EngineLoop.RunFrame();
        Assert.False(arrow.enabled);
    }

    [Fact]
    public void NotificationsGoToTheStackOfTheirIdAndASecondStackOfThatIdIsRemoved()
    {
        NotificationStack first = NotificationStackOn("Corner");
        // Both stacks share the id "Corner"; the second one is expected to be removed.
        NotificationStack second = NotificationStackOn("Corner");
        EngineLoop.RunFrame();
        GameObject prefab = Prefab("Notification");
        CornerNotification notification = prefab.AddComponent<CornerNotification>();

        CornerNotification shown = NotificationStackManager.AddNotification("Corner", notification);

        Assert.Same(first.GetComponent<VerticalLayoutGroup>().transform, shown.transform.parent);
        // A destroyed Unity object is not reference-null, so Unity's overloaded == is used instead
        // of Assert.Null.
        Assert.True(second == null);
        // An id with no stack returns null instead of placing the notification.
        Assert.Null(NotificationStackManager.AddNotification("Elsewhere", notification));
    }

    [Fact]
    public void InformationCardShowsTheLatestMessageAndTheEarlierOneWhenTheLatestSourceClearsIt()
    {
        PlayerInformationCard[] cards = InformationBar();
        CoreEntity player = SpawnPlayer(Vector2.zero);
        GameObject messageCard = Prefab("MessageCard");
        messageCard.AddComponent<Animator>();
        SetField(messageCard.AddComponent<PlayerInfoCardMessage>(), "_messageLocTarget", messageCard.AddComponent<I2.Loc.Localize>());
        GameObject tutorial = new GameObject("TutorialZone");
        GameObject respawn = new GameObject("Respawn");

        // Each message is keyed by its source object, here a tutorial zone and a respawn object.
        PlayerInformationBar.ShowPlayerInformationCard(player.Owner, messageCard, tutorial, "Tutorial/Jump");
        PlayerInformationBar.ShowPlayerInformationCard(player.Owner, messageCard, respawn, "Respawn/Wait");
        PlayerInfoCardMessage shown = cards[player.Owner.PlayerIndex].GetComponentInChildren<PlayerInfoCardMessage>();
        // The later message replaces the earlier one on the same card.
        Assert.Equal("Respawn/Wait", shown.GetComponent<I2.Loc.Localize>().Term);

        PlayerInformationBar.ClearPlayerInformationCard(player.Owner, respawn);
        // Clearing the latest source brings back the earlier message, and the card stays shown at
        // animation speed 1.
        Assert.Equal("Tutorial/Jump", shown.GetComponent<I2.Loc.Localize>().Term);
        Assert.Equal(1f, shown.GetComponent<Animator>().GetFloat("AnimationSpeed"));

        // With no source left, the animation speed of -1 plays the card's show animation in
        // reverse.
        PlayerInformationBar.ClearPlayerInformationCard(player.Owner, tutorial);
        // The card slides back out.
        Assert.Equal(-1f, shown.GetComponent<Animator>().GetFloat("AnimationSpeed"));
    }

    [Fact]
    public void LeavingTheZoneWhileHoldingInteractStopsTheInteractionAndFreesTheInteractor()
    {
        CoreEntity player = SpawnPlayer(Vector2.zero);
        GameObject go = new GameObject("Lever", typeof(PhotonView), typeof(BoxCollider2D));
        go.SetActive(false);
        go.GetComponent<PhotonView>().ViewID = 12;
        InteractableComponent lever = go.AddComponent<InteractableComponent>();
        lever.RequireAll = false;
        lever.LocalOnly = true;
        // The interaction completes only after the button has been held for one second.
        lever.TimeToHoldUntillTriggered = 1f;
        go.SetActive(true);
        List<string> events = new List<string>();
        // Recording the events lets the test check their order and that completion never fires.
        lever.InteractionStartedEvent += _ => events.Add("started");
        lever.InteractionStoppedEvent += _ => events.Add("stopped");
        lever.InteractionCompleteEvent += _ => events.Add("completed");
        EngineLoop.RunFrame();
        Contact(go, "OnTriggerEnter2D", player.GetComponent<Collider2D>());
        Input(player).SetButton((int)RewiredConsts.Action.Interact, true);
        EngineLoop.RunFrames(10);
        // While the interaction is held, weapon swapping is locked.
        Assert.True(player.CharacterWeaponManagerComponent.LockWeaponSwap);

        Contact(go, "OnTriggerExit2D", player.GetComponent<Collider2D>());
        // Running 1.5 seconds, past the one second hold time, shows that leaving the zone stopped
        // the interaction before it could complete.
        EngineLoop.RunFrames((int)(1.5f / Time.deltaTime));

        Assert.Equal(new[] { "started", "stopped" }, events);
        Assert.Equal(0f, lever.Progress);
        // Stopping the interaction resets its progress to 0 and unlocks weapon swapping.
        Assert.False(player.CharacterWeaponManagerComponent.LockWeaponSwap);
    }

    [Fact]
    public void HeatIndicatorOfTheOverheatingWeaponShowsItsHeatAgainstTheLimit()
    {
        PlayerInformationCard[] cards = InformationBar();
        RangedWeapon gun = Gun(400, 10);
        // With an infinite clip the indicator shows heat and not ammo, so the ammo counter is
        // removed from the prefab.
        gun.InfiniteClipSize = true;
        Overheat overheat = ScriptableObject.CreateInstance<Overheat>();
        overheat.OverheatLimit = 10;
        // Zero cooldown keeps the heat at the set value across the frame.
        overheat.CooldownSpeed = 0f;
        gun.AppliedWeaponMods.Add(overheat);
        UnityEngine.Object.DestroyImmediate(gun.UI_Indicator.GetComponent<ActiveWeaponAmmoVisualizer>());
        HeatIndicator indicator = gun.UI_Indicator.AddComponent<HeatIndicator>();
        indicator.HeatText = gun.UI_Indicator.GetComponentInChildren<TMPro.TextMeshProUGUI>();
        indicator.OverheatArrowIndicator = new GameObject("Arrow").transform;
        indicator.OverheatArrowIndicator.SetParent(gun.UI_Indicator.transform);
        indicator.MaxRotation = 90f;
        CoreEntity player = SpawnPlayer(Vector2.zero, gun);

        // Heat 5 against a limit of 10 is half of the limit, so the arrow turns half of 90
        // degrees, to 45, and the text reads "5".
        player.WeaponManagerComponent.DefaultActiveWeapon.GetActiveMod<Overheat>().Heat = 5f;
        EngineLoop.RunFrame();

        HeatIndicator shown = cards[player.Owner.PlayerIndex].GetComponentInChildren<HeatIndicator>();
        Assert.Equal("5", shown.HeatText.text);
        Assert.Equal(45f, shown.OverheatArrowIndicator.localRotation.eulerAngles.z, 1);
    }

    [Fact]
    public void PlayerIndicatorOfTheFirstPlayerShowsThatPlayersName()
    {
        GameObject go = Inactive("PlayerIndicator");
        TMPro.TMP_Text label = Child(go, "Name").AddComponent<TMPro.TextMeshProUGUI>();
        SetField(go.AddComponent<PlayerIndicator>(), "_playerIndex", 0);
        go.SetActive(true);
        EngineLoop.RunFrame();

        // Unity's bool conversion is true only while the object exists, so the indicator for
        // player 0 is not removed.
        Assert.True(go);
        // Index 0 makes the label show the first player's name from the game manager.
        Assert.Equal(GameManager.Players[0].PlayerName, label.text);
    }

    [Fact]
    public void AGlyphLookedUpByTheDirectionalPadElementNameShowsThatDirection()
    {
        InputGlyphCollection.GenericSpriteCollection glyphs = new InputGlyphCollection.GenericSpriteCollection { sprite_DpadLeft = new Sprite(), sprite_DpadRight = new Sprite() };

        // The lookup by element name returns the matching directional sprite field, checked for
        // both left and right.
        Assert.Same(glyphs.sprite_DpadLeft, glyphs.GetSprite("D-Pad Left"));
        Assert.Same(glyphs.sprite_DpadRight, glyphs.GetSprite("D-Pad Right"));
    }
}
