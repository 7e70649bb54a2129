/*
 * Drives the game's own level, lobby, checkpoint, pause and versus components frame by frame, then
 * asserts on the active scene, the room, the profile and the match results they leave behind. The
 * constructor registers the shared assets. Each test then adds its levels with AddLevel and any
 * scene contents with SceneHolds, calls Boot to run the real start-up into the main menu, and
 * usually creates a room before loading a level. SceneHolds handlers rebuild a scene's objects on
 * each load of that scene name. Dispose unhooks them and empties the Addressables registry,
 * because both are static and would otherwise reach later tests.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Photon.Pun;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Level loading, campaign select/start, lobby, campaign run and completion, checkpoints, pause,
/// versus matches and versus settings, run through the game's own classes on the engine stand-in.
/// </summary>
public class LevelsAndMatchesTests : GameTest
{
    /// <summary>
    /// Main menu scene name. The constructor hands it to the level collection, and Boot, the
    /// thank-you test and the low-gravity test all expect it to be the active scene after returning
    /// to the menu.
    /// </summary>
    private const string MainMenu = "MainMenu";

    private readonly GlobalReferences _globals;
    /// <summary>
    /// AddLevel appends to this collection's campaign or versus list, so the order of AddLevel
    /// calls decides which level sits at CampaignLevels[0], CampaignLevels[1] and VersusLevels[0]
    /// in the tests.
    /// </summary>
    private readonly LevelCollection _levels;
    /// <summary>
    /// RegisterVersusAssets writes the weapon list into this asset. The versus tests read
    /// ZENMERENGlobalSettings.AllWeapons[0] and [1] as Shoota and BigShoota, which is the order
    /// written there.
    /// </summary>
    private readonly ZENMERENGlobalSettings _globalSettings;
    /// <summary>
    /// Every sceneLoaded handler added by SceneHolds is kept here so Dispose can remove it.
    /// SceneManager.sceneLoaded is a static event, so a handler left attached would keep building
    /// objects into scenes that later tests load under the same name.
    /// </summary>
    private readonly List<UnityEngine.Events.UnityAction<Scene, LoadSceneMode>> _sceneContents = new List<UnityEngine.Events.UnityAction<Scene, LoadSceneMode>>();

    public LevelsAndMatchesTests()
    {
        // Start-up begins from a scene named Init. Boot then waits until the main menu has
        // replaced it as the active scene.
        SceneManagerStandIn.NameActiveScene("Init");
        // Offline mode is cleared first. The level-button and start-input tests assert it is true
        // afterwards, which shows those paths switched it on themselves.
        PhotonNetwork.OfflineMode = false;

        // As the start program registers them: ManagerReferences from Resources, the rest through Addressables (whose
        // registry outlives an engine reset, so it starts empty here); this file's own GlobalReferences and LevelCollection
        // take their keys.
        AddressablesStandIn.Clear();
        Program.RegisterAssets();
        _globals = ScriptableObject.CreateInstance<GlobalReferences>();
        AddressablesStandIn.Register("GlobalReferences", _globals);
        _levels = ScriptableObject.CreateInstance<LevelCollection>();
        // The private field is set by reflection. Boot expects to end in this scene, and
        // ReturnToMainMenu is expected to bring the game back to it.
        SetField(_levels, "_mainMenuScene", new SceneReference(MainMenu));
        AddressablesStandIn.Register("LevelCollection", _levels);

        _globalSettings = ScriptableObject.CreateInstance<ZENMERENGlobalSettings>();
        SetField(_globalSettings, "_defaultCampaignCanvasExtension", Prefab("CampaignCanvasExtension"));
        AddressablesStandIn.Register("ZENMERENGlobalSettings", _globalSettings);

        RoomAssets(_globals, "Player").AddComponent<PlayerLoadoutManager>();
        GameObject camera = Prefab("GameCamera");
        camera.AddComponent<Camera>();
        // The Camera and the GameCamera sit on the same prefab object, and the reference stored is
        // the GameCamera component.
        SetField(_globals, "_gameCameraPrefab", camera.AddComponent<GameCamera>());
        SetField(_globals, "_defaultMessageBoxPrefab", MessageBoxWithButtons(10));
        // Each clan is described with a ClanName equal to its enum name. The timed-match test
        // depends on this, since it expects the celebrate window title to read winner.ToString().
        CharacterClanDescriptionDictionary clans = new CharacterClanDescriptionDictionary();
        foreach (CharacterClanId clan in new[] { CharacterClanId.Clan_BadMoons, CharacterClanId.Clan_Goffs, CharacterClanId.Clan_DeathSkullz, CharacterClanId.Clan_EvilSunz })
            clans[clan] = new ClanDescription { ClanName = clan.ToString() };
        SetField(_globals, "_characterClanDescriptions", clans);
        SetField(_globals, "_inputManagerPrefab", Prefab("InputManager").AddComponent<Rewired.InputManager>());
    }

    public override void Dispose()
    {
        // These handlers are removed before base.Dispose, so no scene builder from this test
        // survives into the next test's scene loads.
        foreach (UnityEngine.Events.UnityAction<Scene, LoadSceneMode> build in _sceneContents)
            SceneManager.sceneLoaded -= build;
        // The registry is emptied again here as well as at construction, so keys registered by
        // this test are not found by the next one.
        AddressablesStandIn.Clear();
        base.Dispose();
    }

    // ---------- shared ----------

    /// <summary>
    /// Boots as the start program does: the first scene's InitGame loads the loading screen, save data, input,
    /// profile and settings, and ends in the main menu.
    /// </summary>
    private void Boot()
    {
        // Static state of a fresh run: the game manager's join events (only DestroyGame unhooks them), the save data
        // and the level progress outlive an engine reset.
        GameManager.OnPlayerJoined = null;
        // Both join events are cleared so handlers left by an earlier test's game manager do not
        // fire when this test spawns players.
        GameManager.OnPlayerLeft = null;
        // Saved values are wiped, so a checkpoint id saved by an earlier test cannot reach this
        // one through SaveData.
        SaveData.DeleteAll();
        // LevelProgress is a static property, replaced through reflection with an empty
        // collection. Completion or unlock state recorded by an earlier test therefore does not
        // carry over.
        typeof(ProfileManager).GetProperty("LevelProgress").SetValue(null, new ProfileManager.LevelProgressCollection());

        // The loading screen is the start program's.
        InitGame boot = new GameObject("InitGame").AddComponent<InitGame>();
        // The loading screen reference and its info object are given to the InitGame component
        // before its first frame runs.
        SetField(boot, "LoadingScreenReference", new AssetReferenceGameObject("LoadingScreen"));
        SetField(boot, "_loadingScreenInfo", new GameObject("LoadingScreenInfo"));
        // boot == null uses Unity's object equality, which is true once the InitGame object has
        // been destroyed. The wait ends only when start-up has removed that object and the main
        // menu window is on top.
        RunUntil(() => boot == null && UIWindow.GetTopLevelWindow() is MainMenuUIWindow);
        Assert.Equal(MainMenu, SceneManager.GetActiveScene().name);
    }

    /// <summary>A level of the collection whose scene loads by its own name.</summary>
    private LevelDescription AddLevel(string id, bool versus = false)
    {
        // DevOnly is set to false explicitly. The thank-you test later flips it on L2 to check
        // that a dev-only level after the last one does not count as a next level.
        LevelDescription level = new LevelDescription { UniqueID = id, Scene = new SceneReference(id), DevOnly = false };
        // The scene key and the scene name are both the id, so SceneReference(id) loads a scene
        // named id. That is the name tests compare with SceneManager.GetActiveScene().name.
        AddressablesStandIn.RegisterScene(id, id);
        // The field name is chosen by the versus flag. Campaign and versus lists are filled
        // independently, so index 0 of each is the first level added of that kind.
        GetField<List<LevelDescription>>(_levels, versus ? "_versusLevels" : "_campaignLevels").Add(level);
        return level;
    }

    /// <summary>A room of these tests: campaign or versus, without hot join.</summary>
    private static void CreateRoom(bool offline, bool versus = false)
    {
        CreateRoom(offline, new ZENMERENRoomProperties(versus, false, ""));
    }

    // ---------- 1. level loading ----------

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void LoadLevel_InOfflineRoomAndOnOnlineHost_MakesTheLevelTheActiveScene(bool offline)
    {
        // The test expects the level to be active for both an offline room and an online host. It
        // also expects ActiveScene to be the very same SceneReference object, the loading flag
        // cleared and the loading screen hidden.
        LevelDescription level = AddLevel("L1");
        Boot();
        CreateRoom(offline);

        LoadAndWait(level);
        EngineLoop.RunFrames(2);

        Assert.Equal("L1", SceneManager.GetActiveScene().name);
        Assert.Same(level.Scene, GGWPUNLevelLoadManager.ActiveScene);
        Assert.False(GGWPUNLevelLoadManager.LoadingLevel);
        Assert.False(LoadingScreen.IsVisible);
        if (!offline)
        {
            // The host marks the match as playing and keeps the room closed, as the room allows no hot join.
            Assert.Equal("Playing", GGWPUNRoomManager.GetCustomProperty<string>("C6"));
            // The room properties from CreateRoom disable hot join, and the test expects the host
            // to have kept the room closed after the load.
            Assert.False(PhotonNetwork.CurrentRoom.IsOpen);
        }
    }

    [Fact]
    public void LoadLevelEvent_ReceivedInAnOnlineRoom_LoadsTheLevelItNames()
    {
        AddLevel("L1");
        Boot();
        CreateRoom(false);

        // As Photon hands a client the host's load event.
        GGWPUNLevelLoadManager.Init().OnEvent(new ExitGames.Client.Photon.EventData { Code = 1, CustomData = new object[] { "L1" } });
        // The event carries code 1 and the level's unique id as its only custom data entry. The
        // test then expects L1 to load with the scene asset GUID equal to the id AddLevel gave its
        // SceneReference.
        RunUntil(() => SceneManager.GetActiveScene().name == "L1" && !GGWPUNLevelLoadManager.LoadingLevel);

        Assert.Equal("L1", GGWPUNLevelLoadManager.ActiveScene.SceneAssetReference.AssetGUID);
    }

    [Fact]
    public void LoadLevel_WithoutALevel_LoadsNothing()
    {
        AddLevel("L1");
        Boot();
        CreateRoom(true);

        // The null is cast to LevelDescription to choose that overload. Twenty frames give any
        // load the chance to start before the test checks that the menu is still the active scene.
        GGWPUNLevelLoadManager.LoadLevel((LevelDescription)null);
        EngineLoop.RunFrames(20);

        Assert.Equal(MainMenu, SceneManager.GetActiveScene().name);
        Assert.False(GGWPUNLevelLoadManager.LoadingLevel);
    }

    // ---------- 2. campaign level select and start ----------

    private LobbyWindow LobbyPrefab()
    {
        // IsOffline is true by default here. LobbyWithButtons overrides it for online lobbies.
        LobbyWindow lobby = Prefab("OfflineCampaignLobby").AddComponent<LobbyWindow>();
        lobby.IsOffline = true;
        return lobby;
    }

    /// <summary>
    /// Builds a prefab holding both a SelectConfirmButton and a SelectLevelAndOpenLobbyButton wired
    /// to the lobby prefab and the level's scene. It returns the SelectConfirmButton of the
    /// instance, not of the prefab.
    /// </summary>
    private SelectConfirmButton LevelButton(LevelDescription level, LobbyWindow lobby, Transform parent = null)
    {
        GameObject prefab = Prefab("LevelButton");
        prefab.AddComponent<SelectConfirmButton>();
        SelectLevelAndOpenLobbyButton button = prefab.AddComponent<SelectLevelAndOpenLobbyButton>();
        SetField(button, "_lobbyWindowPrefab", lobby);
        SetField(button, "_sceneToLoad", level.Scene);
        return UnityEngine.Object.Instantiate(prefab, parent).GetComponent<SelectConfirmButton>();
    }

    [Fact]
    public void LevelButton_SelectedAndConfirmed_PicksTheLevelAndOpensTheOfflineLobby()
    {
        AddLevel("L1");
        LevelDescription second = AddLevel("L2");
        Boot();
        ProfileManager.UnlockLevel(second);
        SelectConfirmButton button = LevelButton(second, LobbyPrefab());

        // Selection is simulated with no event data. Five frames pass before the click so the
        // selection has settled.
        button.OnSelect(null);
        EngineLoop.RunFrames(5);
        button.onClick.Invoke();
        RunUntil(() => UIWindow.GetTopLevelWindow() is LobbyWindow);

        // Selecting the button is what the test expects to set the selected campaign level to L2.
        // Confirming it is expected to enter an offline room.
        Assert.Equal("L2", GameSettings.SelectedCampaignLevel.UniqueID);
        Assert.True(GGWPUNRoomManager.InRoom);
        Assert.True(PhotonNetwork.OfflineMode);
    }

    [Fact]
    public void LevelButton_OfALockedLevel_CannotBePicked()
    {
        AddLevel("L1");
        LevelDescription second = AddLevel("L2");
        Boot();
        // L2 is not unlocked here, unlike in the previous test, so its button should refuse the
        // selection.
        SelectConfirmButton button = LevelButton(second, LobbyPrefab());

        button.OnSelect(null);
        EngineLoop.RunFrames(5);
        button.onClick.Invoke();
        EngineLoop.RunFrames(5);

        // The locked button is not interactable. The selection stays on L1, and the main menu is
        // still the top window after the click.
        Assert.False(button.interactable);
        Assert.Equal("L1", GameSettings.SelectedCampaignLevel.UniqueID);
        Assert.IsType<MainMenuUIWindow>(UIWindow.GetTopLevelWindow());
    }

    [Fact]
    public void OpenSelectedLevelLobbyButton_ConfirmsTheLastSelectedLevelButton()
    {
        AddLevel("L1");
        LevelDescription second = AddLevel("L2");
        Boot();
        ProfileManager.UnlockLevel(second);
        GameObject prefab = Prefab("LevelSelect");
        // Both references point into the prefab. When the prefab is instantiated, Unity remaps
        // references inside the copied hierarchy, so the clone's Open component points at the
        // clone's own Buttons child.
        Transform buttons = Child(prefab, "Buttons").transform;
        GameObject open = Child(prefab, "Open");
        open.AddComponent<Button>();
        SetField(open.AddComponent<OpenCurrentSelectedLevelLobbyButton>(), "_selectedLevelLobbyButtonsParent", buttons);
        LobbyWindow lobby = LobbyPrefab();
        GameObject select = UnityEngine.Object.Instantiate(prefab);
        // The level button is placed under the instance's Buttons child, which is the parent the
        // Open component searches.
        SelectConfirmButton levelButton = LevelButton(second, lobby, select.transform.Find("Buttons"));
        // One frame lets the new objects run their start-up before anything is selected.
        EngineLoop.RunFrame();

        levelButton.OnSelect(null);
        EngineLoop.RunFrames(5);
        // The Open button has no level of its own. If the lobby opens with L2 selected, it
        // confirmed the last selected level button under its parent.
        select.transform.Find("Open").GetComponent<Button>().onClick.Invoke();
        RunUntil(() => UIWindow.GetTopLevelWindow() is LobbyWindow);

        Assert.Equal("L2", GameSettings.SelectedCampaignLevel.UniqueID);
    }

    [Fact]
    public void LoadAndStartLevelButton_OutsideARoom_MakesAnOfflineRoomAndLoadsTheSelectedLevel()
    {
        AddLevel("L1");
        LevelDescription second = AddLevel("L2");
        Boot();
        // L2 is selected directly, bypassing the buttons. This is the level the start button is
        // expected to load.
        GameSettings.SelectedCampaignLevel = LevelCollection.CampaignLevels[1];
        GameObject prefab = Prefab("StartButton");
        prefab.AddComponent<Button>();
        LoadAndStartLevelButton start = prefab.AddComponent<LoadAndStartLevelButton>();
        // SceneToLoad is an empty SceneReference. The test still expects L2, the selected campaign
        // level, to become active.
        start.SceneToLoad = new SceneReference();
        // The checkpoint id is set to 3 beforehand, so the later assert of -1 shows that starting
        // the level reset it.
        Checkpoint.LastActivatedCheckpointID = 3;
        Button button = UnityEngine.Object.Instantiate(prefab).GetComponent<Button>();

        button.onClick.Invoke();
        RunUntil(() => SceneManager.GetActiveScene().name == "L2" && !GGWPUNLevelLoadManager.LoadingLevel);

        Assert.True(PhotonNetwork.OfflineMode);
        Assert.True(GGWPUNRoomManager.InRoom);
        Assert.Equal(-1, Checkpoint.LastActivatedCheckpointID);
    }

    [Fact]
    public void StartGameOnInput_AButtonFromAFreeController_StartsTheFirstCampaignLevelOffline()
    {
        LevelDescription first = AddLevel("L1");
        AddLevel("L2");
        Boot();
        // The component gets one frame to initialise before any input arrives.
        new GameObject("StartOnInput").AddComponent<StartGameOnInput>();
        EngineLoop.RunFrame();

        // Rewired gives the keyboard to the first player at start.
        Rewired.Player rePlayer = Rewired.ReInput.players.GetPlayer(0);
        rePlayer.controllers.AddController(Rewired.ReInput.controllers.Keyboard, true);
        // UISubmit is held down and not released. The level loading is the only thing the wait
        // watches for.
        rePlayer.SetButton(RewiredConsts.Action.UISubmit, true);
        RunUntil(() => SceneManager.GetActiveScene().name == "L1" && !GGWPUNLevelLoadManager.LoadingLevel);

        Assert.True(PhotonNetwork.OfflineMode);
        // The current campaign level is expected to be L1, the first campaign level AddLevel
        // added.
        Assert.Equal("L1", LevelCollection.GetCurrentCampaignLevelDescription().UniqueID);
    }

    // ---------- 3. lobby ----------

    /// <summary>
    /// A lobby window prefab as the menu holds it: the manager, four player slots, the ready button (online) or the
    /// start button (offline), and the back button.
    /// </summary>
    private LobbyWindow LobbyWithButtons(bool versus, bool online)
    {
        // The versus and offline flags are set on both the window and its manager. Slots are built
        // one per player, four in all, each with an Empty child.
        LobbyWindow lobby = LobbyPrefab();
        lobby.IsVersus = versus;
        lobby.IsOffline = !online;
        LobbyManager manager = lobby.gameObject.AddComponent<LobbyManager>();
        manager.IsVersus = versus;
        List<Transform> slots = new List<Transform>();
        for (int i = 0; i < 4; i++)
        {
            GameObject slot = Child(lobby.gameObject, "Slot" + i);
            Child(slot, "Empty");
            slots.Add(slot.transform);
        }
        SetField(manager, "_lobbyPlayerParentTransforms", slots);
        GameObject template = Prefab("LobbyPlayer");
        template.AddComponent<LobbyPlayer>();
        SetField(manager, "_lobbyPlayerTemplate", template);
        // Online lobbies get a child named Ready and offline lobbies a child named Start. Press
        // finds each button by exactly these names.
        if (online)
            Child(lobby.gameObject, "Ready").AddComponent<Button>().gameObject.AddComponent<LobbyReadyButton>();
        else
            Child(lobby.gameObject, "Start").AddComponent<Button>().gameObject.AddComponent<LobbyStartGameButton>();
        Child(lobby.gameObject, "Back").AddComponent<Button>().gameObject.AddComponent<LobbyBackButton>();
        return lobby;
    }

    private LobbyWindow OpenLobby(LobbyWindow prefab)
    {
        // OpenLobby returns the instance from the window stack, not the prefab it was given.
        UIWindow.OpenWindow(prefab);
        RunUntil(() => UIWindow.GetTopLevelWindow() is LobbyWindow);
        return (LobbyWindow)UIWindow.GetTopLevelWindow();
    }

    private static void Press(LobbyWindow lobby, string button)
    {
        // Only a direct child with that exact name is found. Press expects one of the names
        // LobbyWithButtons created: Ready, Start or Back.
        lobby.transform.Find(button).GetComponent<Button>().onClick.Invoke();
    }

    [Fact]
    public void Lobby_OnlineWhenEveryPlayerIsReady_CountsDownAndLoadsTheSelectedLevel()
    {
        AddLevel("L1");
        Boot();
        CreateRoom(false);
        // This second local player joins the first one from Boot, making two players whose ready
        // states the countdown waits on.
        ZENMERENPlayer second = GameManager.SpawnLocalPlayer(true);
        LobbyWindow lobby = OpenLobby(LobbyWithButtons(false, true));
        LobbyManager manager = lobby.GetComponent<LobbyManager>();
        EngineLoop.RunFrame();

        // The button readies the keyboard player (the last local one), the other readies on its own input.
        Press(lobby, "Ready");
        EngineLoop.RunFrames(2);
        // With one of the two players ready, the countdown has not started.
        Assert.True(second.Ready);
        Assert.False(manager.CountingDown);
        ZENMERENPlayer first = GameManager.Players[0];
        first.InputComponent.OnUIReady(first);
        EngineLoop.RunFrames(2);

        Assert.True(first.Ready);
        // Once both players are ready the countdown starts. The 5000 limit gives it and the level
        // load room to finish.
        Assert.True(manager.CountingDown);
        RunUntil(() => SceneManager.GetActiveScene().name == "L1" && !GGWPUNLevelLoadManager.LoadingLevel, 5000);
    }

    [Theory]
    [InlineData(CharacterClanId.Clan_Goffs, CharacterClanId.Clan_Goffs, false)]
    [InlineData(CharacterClanId.Clan_Goffs, CharacterClanId.Clan_EvilSunz, true)]
    public void VersusLobby_StartsTheMatchOnlyWithTwoClansOrMore(CharacterClanId firstClan, CharacterClanId secondClan, bool starts)
    {
        AddLevel("V1", true);
        AddLevel("L1");
        Boot();
        // The versus flag is set before the room is created, matching the versus room properties
        // passed to CreateRoom.
        GameSettings.IsVersus = true;
        CreateRoom(true, true);
        ZENMERENPlayer second = GameManager.SpawnLocalPlayer(true);
        LobbyWindow lobby = OpenLobby(LobbyWithButtons(true, false));
        EngineLoop.RunFrame();
        // Clans are chosen after the lobby has opened and run a frame. With two clans the start is
        // expected to load V1.
        GameManager.Players[0].Loadout.SetSelectedClan(firstClan);
        second.Loadout.SetSelectedClan(secondClan);

        Press(lobby, "Start");
        // Three hundred frames pass before the check. With matching clans the press must not have
        // left the main menu scene.
        EngineLoop.RunFrames(300);

        Assert.Equal(starts ? "V1" : MainMenu, SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void LobbyBackButton_AsTheLastWindow_AsksFirstAndThenLeavesTheRoomForTheBackWindow()
    {
        AddLevel("L1");
        Boot();
        LobbyWindow prefab = LobbyWithButtons(false, false);
        UIWindow mainMenu = Prefab("MainMenuWindow").AddComponent<MainMenuUIWindow>();
        prefab.BackWindow = mainMenu;
        // A two-option box is given to the back button. The test expects the first press only to
        // ask.
        SetField(prefab.transform.Find("Back").GetComponent<LobbyBackButton>(), "_messageBoxDesc",
            new MessageBoxDescriptionTwoOptions { Title = "leave", Message = "leave", Confirm = "yes", Cancel = "no" });
        LobbyWindow lobby = OpenLobby(prefab);
        Assert.True(GGWPUNRoomManager.InRoom);

        Press(lobby, "Back");
        // While the box is open, the room is still joined.
        RunUntil(() => UIWindow.GetTopLevelWindow() is MessageBox);
        Assert.True(GGWPUNRoomManager.InRoom);
        // The first Button found under the message box is pressed. The test expects it to be the
        // option that leaves the room and returns to the back window.
        UIWindow.GetTopLevelWindow().GetComponentInChildren<Button>().onClick.Invoke();
        RunUntil(() => UIWindow.GetTopLevelWindow() is MainMenuUIWindow);

        Assert.False(GGWPUNRoomManager.InRoom);
        // Assert.False on a Unity object uses its bool conversion, which is false once the object
        // has been destroyed, so the lobby instance is gone.
        Assert.False(lobby);
    }

    // ---------- 5. campaign completion ----------

    private static void CompleteLevel(UIWindow altWindow = null)
    {
        // The PlayMaker action is built and entered directly, outside any state machine. It gets
        // an empty FsmGameObject for its extra loading-screen info, and every caller here leaves
        // altWindow null.
        new HutongGames.PlayMaker.Actions.CompleteAndLoadLevelAction
        {
            AdditionalLoadingScreenInfo = new HutongGames.PlayMaker.FsmGameObject(),
            AltWindowOnreturnToMainMenu = altWindow
        }.OnEnter();
    }

    [Fact]
    public void CompleteAndLoadLevelAction_RecordsTheDifficultyUnlocksTheNextLevelAndLoadsIt()
    {
        AddLevel("L1");
        AddLevel("L2");
        Boot();
        CreateRoom(true);
        LoadAndWait(LevelCollection.CampaignLevels[0]);
        // Hard difficulty and checkpoint 2 are set before completion. The asserts then find Hard
        // recorded for L1, L2 unlocked but not complete, L2 selected and the checkpoint id back at
        // -1.
        GameSettings.SelectedDifficulty = Difficulty.Hard;
        Checkpoint.LastActivatedCheckpointID = 2;

        CompleteLevel();
        RunUntil(() => SceneManager.GetActiveScene().name == "L2" && !GGWPUNLevelLoadManager.LoadingLevel);

        LevelDescription first = LevelCollection.CampaignLevels[0];
        LevelDescription second = LevelCollection.CampaignLevels[1];
        Assert.True(ProfileManager.IsLevelComplete(first));
        Assert.Equal(Difficulty.Hard, ProfileManager.LevelCompletedDifficulty(first));
        Assert.True(ProfileManager.IsLevelUnlocked(second));
        Assert.False(ProfileManager.IsLevelComplete(second));
        Assert.Same(second, GameSettings.SelectedCampaignLevel);
        Assert.Equal(-1, Checkpoint.LastActivatedCheckpointID);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void CompleteAndLoadLevelAction_AfterTheLastLevel_ReturnsToTheMainMenuWithTheThankYouWindow(bool devOnlyLevelFollows)
    {
        AddLevel("L1");
        if (devOnlyLevelFollows)
            AddLevel("L2").DevOnly = true;
        // The thank-you window prefab is set before Boot, on the same global references asset the
        // game registered.
        SetField(_globals, "_thankYouWindow", Prefab("ThankYouWindow").AddComponent<UIWindow>());
        Boot();
        CreateRoom(true);
        LoadAndWait(LevelCollection.CampaignLevels[0]);

        CompleteLevel();
        // The wait needs both the main menu scene and an open window, because the thank-you window
        // is expected to open on the menu.
        RunUntil(() => SceneManager.GetActiveScene().name == MainMenu && UIWindow.GetTopLevelWindow() != null);

        // Unity names an instantiated copy with a "(Clone)" suffix, so this identifies an instance
        // of the thank-you prefab.
        Assert.Equal("ThankYouWindow(Clone)", UIWindow.GetTopLevelWindow().name);
        Assert.True(ProfileManager.IsLevelComplete(LevelCollection.CampaignLevels[0]));
    }

    // ---------- 6. checkpoints ----------

    private static Checkpoint PlaceCheckpoint(int id, Vector3 position)
    {
        // The object is active, so the checkpoint wakes as soon as it is added, before its id and
        // position are assigned. The animator test uses an inactive object instead, where that
        // order matters.
        Checkpoint checkpoint = new GameObject("Checkpoint" + id).AddComponent<Checkpoint>();
        checkpoint.CheckpointUniqueId = id;
        checkpoint.transform.position = position;
        return checkpoint;
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ActivateCheckpoint_RaisesTheLastIdOnlyUpwardAndSavesIt(bool offline)
    {
        AddLevel("L1");
        Boot();
        CreateRoom(offline);
        // The id is reset first, so the activations below start from a cleared last id.
        Checkpoint.ResetLastActivatedCheckpoint();
        EngineLoop.RunFrames(2);

        // Checkpoint 5 is activated before checkpoint 2. The lower id coming second must not lower
        // the stored value.
        PlaceCheckpoint(5, Vector3.zero).ActivateCheckpoint(false);
        EngineLoop.RunFrames(2);
        PlaceCheckpoint(2, Vector3.zero).ActivateCheckpoint(false);
        EngineLoop.RunFrames(2);

        // The id stays at 5 in memory and in SaveData. For an online room the test also expects it
        // in the room's custom property "C4".
        Assert.Equal(5, Checkpoint.LastActivatedCheckpointID);
        Assert.Equal(5, SaveData.GetInt(SaveDataDefines.LastActiveCheckpoint, -1));
        if (!offline)
            Assert.Equal(5, GGWPUNRoomManager.GetCustomProperty<int>("C4"));
    }

    [Fact]
    public void ActivateCheckpoint_CompletesTheEarlierCheckpointsOfTheChainFirst()
    {
        AddLevel("L1");
        Boot();
        CreateRoom(true);
        Checkpoint.ResetLastActivatedCheckpoint();
        Checkpoint first = PlaceCheckpoint(1, Vector3.zero);
        Checkpoint second = PlaceCheckpoint(2, Vector3.zero);
        second.PreviousCheckpoint = first;
        Checkpoint third = PlaceCheckpoint(3, Vector3.zero);
        third.PreviousCheckpoint = second;
        List<int> order = new List<int>();
        // The static event records ids in the order they fire. The finally block unsubscribes even
        // if activation throws, so the list is not kept alive by later tests.
        Checkpoint.OnActivatedCheckpointGlobal += order.Add;
        try
        {
            third.ActivateCheckpoint(false);
        }
        finally
        {
            Checkpoint.OnActivatedCheckpointGlobal -= order.Add;
        }

        // Activating checkpoint 3 alone fires 1, then 2, then 3, walking its PreviousCheckpoint
        // chain from the start.
        Assert.Equal(new[] { 1, 2, 3 }, order);
        Assert.Equal(3, Checkpoint.LastActivatedCheckpointID);
    }

    [Fact]
    public void CheckpointAnimator_ShowsTheCheckpointActiveOnlyOnceItIsActivated()
    {
        AddLevel("L1");
        Boot();
        CreateRoom(true);
        Checkpoint.ResetLastActivatedCheckpoint();
        // As the level scene holds it: the checkpoint with its animator, set up before the scene wakes it.
        GameObject go = Inactive("Checkpoint1");
        // The object is inactive, so the checkpoint, the Animator and the controller are all added
        // before any of them wakes.
        Checkpoint checkpoint = go.AddComponent<Checkpoint>();
        checkpoint.CheckpointUniqueId = 1;
        Animator animator = go.AddComponent<Animator>();
        go.AddComponent<CheckpointAnimatorController>();
        go.SetActive(true);

        // Before activation the animator bool is false. Right after, with no frame run in between,
        // it is true.
        Assert.False(animator.GetBool("CheckpointActive"));
        checkpoint.ActivateCheckpoint(false);
        Assert.True(animator.GetBool("CheckpointActive"));
    }

    [Theory]
    [InlineData(7, 7)]
    [InlineData(-1, 3)]
    [InlineData(9, 3)]
    public void FindLastActivatedCheckpoint_GivesTheSavedOneOrElseTheLowest(int saved, int found)
    {
        AddLevel("L1");
        Boot();
        CreateRoom(true);
        // Checkpoints 7, 3 and 5 are placed. A saved 7 finds 7, while a saved -1 or an id with no
        // checkpoint (9) falls back to 3, the lowest placed id.
        PlaceCheckpoint(7, Vector3.zero);
        PlaceCheckpoint(3, Vector3.zero);
        PlaceCheckpoint(5, Vector3.zero);
        Checkpoint.LastActivatedCheckpointID = saved;

        Assert.Equal(found, Checkpoint.FindLastActivatedCheckpoint().CheckpointUniqueId);
    }

    // ---------- 7. pause ----------

    /// <summary>What a level scene holds, made each time the scene loads, as the engine loads it from the scene file.</summary>
    private void SceneHolds(string sceneName, Action build)
    {
        // The handler matches by scene name and runs build on each load of that scene, so a reload
        // rebuilds the same objects.
        UnityEngine.Events.UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) =>
        {
            if (scene.name == sceneName)
                build();
        };
        // The handler is stored before it is attached, so Dispose can detach it even if later
        // setup fails.
        _sceneContents.Add(onLoaded);
        SceneManager.sceneLoaded += onLoaded;
    }

    /// <summary>A scene-placed networked object: configured while inactive, then woken as the scene load wakes it.</summary>
    private static T ScenePlaced<T>(string name, int viewId, Action<T> configure = null) where T : Component
    {
        GameObject go = Inactive(name);
        // The view and its id exist before T is added, and T is added while inactive. The
        // component therefore finds both already in place when SetActive wakes it.
        go.AddComponent<PhotonView>().ViewID = viewId;
        T component = go.AddComponent<T>();
        configure?.Invoke(component);
        go.SetActive(true);
        return component;
    }

    private static void PressPause()
    {
        // Pause is held for one frame and then released, followed by three frames, so each call
        // produces a single press.
        Rewired.Player rePlayer = Rewired.ReInput.players.GetPlayer(0);
        rePlayer.SetButton(RewiredConsts.Action.Pause, true);
        EngineLoop.RunFrame();
        rePlayer.SetButton(RewiredConsts.Action.Pause, false);
        EngineLoop.RunFrames(3);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void PauseAction_InACampaignLevel_OpensThePauseWindowStopsTimeOfflineOnlyAndResumesOnClose(bool offline)
    {
        AddLevel("L1");
        UIWindow pause = Prefab("PauseWindow").AddComponent<UIWindow>();
        // CloseOnBack is set on the pause window. The test expects a second Pause press to close
        // it.
        pause.CloseOnBack = true;
        SetField(_globals, "_defaultPauseWindowPrefab", pause);
        Boot();
        // Each load of L1 places a CampaignLevelManager with view id 1.
        SceneHolds("L1", () => ScenePlaced<CampaignLevelManager>("LevelManager", 1));
        CreateRoom(offline);
        LoadAndWait(LevelCollection.CampaignLevels[0]);

        PressPause();

        Assert.Equal("PauseWindow(Clone)", UIWindow.GetTopLevelWindow().name);
        Assert.True(LevelManager.Paused);
        // Paused is true in both cases, but time is stopped only offline. An online room keeps
        // timeScale at 1.
        Assert.Equal(offline ? 0f : 1f, Time.timeScale);

        // A second press is expected to close the window, clear Paused and restore timeScale to 1.
        PressPause();

        Assert.Null(UIWindow.GetTopLevelWindow());
        Assert.False(LevelManager.Paused);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void GalaxyOverlay_ShownInAnOfflineLevel_OpensThePauseWindowAndHidingItIsReported()
    {
        AddLevel("L1");
        SetField(_globals, "_defaultPauseWindowPrefab", Prefab("PauseWindow").AddComponent<UIWindow>());
        Boot();
        SceneHolds("L1", () => ScenePlaced<CampaignLevelManager>("LevelManager", 1));
        CreateRoom(true);
        LoadAndWait(LevelCollection.CampaignLevels[0]);
        int hidden = 0;
        // The static overlay event is counted, and the finally block removes the handler so it
        // cannot count events in other tests.
        GenericOverlayEvents.OverlayEvent onHidden = () => hidden++;
        GenericOverlayEvents.OnOverlayDeactivated += onHidden;
        try
        {
            // Showing the overlay is expected to open the pause window and pause the level. Hiding
            // it is expected to raise OnOverlayDeactivated.
            Galaxy.Api.GalaxyStandIn.SetOverlayVisible(true);
            EngineLoop.RunFrames(3);
            Assert.Equal("PauseWindow(Clone)", UIWindow.GetTopLevelWindow().name);
            Assert.True(LevelManager.Paused);
            Galaxy.Api.GalaxyStandIn.SetOverlayVisible(false);
            EngineLoop.RunFrames(3);
        }
        finally
        {
            GenericOverlayEvents.OnOverlayDeactivated -= onHidden;
        }
        // Exactly one deactivation is expected for one hide.
        Assert.Equal(1, hidden);
    }

    // ---------- 9. versus settings ----------

    /// <summary>
    /// The versus assets: the weapons of the global settings (two shootas, a slugga, with the hashes their assets
    /// hold) and one settings asset a mode.
    /// </summary>
    private Dictionary<VersusMode, VersusSettings> RegisterVersusAssets()
    {
        // There are three weapons: Shoota (hash 11) and BigShoota (hash 12) in the Shoota
        // category, and Slugga (hash 21) in the Slugga category. The toggle test checks these
        // names.
        List<Weapon> weapons = new List<Weapon>();
        foreach ((string name, WeaponCategory category, int hash) in new[] { ("Shoota", WeaponCategory.Shoota, 11), ("BigShoota", WeaponCategory.Shoota, 12), ("Slugga", WeaponCategory.Slugga, 21) })
        {
            Weapon weapon = ScriptableObject.CreateInstance<Weapon>();
            weapon.name = name;
            weapon.Category = category;
            weapon.UniqueHash = hash;
            weapons.Add(weapon);
        }
        SetField(_globalSettings, "_allWeapons", weapons);

        Dictionary<VersusMode, VersusSettings> settings = new Dictionary<VersusMode, VersusSettings>();
        VersusSettingsLibrary library = ScriptableObject.CreateInstance<VersusSettingsLibrary>();
        library.AllVersusSettings = new VersusSettingsObjectDictionary();
        foreach (VersusMode mode in new[] { VersusMode.DeathMatch, VersusMode.KingOfTheHill, VersusMode.Juggernaut })
        {
            // King of the Hill and Juggernaut get their own settings subclasses, so tests can cast
            // their settings to set mode-specific times. Death match uses the base type.
            VersusSettings modeSettings = mode == VersusMode.KingOfTheHill ? ScriptableObject.CreateInstance<KingOfTheHillSettings>()
                : mode == VersusMode.Juggernaut ? ScriptableObject.CreateInstance<JuggernautSettings>() : ScriptableObject.CreateInstance<VersusSettings>();
            modeSettings.name = mode.ToString();
            library.AllVersusSettings[mode] = modeSettings;
            settings[mode] = modeSettings;
        }
        // The returned dictionary holds the same instances the library holds, so StartVersusMatch
        // can change a mode's settings before Boot.
        AddressablesStandIn.Register("VersusSettingsLibrary", library);
        return settings;
    }

    [Fact]
    public void VersusSettingsWindow_DropdownsAndTogglesEditTheCurrentSettings()
    {
        AddLevel("V1", true);
        AddLevel("L1");
        RegisterVersusAssets();
        Boot();
        GameSettings.SelectedVersusMode = VersusMode.DeathMatch;
        CreateRoom(false, true);
        // The window is built inactive and its controls are added before it wakes. The dropdown
        // and toggle components then find each other in place on activation.
        GameObject window = Inactive("VersusSettingsWindow");
        TMPro.TMP_Dropdown lives = Child(window, "Lives").AddComponent<TMPro.TMP_Dropdown>();
        lives.gameObject.AddComponent<VersusLivesDropdown>().CustomDropdownLabels = EnumDropDown<Versus_Lives>.CustomEnumLabel.New<EnumDropDown<Versus_Lives>.CustomEnumLabel>();
        Toggle squigs = Child(window, "HealthSquigs").AddComponent<Toggle>();
        squigs.gameObject.AddComponent<HealthPackToggle>();
        window.SetActive(true);
        EngineLoop.RunFrame();
        VersusSettings current = VersusSettingsLibrary.GetCurrentSettings();
        // The dropdown value is an index in Enum.GetValues order. For the death-match settings the
        // test expects the index of Unlimited, and it expects the health-squigs toggle on.
        Assert.Equal(Array.IndexOf(Enum.GetValues(typeof(Versus_Lives)), Versus_Lives.Unlimited), lives.value);
        Assert.True(squigs.isOn);

        // The new value is also given as an index in Enum.GetValues order, here the one of Three.
        lives.value = Array.IndexOf(Enum.GetValues(typeof(Versus_Lives)), Versus_Lives.Three);
        squigs.isOn = false;
        EngineLoop.RunFrames(2);

        // The settings object was read before the edits, so these asserts show the controls
        // changed that same instance in place.
        Assert.Equal(Versus_Lives.Three, current.AmountOfLives);
        Assert.False(current.SpawnHealthSquigs);
    }

    [Fact]
    public void ReceiveSyncData_AppliesTheHostsSettingsAndForcesTheLoadoutsToUsableWeapons()
    {
        AddLevel("V1", true);
        AddLevel("L1");
        RegisterVersusAssets();
        Boot();
        GameSettings.IsVersus = true;
        GameSettings.SelectedVersusMode = VersusMode.DeathMatch;
        CreateRoom(true, true);
        ZENMERENPlayer player = GameManager.Players[0];
        Weapon shoota = ZENMERENGlobalSettings.AllWeapons[0];
        Weapon bigShoota = ZENMERENGlobalSettings.AllWeapons[1];
        // Before the sync, CheckWeaponSelection puts Shoota, the first Shoota-category weapon,
        // into the Shoota slot.
        player.Loadout.CheckWeaponSelection();
        Assert.Same(shoota, player.Loadout.WeaponLoadout[WeaponCategory.Shoota]);
        // The array has 28 entries. The first nine hold the values the asserts read back for
        // lives, kills, time, low gravity and health squigs, and the rest are filled with int 0 so
        // none is null.
        object[] data = new object[28];
        data[0] = Versus_Lives.Two;
        data[1] = Versus_Kills.Ten;
        data[2] = Versus_Time.Five_Minutes;
        data[3] = Versus_MaxTime.Thirty_Seconds;
        data[4] = Versus_MaxScore.Fifty_Points;
        data[5] = false;
        data[6] = false;
        data[7] = true;
        // 12 is the UniqueHash RegisterVersusAssets gave BigShoota. After the sync the test
        // expects BigShoota to be the only usable weapon.
        data[8] = 12;
        for (int i = 9; i < 28; i++)
            data[i] = 0;

        VersusSettingsLibrary.GetCurrentSettings().ReceiveSyncData(data);
        EngineLoop.RunFrames(2);

        VersusSettings current = VersusSettingsLibrary.GetCurrentSettings();
        Assert.Equal(Versus_Lives.Two, current.AmountOfLives);
        Assert.Equal(Versus_Kills.Ten, current.AmountOfKills);
        Assert.Equal(Versus_Time.Five_Minutes, current.AmountOfTime);
        Assert.True(current.LowGravityMode);
        Assert.False(current.SpawnHealthSquigs);
        Assert.Equal(new[] { bigShoota }, VersusSettingsLibrary.GetUsableWeapons());
        // The Shoota slot moves from Shoota to BigShoota, and the Slugga slot is emptied because
        // no usable Slugga remains.
        Assert.Same(bigShoota, player.Loadout.WeaponLoadout[WeaponCategory.Shoota]);
        Assert.Null(player.Loadout.WeaponLoadout[WeaponCategory.Slugga]);
    }

    [Fact]
    public void VersusWeaponSelector_ExcludingAWeapon_TakesItFromTheUsableWeaponsAndTheLoadouts()
    {
        AddLevel("V1", true);
        AddLevel("L1");
        RegisterVersusAssets();
        Boot();
        GameSettings.IsVersus = true;
        GameSettings.SelectedVersusMode = VersusMode.DeathMatch;
        CreateRoom(true, true);
        ZENMERENPlayer player = GameManager.Players[0];
        player.Loadout.CheckWeaponSelection();
        GameObject togglePrefab = Prefab("WeaponToggle");
        togglePrefab.AddComponent<Toggle>().image = togglePrefab.AddComponent<Image>();
        GameObject window = Inactive("VersusSettingsWindow");
        GameObject all = Child(window, "AllShootas");
        all.AddComponent<Toggle>();
        GameObject grid = Child(window, "Shootas");
        grid.AddComponent<HorizontalLayoutGroup>();
        VersusWeaponSelector selector = grid.AddComponent<VersusWeaponSelector>();
        // The selector gets the toggle prefab, the Shoota category and a ToggleCollection on the
        // AllShootas object, all before the window wakes.
        SetField(selector, "_weaponTogglePrefab", togglePrefab.AddComponent<WeaponToggle>());
        SetField(selector, "_toggleCategory", WeaponCategory.Shoota);
        SetField(selector, "_targetToggleCollection", all.AddComponent<ToggleCollection>());
        window.SetActive(true);
        EngineLoop.RunFrame();
        WeaponToggle[] toggles = grid.GetComponentsInChildren<WeaponToggle>();
        // One toggle is made per Shoota-category weapon, in AllWeapons order, named "Toggle " plus
        // the weapon name. Slugga gets none, and every toggle starts off.
        Assert.Equal(new[] { "Toggle Shoota", "Toggle BigShoota" }, Array.ConvertAll(toggles, t => t.name));
        Assert.All(toggles, t => Assert.False(t.Toggle.isOn));

        // Turning Shoota's toggle on excludes it. Shoota leaves the usable weapons and the loadout
        // falls back to BigShoota.
        toggles[0].Toggle.isOn = true;
        EngineLoop.RunFrames(2);

        Assert.DoesNotContain(ZENMERENGlobalSettings.AllWeapons[0], VersusSettingsLibrary.GetUsableWeapons());
        Assert.Same(ZENMERENGlobalSettings.AllWeapons[1], player.Loadout.WeaponLoadout[WeaponCategory.Shoota]);
    }

    [Theory]
    [InlineData(CharacterClanId.Clan_Goffs, CharacterClanId.Clan_Goffs, false)]
    [InlineData(CharacterClanId.Clan_Goffs, CharacterClanId.Clan_BadMoons, true)]
    public void VersusValidation_AllowsTheStartOnlyWithTwoClansOrMore(CharacterClanId firstClan, CharacterClanId secondClan, bool allowed)
    {
        AddLevel("V1", true);
        AddLevel("L1");
        RegisterVersusAssets();
        Boot();
        GameSettings.IsVersus = true;
        CreateRoom(true, true);
        GameObject prefab = Prefab("StartMatch");
        prefab.AddComponent<Button>();
        // The error text object is a child of the button, and the assert below reads it with
        // GetComponentInChildren.
        prefab.AddComponent<VersusValidation>()._errorDisplay = Child(prefab, "Errors").AddComponent<TMPro.TextMeshProUGUI>();
        GameObject start = UnityEngine.Object.Instantiate(prefab);
        // The second player joins after the button instance exists, so the check reacts to a
        // change in players and clans.
        ZENMERENPlayer second = GameManager.SpawnLocalPlayer(true);
        EngineLoop.RunFrames(2);

        GameManager.Players[0].Loadout.SetSelectedClan(firstClan);
        second.Loadout.SetSelectedClan(secondClan);
        EngineLoop.RunFrames(2);

        Assert.Equal(allowed, start.GetComponent<Button>().interactable);
        // With matching clans the exact text is "- Not enough teams" followed by a newline. When
        // the start is allowed the text is empty.
        Assert.Equal(allowed ? "" : "- Not enough teams\n", start.GetComponentInChildren<TMPro.TMP_Text>().text);
    }

    // ---------- 4. campaign run ----------

    /// <summary>The player character prefab: a networked entity with health, physics and movement.</summary>
    private static CoreEntity CharacterPrefab()
    {
        GameObject character = Prefab("PlayerCharacter");
        // The view's AssetReferenceGuid equals the key the prefab is registered under, so both
        // resolve to the same asset.
        character.AddComponent<PhotonView>().AssetReferenceGuid = "PlayerCharacter";
        CoreEntity entity = character.AddComponent<CoreEntity>();
        entity.EntityTeam = EntityTeam.ET_TEAM_1_Players;
        character.AddComponent<HealthComponent>();
        character.AddComponent<Rigidbody2D>();
        character.AddComponent<BoxCollider2D>();
        character.AddComponent<PhysicsComponent>();
        character.AddComponent<MovementController>();
        character.AddComponent<PlayerWeaponManagerComponent>();
        character.AddComponent<AnimationComponent>();
        character.AddComponent<GridTransformComponent>();
        character.AddComponent<PathfinderComponent>();
        AddressablesStandIn.Register("PlayerCharacter", character);
        return entity;
    }

    /// <summary>A campaign level: its manager and two checkpoints, the second further on.</summary>
    private void CampaignScene(string sceneName, CoreEntity character)
    {
        SceneHolds(sceneName, () =>
        {
            // Each load gives the manager this character prefab. Checkpoint 1 sits at x 0 and
            // checkpoint 2 at x 10, chained to checkpoint 1.
            ScenePlaced<CampaignLevelManager>("LevelManager", 1, manager => manager.PlayerCharacterToSpawn = character);
            Checkpoint first = PlaceCheckpoint(1, new Vector3(0, 0, 0));
            PlaceCheckpoint(2, new Vector3(10, 0, 0)).PreviousCheckpoint = first;
        });
    }

    [Fact]
    public void CampaignLevel_SpawnsEveryLocalPlayerAtTheLastActivatedCheckpoint()
    {
        AddLevel("L1");
        CoreEntity character = CharacterPrefab();
        Boot();
        CampaignScene("L1", character);
        CreateRoom(true);
        GameManager.SpawnLocalPlayer(true);
        // Checkpoint 2 is saved before loading, so both players are expected at x about 10 rather
        // than at checkpoint 1.
        Checkpoint.LastActivatedCheckpointID = 2;

        LoadAndWait(LevelCollection.CampaignLevels[0]);
        EngineLoop.RunFrames(2);

        Assert.Equal(2, LevelManager.PlayerCharacters.Count);
        Assert.All(LevelManager.PlayerCharacters, c => Assert.InRange(c.transform.position.x, 9.9f, 10.1f));
        // GameManager.Players may hold null entries, and every non-null player is expected to own
        // a character.
        Assert.All(GameManager.Players, p => Assert.True(p == null || p.PlayerCharacter));
    }

    /// <summary>An offline campaign run of two local players in L1, spawned at the last activated checkpoint.</summary>
    private void StartCampaignRun(int lastCheckpoint)
    {
        AddLevel("L1");
        CoreEntity character = CharacterPrefab();
        Boot();
        CampaignScene("L1", character);
        CreateRoom(true);
        GameManager.SpawnLocalPlayer(true);
        Checkpoint.LastActivatedCheckpointID = lastCheckpoint;
        LoadAndWait(LevelCollection.CampaignLevels[0]);
        EngineLoop.RunFrames(2);
        // Two characters are expected: the player from Boot and the one spawned here.
        Assert.Equal(2, LevelManager.PlayerCharacters.Count);
    }

    [Fact]
    public void CampaignLevel_ARespawningPlayerGetsAShareOfTheLivingPlayersHealth()
    {
        StartCampaignRun(2);
        ZENMERENPlayer living = GameManager.Players[0];
        ZENMERENPlayer lost = GameManager.Players[1];
        // The living player drops to 80, which is the health to be shared when the lost player
        // respawns.
        living.PlayerCharacter.HealthComponent.SetHealth(80f);

        lost.PlayerCharacter.HealthComponent.Kill();
        EngineLoop.RunFrames(2);
        Assert.Null(lost.PlayerCharacter);
        // The handler is called with ?. and may be unset. This early press must not bring the lost
        // player back.
        lost.InputComponent.OnPressedInteract?.Invoke(lost);
        Assert.Null(lost.PlayerCharacter);
        // The wait is 5.2 seconds of fixed steps plus five frames. At a fixedDeltaTime of 0.02
        // that is roughly 260 frames and the five spare.
        EngineLoop.RunFrames((int)((5f + 0.2f) / Time.fixedDeltaTime) + 5);
        lost.InputComponent.OnPressedInteract(lost);
        EngineLoop.RunFrames(2);

        Assert.True(lost.PlayerCharacter);
        // The 80 health is split evenly: the respawned player gets 40 and the living player keeps
        // 40.
        Assert.Equal(40f, lost.PlayerCharacter.HealthComponent.CurrentHealth);
        Assert.Equal(40f, living.PlayerCharacter.HealthComponent.CurrentHealth);
        Assert.Equal(2, LevelManager.PlayerCharacters.Count);
    }

    [Fact]
    public void CampaignLevel_AfterAFullWipe_ReloadsTheLevelAndSpawnsAtTheCheckpointReachedLast()
    {
        StartCampaignRun(-1);
        // Starting from -1, both players are expected at checkpoint 1 (x about 0), the lowest id,
        // as the FindLastActivatedCheckpoint test also shows.
        Assert.All(LevelManager.PlayerCharacters, c => Assert.InRange(c.transform.position.x, -0.1f, 0.1f));
        // Checkpoint 2 is reached before the wipe. It is the checkpoint the reload is expected to
        // use.
        Checkpoint.FindCheckpointWithID(2).ActivateCheckpoint(false);
        LevelManager firstRun = LevelManager.Instance;
        bool reloaded = false;
        // The flag is set by the level start event. The finally block removes the handler so it
        // cannot outlive this test.
        GGWPUNLevelLoadManager.OnLevelLoadEvent onStart = () => reloaded = true;
        GGWPUNLevelLoadManager.OnLevelStart += onStart;
        try
        {
            GameManager.Players[0].PlayerCharacter.HealthComponent.Kill();
            GameManager.Players[1].PlayerCharacter.HealthComponent.Kill();
            EngineLoop.RunFrames(2);
            Assert.Empty(LevelManager.PlayerCharacters);
            // Once both characters are dead, no characters are left. The wait allows up to 1000
            // for the level to restart.
            RunUntil(() => reloaded, 1000);
        }
        finally
        {
            GGWPUNLevelLoadManager.OnLevelStart -= onStart;
        }
        EngineLoop.RunFrames(2);

        // The first run's manager is destroyed, so this was a full scene reload and not a respawn
        // in the same scene.
        Assert.False(firstRun);
        Assert.Equal("L1", SceneManager.GetActiveScene().name);
        Assert.Equal(2, LevelManager.PlayerCharacters.Count);
        Assert.All(LevelManager.PlayerCharacters, c => Assert.InRange(c.transform.position.x, 9.9f, 10.1f));
    }

    // ---------- 8. versus match ----------

    /// <summary>
    /// The manager extension prefab of a mode, with its in-game UI of four team cards, as the settings asset names it.
    /// </summary>
    private static T ExtensionPrefab<T>(string guid) where T : VersusManagerExtension
    {
        // The TeamUI prefab is shared by all four team cards of the versus UI.
        GameObject teamUI = Prefab("TeamUI");
        teamUI.AddComponent<TeamUIComponent>();
        GameObject ui = Prefab("VersusUI");
        for (int i = 0; i < 4; i++)
            SetField(Child(ui, "TeamCard" + i).AddComponent<TeamInformationCard>(), "_teamUIPrefab", teamUI);
        GameObject extension = Prefab(guid);
        // As with the character, the view's AssetReferenceGuid equals the key the extension prefab
        // is registered under.
        extension.AddComponent<PhotonView>().AssetReferenceGuid = guid;
        T component = extension.AddComponent<T>();
        SetField(component, "_canvasExtension", ui);
        AddressablesStandIn.Register(guid, extension);
        return component;
    }

    /// <summary>A versus level: its manager, two spawn points far apart and a hill (used by King of the Hill only).</summary>
    private void VersusScene(string sceneName, CoreEntity character)
    {
        SceneHolds(sceneName, () =>
        {
            // The scene's objects all exist when the manager wakes (it looks the hills up then).
            ScenePlaced<HillHandler>("Hill", 2, hill =>
            {
                // A hill counts whoever stands on it.
                hill.RequireAll = false;
                // The hill gets a sprite renderer child and a 2D light child, its Visual and Light
                // objects.
                Child(hill.gameObject, "Visual").AddComponent<SpriteRenderer>();
                Child(hill.gameObject, "Light").AddComponent<UnityEngine.Experimental.Rendering.Universal.Light2D>();
            });
            // There are two spawn points, at x 0 and x 50, fifty units apart.
            List<SpawnPointComponent> spawnPoints = new List<SpawnPointComponent>();
            for (int i = 0; i < 2; i++)
            {
                SpawnPointComponent spawnPoint = new GameObject("Spawn" + i).AddComponent<SpawnPointComponent>();
                spawnPoint.transform.position = new Vector3(i * 50, 0, 0);
                spawnPoints.Add(spawnPoint);
            }
            // The manager is placed last, after the hill and the spawn points. It has view id 1,
            // distinct from the hill's id 2.
            ScenePlaced<VersusLevelManager>("LevelManager", 1, manager =>
            {
                manager.PlayerCharacterToSpawn = character;
                SetField(manager, "_playerSpawnpoints", spawnPoints);
            });

        });
    }

    /// <summary>An offline versus match of two local players, one a clan, in V1 (and a third local player of thirdClan, if given).</summary>
    private VersusSettings StartVersusMatch(VersusMode mode, Action<VersusSettings> configure, CharacterClanId? thirdClan = null)
    {
        AddLevel("V1", true);
        AddLevel("L1");
        CoreEntity character = CharacterPrefab();
        Dictionary<VersusMode, VersusSettings> settings = RegisterVersusAssets();
        settings[VersusMode.DeathMatch].ManagerExtension = ExtensionPrefab<VersusManagerExtension>("DeathMatchExtension");
        settings[VersusMode.KingOfTheHill].ManagerExtension = ExtensionPrefab<KingOfTheHillManagerExtension>("KingOfTheHillExtension");
        settings[VersusMode.Juggernaut].ManagerExtension = ExtensionPrefab<JuggernautManagerExtension>("JuggernautExtension");
        // The chosen mode's settings are changed before Boot and before the level loads, so the
        // match starts with them.
        configure(settings[mode]);
        Boot();
        VersusScene("V1", character);
        GameSettings.IsVersus = true;
        GameSettings.SelectedVersusMode = mode;
        GameSettings.SelectedVersusLevel = LevelCollection.VersusLevels[0];
        CreateRoom(true, true);
        ZENMERENPlayer second = GameManager.SpawnLocalPlayer(true);
        // Players[0] plays Bad Moons and Players[1] Goffs. The tests below use those indices as
        // the two clans.
        GameManager.Players[0].Loadout.SetSelectedClan(CharacterClanId.Clan_BadMoons);
        second.Loadout.SetSelectedClan(CharacterClanId.Clan_Goffs);
        if (thirdClan.HasValue)
            GameManager.SpawnLocalPlayer(true).Loadout.SetSelectedClan(thirdClan.Value);
        LoadAndWait(LevelCollection.VersusLevels[0]);
        EngineLoop.RunFrames(2);
        Assert.Equal(thirdClan.HasValue ? 3 : 2, LevelManager.PlayerCharacters.Count);
        // The settings the library reports as current are returned, though no caller here uses
        // them.
        return VersusSettingsLibrary.GetCurrentSettings();
    }

    /// <summary>One player's character kills the other's with a lethal hit, once the victim's spawn protection is over.</summary>
    private void Kill(ZENMERENPlayer killer, ZENMERENPlayer victim)
    {
        // The wait, limited to 1000, ends when the victim has a character that can take damage.
        // The 1000-damage hit comes only after that.
        RunUntil(() => victim.PlayerCharacter && victim.PlayerCharacter.HealthComponent.CanTakeDamage, 1000);
        victim.PlayerCharacter.HealthComponent.TakeDamage(new DamageDescription { Damage = 1000f }, killer.PlayerCharacter, null, Vector2.zero);
        EngineLoop.RunFrames(2);
    }

    [Fact]
    public void VersusDeathMatch_TheClanReachingTheKillLimitWinsAndTheMatchIsRecorded()
    {
        // The kill limit is two. The first Goffs kill must not end the match and the second must.
        StartVersusMatch(VersusMode.DeathMatch, s => s.AmountOfKills = Versus_Kills.Two);
        ZENMERENPlayer badMoons = GameManager.Players[0];
        ZENMERENPlayer goffs = GameManager.Players[1];
        MatchWatch match = new MatchWatch();
        using (match)
        {
            Kill(goffs, badMoons);
            Assert.Empty(match.Winners);
            Kill(goffs, badMoons);
        }

        // The end is reported once with Goffs as winner, the result is recorded as a win, and the
        // level is paused.
        Assert.Equal(new[] { CharacterClanId.Clan_Goffs }, match.Winners);
        Assert.Equal(new[] { true }, match.Won);
        Assert.True(LevelManager.Paused);
    }

    [Fact]
    public void VersusDeathMatch_KillingOnesOwnCharacterScoresNoKill()
    {
        StartVersusMatch(VersusMode.DeathMatch, s => s.AmountOfKills = Versus_Kills.One);
        ZENMERENPlayer badMoons = GameManager.Players[0];
        MatchWatch match = new MatchWatch();
        // A player kills its own character with a kill limit of one. No winner and no pause show
        // that the self-kill scored nothing.
        using (match)
            Kill(badMoons, badMoons);

        Assert.Empty(match.Winners);
        Assert.False(LevelManager.Paused);
    }

    [Fact]
    public void VersusDeathMatch_AClanOfTwoReachingTheKillLimitEndsTheMatchOnce()
    {
        // Players[1] and Players[2] are both Goffs, so one Goffs kill reaches the limit of one for
        // a clan of two players.
        StartVersusMatch(VersusMode.DeathMatch, s => s.AmountOfKills = Versus_Kills.One, CharacterClanId.Clan_Goffs);
        MatchWatch match = new MatchWatch();
        using (match)
            Kill(GameManager.Players[1], GameManager.Players[0]);

        // Single entries in both lists show the end was reported and recorded only once.
        Assert.Equal(new[] { CharacterClanId.Clan_Goffs }, match.Winners);
        Assert.Equal(new[] { true }, match.Won);
    }

    /// <summary>Records the match ends and the recorded versus results (won or not, of V1) while it lives.</summary>
    private sealed class MatchWatch : IDisposable
    {
        /// <summary>
        /// One clan is added per OnGameEnded event.
        /// </summary>
        public readonly List<CharacterClanId> Winners = new List<CharacterClanId>();
        /// <summary>
        /// One flag is added per recorded versus result.
        /// </summary>
        public readonly List<bool> Won = new List<bool>();

        public MatchWatch()
        {
            // Both events are static. The constructor subscribes and Dispose unsubscribes, so each
            // test's using block limits what is recorded.
            VersusManagerExtension.OnGameEnded += Winners.Add;
            ProfileManager.OnVersusLevelCompleted += OnCompleted;
        }

        private void OnCompleted(LevelDescription level, bool won)
        {
            // Every recorded result is expected to be for V1, the only versus level these matches
            // load.
            Assert.Equal("V1", level.UniqueID);
            Won.Add(won);
        }

        public void Dispose()
        {
            VersusManagerExtension.OnGameEnded -= Winners.Add;
            ProfileManager.OnVersusLevelCompleted -= OnCompleted;
        }
    }

    private static void RunSeconds(float seconds)
    {
        // Seconds are divided by fixedDeltaTime and truncated to a frame count. At 0.02, 61
        // seconds is about 3050 frames.
        EngineLoop.RunFrames((int)(seconds / Time.fixedDeltaTime));
    }

    [Theory]
    [InlineData(1, 0, false, CharacterClanId.Clan_BadMoons)]
    [InlineData(0, 1, false, CharacterClanId.Clan_Goffs)]
    [InlineData(0, 0, false, CharacterClanId.Count)]
    public void VersusTimedMatch_WhenTheTimeRunsOut_TheClanWithMoreKillsWinsOrItIsADraw(int badMoonsKills, int goffsKills, bool suddenDeath, CharacterClanId winner)
    {
        // A one-minute match with no kill limit, so only the clock can end it.
        StartVersusMatch(VersusMode.DeathMatch, s =>
        {
            s.AmountOfTime = Versus_Time.One_Minute;
            s.AmountOfKills = Versus_Kills.Unlimited;
            s.SuddenDeath = suddenDeath;
        });
        // Each localized string's term is its own field name. The draw case then expects the title
        // text to be the term "_drawTitle" itself.
        CreateCelebrateMessageBox celebrate = new GameObject("CelebrateMessageBox").AddComponent<CreateCelebrateMessageBox>();
        foreach (string term in new[] { "_drawTitle", "_playAgain", "_backToLobby", "_toMainMenu" })
            SetField(celebrate, term, new I2.Loc.LocalizedString(term));
        ZENMERENPlayer badMoons = GameManager.Players[0];
        ZENMERENPlayer goffs = GameManager.Players[1];

        MatchWatch match = new MatchWatch();
        using (match)
        {
            // Bad Moons kills come first, then Goffs kills, and no winner may appear before time
            // runs out.
            for (int i = 0; i < badMoonsKills; i++)
                Kill(badMoons, goffs);
            for (int i = 0; i < goffsKills; i++)
                Kill(goffs, badMoons);
            Assert.Empty(match.Winners);
            // Sixty-one seconds is one second past the One_Minute limit.
            RunSeconds(61f);
        }

        Assert.Equal(new[] { winner }, match.Winners);
        // Count stands for a draw in the data rows. A draw still records a result, but as not won.
        Assert.Equal(new[] { winner != CharacterClanId.Count }, match.Won);
        Assert.True(LevelManager.Paused);
        // A clan winner's title is expected to read its enum name, which is the ClanName the
        // constructor gave each clan.
        Assert.Equal(winner == CharacterClanId.Count ? "_drawTitle" : winner.ToString(), GetField<TMPro.TMP_Text>(UIWindow.GetTopLevelWindow(), "_title").text);
    }

    [Fact]
    public void VersusTimedMatch_ATieWithSuddenDeath_GoesOnUntilTheNextKill()
    {
        StartVersusMatch(VersusMode.DeathMatch, s =>
        {
            s.AmountOfTime = Versus_Time.One_Minute;
            s.AmountOfKills = Versus_Kills.Unlimited;
            s.SuddenDeath = true;
        });
        ZENMERENPlayer badMoons = GameManager.Players[0];
        ZENMERENPlayer goffs = GameManager.Players[1];

        MatchWatch match = new MatchWatch();
        using (match)
        {
            // Five seconds past the limit with the score tied, sudden death keeps the match
            // running and unpaused.
            RunSeconds(65f);
            Assert.Empty(match.Winners);
            Assert.False(LevelManager.Paused);
            // The first kill after the limit decides the match, here for Goffs.
            Kill(goffs, badMoons);
            EngineLoop.RunFrames(2);
        }

        Assert.Equal(new[] { CharacterClanId.Clan_Goffs }, match.Winners);
    }

    [Fact]
    public void VersusLivesMatch_AClanWithoutLivesLeftLosesAndStaysOut()
    {
        StartVersusMatch(VersusMode.DeathMatch, s =>
        {
            // Each clan has two lives and there is no kill limit, so only running out of lives can
            // end the match.
            s.AmountOfLives = Versus_Lives.Two;
            s.AmountOfKills = Versus_Kills.Unlimited;
        });
        ZENMERENPlayer badMoons = GameManager.Players[0];
        ZENMERENPlayer goffs = GameManager.Players[1];

        MatchWatch match = new MatchWatch();
        using (match)
        {
            Kill(badMoons, goffs);
            Assert.Empty(match.Winners);
            Kill(badMoons, goffs);
            // Five seconds pass after the second Goffs death. Goffs must still have no character,
            // while Bad Moons keeps one.
            RunSeconds(5f);
        }

        Assert.Equal(new[] { CharacterClanId.Clan_BadMoons }, match.Winners);
        Assert.Null(goffs.PlayerCharacter);
        Assert.True(badMoons.PlayerCharacter);
    }

    [Fact]
    public void VersusKingOfTheHill_TheClanHoldingTheHillForTheTimeLimitWins()
    {
        StartVersusMatch(VersusMode.KingOfTheHill, s =>
        {
            // The time limit is twenty seconds and the gap between hills one second. The two
            // seconds run first let the hill become available before the contact.
            s.MaxScoreBasedEvent = Versus_MaxScore.Twenty_Points;
            s.MaxTimeBasedEvent = Versus_MaxTime.Twenty_Seconds;
            ((KingOfTheHillSettings)s).TimeInBetweenHills = 1f;
        });
        ZENMERENPlayer goffs = GameManager.Players[1];
        HillHandler hill = UnityEngine.Object.FindObjectOfType<HillHandler>();
        Assert.NotNull(hill);

        MatchWatch match = new MatchWatch();
        using (match)
        {
            RunSeconds(2f);
            // The physics engine reports the character's collider entering the hill's trigger.
            Contact(hill.gameObject, "OnTriggerEnter2D", goffs.PlayerCharacter.GetComponent<Collider2D>());
            // After 15 seconds on the hill there is no winner yet. Six more seconds pass the
            // twenty-second limit, and Goffs wins.
            RunSeconds(15f);
            Assert.Empty(match.Winners);
            RunSeconds(6f);
        }

        Assert.Equal(new[] { CharacterClanId.Clan_Goffs }, match.Winners);
        Assert.Equal(new[] { true }, match.Won);
    }

    [Fact]
    public void VersusKingOfTheHill_TheOnlyHillComesBackAndItsHolderWinsAtTheTimeLimitOfTheMenu()
    {
        // Only the time limit is set, as the menu sets it; the level has a single hill.
        StartVersusMatch(VersusMode.KingOfTheHill, s =>
        {
            // Only the time limit is set, with five seconds a hill and one second between hills.
            // Thirty seconds is enough for the single hill to come back, and Goffs holding it is
            // expected to win.
            s.MaxTimeBasedEvent = Versus_MaxTime.Twenty_Seconds;
            ((KingOfTheHillSettings)s).TimePerHill = 5f;
            ((KingOfTheHillSettings)s).TimeInBetweenHills = 1f;
        });
        ZENMERENPlayer goffs = GameManager.Players[1];
        HillHandler hill = UnityEngine.Object.FindObjectOfType<HillHandler>();

        MatchWatch match = new MatchWatch();
        using (match)
        {
            RunSeconds(2f);
            Contact(hill.gameObject, "OnTriggerEnter2D", goffs.PlayerCharacter.GetComponent<Collider2D>());
            RunSeconds(30f);
        }

        Assert.Equal(new[] { CharacterClanId.Clan_Goffs }, match.Winners);
    }

    [Fact]
    public void VersusKingOfTheHill_ADrawWithSuddenDeath_KeepsPlaying()
    {
        StartVersusMatch(VersusMode.KingOfTheHill, s =>
        {
            // A one-minute time limit with sudden death. With nobody on the hill the score stays
            // level, and the match must not end or pause after 65 seconds.
            s.AmountOfTime = Versus_Time.One_Minute;
            s.SuddenDeath = true;
        });

        MatchWatch match = new MatchWatch();
        using (match)
            RunSeconds(65f);

        Assert.Empty(match.Winners);
        Assert.False(LevelManager.Paused);
    }

    [Fact]
    public void VersusJuggernaut_TheFirstKillerBecomesJuggernautAndItsClanWinsOnTime()
    {
        StartVersusMatch(VersusMode.Juggernaut, s =>
        {
            s.MaxScoreBasedEvent = Versus_MaxScore.Twenty_Points;
            s.MaxTimeBasedEvent = Versus_MaxTime.Twenty_Seconds;
        });
        ZENMERENPlayer badMoons = GameManager.Players[0];
        ZENMERENPlayer goffs = GameManager.Players[1];

        MatchWatch match = new MatchWatch();
        using (match)
        {
            Kill(goffs, badMoons);
            // The first killer becomes the juggernaut, and the test expects its DamageMultiplier
            // to be 0.6.
            Assert.Equal(0.6f, goffs.PlayerCharacter.HealthComponent.DamageMultiplier);
            RunSeconds(15f);
            Assert.Empty(match.Winners);
            // Fifteen seconds after the kill there is no winner. Seven more, 22 in all, pass the
            // twenty-second limit, and Goffs wins on time.
            RunSeconds(7f);
        }

        Assert.Equal(new[] { CharacterClanId.Clan_Goffs }, match.Winners);
    }

    [Fact]
    public void VersusLowGravity_LowersGravityAndRaisesJumpsForTheMatchOnly()
    {
        // Gravity is read before the match so the later asserts can compare both the halved value
        // and the restored one.
        Vector2 gravity = Physics2D.gravity;
        StartVersusMatch(VersusMode.DeathMatch, s =>
        {
            s.LowGravityMode = true;
            s.LowGravityAmount = 0.5f;
        });

        // Half the original gravity is expected. Jump height is expected at 4 times 1.5, which is
        // 6, within three decimals.
        Assert.Equal(gravity.y * 0.5f, Physics2D.gravity.y, 3);
        Assert.All(LevelManager.PlayerCharacters, c => Assert.Equal(4f * 1.5f, c.MovementController.MaxJumpHeight, 3));

        GGWPUNLevelLoadManager.ReturnToMainMenu();
        RunUntil(() => SceneManager.GetActiveScene().name == MainMenu && !GGWPUNLevelLoadManager.LoadingLevel);
        // Once back in the main menu, gravity must equal its value from before the match.
        Assert.Equal(gravity.y, Physics2D.gravity.y, 3);
    }

    [Fact]
    public void PauseAction_InAVersusLevel_OpensTheVersusPauseWindow()
    {
        UIWindow pause = Prefab("VersusPauseWindow").AddComponent<UIWindow>();
        SetField(_globals, "_versusPauseWindowPrefab", pause);
        // The versus pause window is set on the global references before StartVersusMatch boots
        // the game. The empty delegate leaves the death-match settings unchanged.
        StartVersusMatch(VersusMode.DeathMatch, s => { });

        PressPause();

        Assert.Equal("VersusPauseWindow(Clone)", UIWindow.GetTopLevelWindow().name);
        Assert.True(LevelManager.Paused);
        // In this offline versus match the pause is expected to stop time completely, unlike the
        // online campaign case.
        Assert.Equal(0f, Time.timeScale);
    }
}
