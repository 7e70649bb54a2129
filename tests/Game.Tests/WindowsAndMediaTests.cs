/*
 * Drives the game's own windows, message boxes, quit and return flows, menu music, subtitles and
 * cutscenes frame by frame through EngineLoop, and asserts on the window stack, the active scene,
 * the room and the log. The constructor resets static game state and registers a LevelCollection
 * and a GlobalReferences that carry only the fields these tests read, then instantiates the input
 * manager. Each test builds its prefabs in code, acts by invoking a button's onClick or a window
 * method, and advances with RunFrame, RunFrames or RunUntil until the asynchronous open, close and
 * load steps have run. Dispose removes the log, scene-loaded and level-start handlers, which
 * otherwise stay on static events into later tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using I2.Loc;
using Photon.Pun;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

/// <summary>
/// The window stack, message boxes, quitting and returning to the main menu or the lobby, the menu
/// music, subtitles and cutscenes, run through the game's own classes on the engine stand-in.
/// </summary>
public class WindowsAndMediaTests : GameTest
{
    /// <summary>
    /// Scene name the constructor gives the active scene and the LevelCollection uses as its main
    /// menu scene; the return-to-menu tests compare the active scene name against it.
    /// </summary>
    private const string MainMenu = "MainMenu";

    /// <summary>
    /// Built in the constructor and registered under the key "GlobalReferences", so static
    /// GlobalReferences lookups in the game find these prefabs and messages.
    /// </summary>
    private readonly GlobalReferences _globals;
    private readonly LevelCollection _levels;
    /// <summary>
    /// Filled by OnLog with the message and stack trace of every error or exception logged while
    /// this instance is hooked; the null-window test searches it for the expected text.
    /// </summary>
    private readonly List<string> _errors = new List<string>();
    /// <summary>
    /// The instantiated input manager object; Boot adds a ControllerManager to it, so only tests
    /// that call Boot get one.
    /// </summary>
    private readonly GameObject _input;
    /// <summary>
    /// Kept in a field so Dispose can remove the same delegate it added; it stays null when
    /// LoadLevelWithCutscenes is not called, and removing null from an event leaves the event
    /// unchanged.
    /// </summary>
    private UnityEngine.Events.UnityAction<Scene, LoadSceneMode> _sceneContent;
    /// <summary>
    /// Set only by OnLevelStart; the cutscene tests read it to tell whether the level was handed
    /// back to play.
    /// </summary>
    private bool _levelStarted;

    public WindowsAndMediaTests()
    {
        // Hooked first so that errors logged during the rest of the setup are also collected.
        Application.logMessageReceived += OnLog;
        // xUnit creates a new instance for each test, but these values are static, so they are
        // reset here to keep one test's registrations and flags out of the next.
        AddressablesStandIn.Clear();
        ResourcesStandIn.Clear();
        SceneManagerStandIn.NameActiveScene(MainMenu);
        PhotonNetwork.OfflineMode = false;
        UIWindow.SuspendBackInput = false;
        CutsceneNetworkManager.UnpauseAfterCutscenes = true;

        // As the start program registers them: ManagerReferences from Resources, the rest through Addressables; this
        // file's own GlobalReferences and LevelCollection take their keys.
        Program.RegisterAssets();
        // The main menu scene field is set by reflection; AddLevel later appends to this
        // collection's campaign list, so the order of AddLevel calls is the order of the levels.
        _levels = ScriptableObject.CreateInstance<LevelCollection>();
        SetField(_levels, "_mainMenuScene", new SceneReference(MainMenu));
        AddressablesStandIn.Register("LevelCollection", _levels);

        // Besides the player room assets, holds the message box prefab that MessageBox.Create
        // instantiates, the two campaign lobbies the return-to-lobby test expects by name, and a
        // generic connection-failure message.
        _globals = ScriptableObject.CreateInstance<GlobalReferences>();
        RoomAssets(_globals, "Player");
        SetField(_globals, "_inputManagerPrefab", Prefab("InputManager").AddComponent<Rewired.InputManager>());
        SetField(_globals, "_defaultMessageBoxPrefab", MessageBoxPrefab());
        SetField(_globals, "_defaultOfflineCampaignLobby", Prefab("OfflineCampaignLobby").AddComponent<UIWindow>());
        SetField(_globals, "_defaultOnlineCampaignLobby", Prefab("OnlineCampaignLobby").AddComponent<UIWindow>());
        SetField(_globals, "_genericConnectionFailMessage", OneOption("failed"));
        AddressablesStandIn.Register("GlobalReferences", _globals);
        // Instantiated from the prefab that was given a Rewired.InputManager above, after
        // GlobalReferences is registered so the static property can return it.
        _input = UnityEngine.Object.Instantiate(GlobalReferences.InputManagerPrefab).gameObject;
    }

    public override void Dispose()
    {
        // Same three unsubscriptions in the reverse direction of the subscriptions; base.Dispose
        // runs last.
        Application.logMessageReceived -= OnLog;
        SceneManager.sceneLoaded -= _sceneContent;
        GGWPUNLevelLoadManager.OnLevelStart -= OnLevelStart;
        base.Dispose();
    }

    private void OnLog(string message, string stackTrace, LogType type)
    {
        // Only errors and exceptions are recorded; warnings and plain log lines are ignored.
        if (type == LogType.Error || type == LogType.Exception)
            _errors.Add(message + " " + stackTrace);
    }

    // ---------- 1. window stack ----------

    [Fact]
    public void Windows_OpenButtonStacksAWindowBackAndCloseButtonsBringThePreviousOneBackAndResumeTheLevel()
    {
        // A level manager is needed so that opening a window can pause the level and closing the
        // last one can resume it.
        StartLevel();
        // Priority 1 sits above the menu's priority 0, so opening it stacks it on top instead of
        // replacing the menu.
        UIWindow options = WindowPrefab<UIWindow>("Options", 1);
        options.CloseOnBack = true;
        ButtonIn<BackButton>(options.gameObject, "Back");
        MainMenuUIWindow menu = WindowPrefab<MainMenuUIWindow>("Menu", 0);
        ButtonIn<OpenWindowButton>(menu.gameObject, "OpenOptions").WindowToOpen = options;
        ButtonIn<CloseWindowButton>(menu.gameObject, "Close");

        // Opening takes several frames, hence three frames before each check of the stack.
        UIWindow.OpenWindow(menu);
        EngineLoop.RunFrames(3);
        Assert.True(LevelManager.Paused);
        Press("Menu(Clone)/OpenOptions");
        EngineLoop.RunFrames(3);

        Assert.Equal("Options(Clone)", UIWindow.GetTopLevelWindow().name);
        Assert.Equal("Menu(Clone)", UIWindow.WindowOnStack(0).name);
        // A covered window's EventSystem is switched off so only the top window takes input; it
        // comes back on once the window above it closes.
        Assert.False(Live("Menu(Clone)/EventSystem").activeSelf);

        Press("Options(Clone)/Back");
        EngineLoop.RunFrame();
        Assert.Null(Live("Options(Clone)"));
        Assert.Equal("Menu(Clone)", UIWindow.GetTopLevelWindow().name);
        Assert.True(Live("Menu(Clone)/EventSystem").activeSelf);
        // Still paused because the menu remains open; only closing the last window resumes the
        // level and sets the time scale back to 1.
        Assert.True(LevelManager.Paused);

        Press("Menu(Clone)/Close");
        EngineLoop.RunFrame();
        Assert.False(UIWindow.HasWindowOpen());
        Assert.False(LevelManager.Paused);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void Windows_OfTheSamePriorityReplaceEachOtherAndClosingALowerOneClosesTheHigherOnes()
    {
        // First and second share priority 0, so the second replaces the first; top at priority 1
        // stacks above whichever holds slot 0.
        UIWindow first = WindowPrefab<UIWindow>("First", 0);
        UIWindow second = WindowPrefab<UIWindow>("Second", 0);
        UIWindow top = WindowPrefab<UIWindow>("Top", 1);

        UIWindow.OpenWindow(first);
        EngineLoop.RunFrames(3);
        UIWindow.OpenWindow(second);
        EngineLoop.RunFrames(3);
        // The replaced window is destroyed after its replacement took the slot, which it keeps.
        Assert.Null(Live("First(Clone)"));
        // After the replacement only key 0 is in the stack: the replaced window does not leave a
        // gap or a second slot.
        Assert.Equal(new[] { 0 }, UIWindow.ActiveUIWindowStack.Keys.ToArray());
        Assert.Equal("Second(Clone)", UIWindow.WindowOnStack(0).name);

        UIWindow.OpenWindow(top);
        EngineLoop.RunFrames(3);
        // Closing the lower window takes every higher window with it, so after one frame the stack
        // is empty.
        UIWindow.WindowOnStack(0).Close();
        EngineLoop.RunFrame();

        Assert.Null(Live("Second(Clone)"));
        Assert.Null(Live("Top(Clone)"));
        Assert.False(UIWindow.HasWindowOpen());
    }

    [Fact]
    public void Windows_BackOpensTheBackWindowBeforeClosingAndDoesNothingWhileBackInputIsSuspended()
    {
        UIWindow menu = WindowPrefab<UIWindow>("Menu", 0);
        UIWindow sub = WindowPrefab<UIWindow>("Sub", 0);
        sub.BackWindow = menu;
        sub.CloseOnBack = true;
        UIWindow.OpenWindow(sub);
        EngineLoop.RunFrames(3);

        // While back input is suspended, Back leaves the sub window on top even after three
        // frames.
        UIWindow.SuspendBackInput = true;
        UIWindow.GetTopLevelWindow().Back();
        EngineLoop.RunFrames(3);
        Assert.Equal("Sub(Clone)", UIWindow.GetTopLevelWindow().name);

        // With back input allowed, Back opens the back window first and then closes the sub
        // window, leaving the menu on top.
        UIWindow.SuspendBackInput = false;
        UIWindow.GetTopLevelWindow().Back();
        EngineLoop.RunFrames(3);
        Assert.Equal("Menu(Clone)", UIWindow.GetTopLevelWindow().name);
        Assert.Null(Live("Sub(Clone)"));
    }

    [Fact]
    public void Windows_ADestroyedWindowLeavesTheStackAndTheLevelResumes()
    {
        // The level is started so the assertion can show that destroying a window also unpauses
        // it.
        StartLevel();
        UIWindow.OpenWindow(WindowPrefab<UIWindow>("Hud", 0));
        EngineLoop.RunFrames(3);

        // Destroyed directly instead of through Close; one frame later the stack has dropped it
        // anyway.
        UnityEngine.Object.Destroy(UIWindow.WindowOnStack(0).gameObject);
        EngineLoop.RunFrame();

        Assert.False(UIWindow.HasWindowOpen());
        Assert.False(LevelManager.Paused);
    }

    [Theory]
    [InlineData(false, false)]
    [InlineData(true, true)]
    public void Windows_TheMainMenuDropsTheConnectionWhileAnOnlineWindowKeepsIt(bool online, bool connected)
    {
        // Both cases start connected so the window type alone decides: (false, false) opens the
        // main menu window, which disconnects; (true, true) opens an online window, which keeps
        // the connection.
        ConnectOnline();

        if (online)
            UIWindow.OpenWindow(WindowPrefab<OnlineContextUIWindow>("Online", 0));
        else
            UIWindow.OpenWindow(WindowPrefab<MainMenuUIWindow>("Menu", 0));
        EngineLoop.RunFrames(3);

        Assert.Equal(online ? "Online(Clone)" : "Menu(Clone)", UIWindow.GetTopLevelWindow().name);
        Assert.Equal(connected, PhotonNetwork.IsConnected);
    }

    [Fact]
    public void OpenWindowButton_ShowsItsFailureMessageWhenTheWindowCannotOpenAndDisconnectsFirstWhenAsked()
    {
        // Connected first so the test can show that CloseConnection disconnects even though the
        // window never opens.
        ConnectOnline();
        GameObject holder = new GameObject("Holder");
        holder.AddComponent<Button>();
        OpenWindowButton button = holder.AddComponent<OpenWindowButton>();
        // NeverOpensWindow reports that it cannot open one frame after it is asked, so the failure
        // path runs.
        button.WindowToOpen = WindowPrefab<NeverOpensWindow>("Never", 0);
        button.CloseConnection = true;
        SetField(button, "_showMessageOnFailure", true);
        SetField(button, "_failureMessage", OneOption("cannot open"));

        // The button is pressed through its onClick; five frames cover the disconnect, the refused
        // open and the failure box opening.
        holder.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(5);

        Assert.False(PhotonNetwork.IsConnected);
        Assert.Null(Live("Never(Clone)"));
        // The failure box shows the description set on the button, found through its body term.
        Assert.Equal("cannot open", OpenBox().MessageBody.Term);
    }

    [Fact]
    public void OpenWindow_WithoutAReferenceLogsAnErrorAndOpensNothing()
    {
        // A null window is passed; the call logs an error and leaves the stack empty.
        UIWindow.OpenWindow<UIWindow>(null);
        EngineLoop.RunFrames(3);

        Assert.False(UIWindow.HasWindowOpen());
        // Matches part of the logged message, so the check still passes if the log adds more text
        // around it.
        Assert.Contains(_errors, e => e.Contains("reference to window was null"));
    }

    // ---------- 2. message boxes ----------

    [Theory]
    [InlineData("yes", "confirmed")]
    [InlineData("no", "closed")]
    public void MessageBox_TwoOptionsShowTheTermsAndEachOptionRunsItsActionAndClosesTheBox(string option, string expected)
    {
        // Records which action ran; stays null if neither runs.
        string ran = null;
        // Confirm action, null, then close action; with the third argument null, picking "no" runs
        // the close action, as the "no" case expects.
        MessageBox.Create(TwoOptions("sure?"), () => ran = "confirmed", null, () => ran = "closed");
        EngineLoop.RunFrames(3);

        MessageBox box = OpenBox();
        // The shown text equals the term in these tests, so the assertions compare against the
        // terms TwoOptions builds: the message plus " title", the message, "yes" and "no".
        Assert.Equal("sure? title", Text(box, "Title"));
        Assert.Equal("sure?", Text(box, "Message"));
        // The option buttons come in the order confirm then cancel.
        Assert.Equal(new[] { "yes", "no" }, OptionButtons(box).Select(b => b.GetComponentInChildren<Localize>().Term).ToArray());
        Option(box, option).onClick.Invoke();
        EngineLoop.RunFrame();

        // After the pick and one frame the action has run, the box is gone and no window remains
        // on the stack.
        Assert.Equal(expected, ran);
        Assert.Null(OpenBox());
        Assert.False(UIWindow.HasWindowOpen());
    }

    [Fact]
    public void MessageBox_OneOptionWithoutActionsClosesOnItsOption()
    {
        // Both action arguments are null; the single "ok" option still closes the box.
        MessageBox.Create(OneOption("note"), null, null);
        EngineLoop.RunFrames(3);

        MessageBox box = OpenBox();
        Assert.Equal("note", Text(box, "Message"));
        Assert.Single(OptionButtons(box));
        Option(box, "ok").onClick.Invoke();
        EngineLoop.RunFrame();

        Assert.Null(OpenBox());
    }

    [Fact]
    public void MessageBox_WithPlainTextAndOwnOptionsShowsTheTextAndLinksTheOptionsLeftToRight()
    {
        string ran = null;
        // Overload with a plain title and body and a map from option term to action; the buttons
        // are created in the map's order.
        MessageBox.Create("Player 1 wins", "well played", new Dictionary<LocalizedString, UnityEngine.Events.UnityAction>
        {
            { new LocalizedString("again"), () => ran = "again" },
            { new LocalizedString("lobby"), () => ran = "lobby" },
            { new LocalizedString("menu"), () => ran = "menu" },
        }, null);
        EngineLoop.RunFrames(3);

        MessageBox box = OpenBox();
        Assert.Equal("Player 1 wins", Text(box, "Title"));
        Assert.Equal("well played", Text(box, "Message"));
        // Neighbouring options are linked for navigation: the first selects the second on the
        // right, the third selects the second on the left, and the first has nothing on its left.
        Button[] options = OptionButtons(box);
        Assert.Same(options[1], options[0].navigation.selectOnRight);
        Assert.Same(options[1], options[2].navigation.selectOnLeft);
        Assert.Null(options[0].navigation.selectOnLeft);
        // No frame runs after the click, so the option's action runs within the onClick call.
        Option(box, "lobby").onClick.Invoke();

        Assert.Equal("lobby", ran);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void MessageBox_BackRunsTheCloseActionAndClosesOnlyWhenItMayBeClosed(bool canBeClosed)
    {
        // Counts how often the close action runs; canBeClosed true gives 1 and a closed box, false
        // gives 0 and a box still open.
        int closed = 0;
        MessageBox.Create(OneOption("note"), null, () => closed++, canBeClosed);
        EngineLoop.RunFrames(3);
        // Set so that Back is allowed to close the box; whether it does then depends only on
        // canBeClosed.
        OpenBox().CloseOnBack = true;

        OpenBox().Back();
        EngineLoop.RunFrame();

        Assert.Equal(canBeClosed ? 1 : 0, closed);
        Assert.Equal(!canBeClosed, OpenBox() != null);
    }

    [Fact]
    public void MessageBox_TheCreatedCallbackGetsTheBoxBeforeItIsFilled()
    {
        string bodyAtCallback = null;
        MessageBox made = null;
        // The callback captures the box and its body term at the moment it is called.
        MessageBox.Create(TwoOptions("join?"), null, null, null, box => { made = box; bodyAtCallback = box.MessageBody.Term; });
        EngineLoop.RunFrames(3);

        Assert.Same(OpenBox(), made);
        // At the callback the body term is still empty; the description's message is set
        // afterwards, so the same box later shows "join?".
        Assert.Equal("", bodyAtCallback);
        Assert.Equal("join?", made.MessageBody.Term);
    }

    [Theory]
    [InlineData("yes", true)]
    [InlineData("no", false)]
    [InlineData(null, false)]
    public void ApplyOrRevertGraphics_AppliesAtOnceAndConfirmKeepsWhileCancelOrCloseRevert(string option, bool kept)
    {
        // Starts from off so keeping and reverting give different results.
        Options.SetToggleValue(ToggleOptions.Vsync, false);
        GameObject prefab = Prefab("Settings");
        SetField(Child(prefab, "Vsync").AddComponent<SettingsToggle>(), "_option", ToggleOptions.Vsync);
        SetField(ButtonIn<ApplyOrRevertGraphicsButton>(prefab, "Apply"), "_messageBoxDescription", TwoOptions("keep?"));
        GameObject settings = UnityEngine.Object.Instantiate(prefab);
        // One frame lets the settings components start before the toggle is changed.
        EngineLoop.RunFrame();

        Toggle vsync = settings.transform.Find("Vsync").GetComponent<Toggle>();
        // Turning vsync on and pressing Apply applies it at once: vSyncCount is already 1 before
        // any frame runs.
        vsync.isOn = true;
        Press("Settings(Clone)/Apply");
        Assert.Equal(1, QualitySettings.vSyncCount);
        EngineLoop.RunFrames(3);
        MessageBox box = OpenBox();
        // A null option stands for closing the box with Back instead of picking an option.
        if (option == null)
        {
            box.CloseOnBack = true;
            box.Back();
        }
        else
        {
            Option(box, option).onClick.Invoke();
        }
        EngineLoop.RunFrame();

        // "yes" keeps vsync on in the options, the toggle and vSyncCount (1); "no" and Back put
        // all three back to off (0).
        Assert.Equal(kept, Options.GetToggleValue(ToggleOptions.Vsync));
        Assert.Equal(kept, vsync.isOn);
        Assert.Equal(kept ? 1 : 0, QualitySettings.vSyncCount);
        Assert.Null(OpenBox());
    }

    // ---------- 3. quit, back to the main menu, back to the lobby ----------

    [Fact]
    public void QuitButton_AsksAndQuitsOnConfirm()
    {
        // EngineLoop raises QuitRequested instead of quitting, so the test can see whether the
        // quit happened.
        bool quit = false;
        Action onQuit = () => quit = true;
        EngineLoop.QuitRequested += onQuit;
        // The finally block removes the handler even if an assertion fails, since the event is
        // static and would keep it for later tests.
        try
        {
            QuitButton button = ButtonIn<QuitButton>(new GameObject("Quit"), "Button");
            button.MessageBoxDescription = TwoOptions("quit?");

            button.GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrames(3);
            Assert.False(quit);
            // Only the confirm quits; the quit happens within the click, with no frame in between.
            Option(OpenBox(), "yes").onClick.Invoke();

            Assert.True(quit);
        }
        finally
        {
            EngineLoop.QuitRequested -= onQuit;
        }
    }

    [Fact]
    public void ReturnToMainMenuButton_AsksAndOnConfirmLoadsTheMainMenuAndOpensItsWindow()
    {
        // Boots, makes an offline room and loads level L1, so the return starts from a running
        // level inside a room.
        LevelDescription level = AddLevel("L1");
        Boot();
        CreateRoom(true);
        LoadAndWait(level);
        ReturnToMainMenuButton button = ButtonIn<ReturnToMainMenuButton>(new GameObject("Pause"), "Return");
        button.MessageBoxDesc = TwoOptions("leave?");

        // Pressing only asks: after three frames the level scene is still active.
        button.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(3);
        Assert.Equal("L1", SceneManager.GetActiveScene().name);
        Option(OpenBox(), "yes").onClick.Invoke();
        // Confirming loads the main menu scene; the wait ends once a MainMenuUIWindow is on top,
        // and by then the room has been left.
        RunUntil(() => UIWindow.GetTopLevelWindow() is MainMenuUIWindow);

        Assert.Equal(MainMenu, SceneManager.GetActiveScene().name);
        Assert.False(GGWPUNRoomManager.InRoom);
    }

    [Theory]
    [InlineData(false, "", "MainMenuWindow(Clone)", null)]
    [InlineData(true, "lost connection", "Credits(Clone)", "lost connection")]
    public void ReturnToMainMenu_OpensTheGivenWindowOrTheMainMenuAndThenTheErrorMessage(bool withWindow, string error, string window, string message)
    {
        // Same start as the button test; here ReturnToMainMenu is called directly with a window
        // and an error message.
        LevelDescription level = AddLevel("L1");
        Boot();
        CreateRoom(true);
        LoadAndWait(level);

        // An empty error in the data stands for no error and passes default; otherwise a
        // one-option description with that message is passed.
        GGWPUNLevelLoadManager.ReturnToMainMenu(withWindow ? WindowPrefab<UIWindow>("Credits", 0) : null, error == "" ? default : OneOption(error));
        // Waits for any window in slot 0, then three more frames so the error box can open after
        // it.
        RunUntil(() => UIWindow.WindowOnStack(0) != null);
        EngineLoop.RunFrames(3);

        Assert.Equal(MainMenu, SceneManager.GetActiveScene().name);
        Assert.Equal(window, UIWindow.WindowOnStack(0).name);
        // Without an error no box opens, so the null-conditional gives null; with one, the box
        // shows the given message above the window.
        Assert.Equal(message, OpenBox()?.MessageBody.Term);
    }

    [Theory]
    [InlineData(false, "OnlineCampaignLobby(Clone)")]
    [InlineData(true, "OfflineCampaignLobby(Clone)")]
    public void ReturnToLobbyButton_BringsTheHostBackToItsLobbyAndReopensTheRoom(bool offline, string lobby)
    {
        // Offline rooms return to the offline campaign lobby and online rooms to the online one,
        // both taken from GlobalReferences.
        LevelDescription level = AddLevel("L1");
        Boot();
        CreateRoom(offline);
        LoadAndWait(level);
        EngineLoop.RunFrames(3);
        // The room property read here holds "Playing" while the level runs and "Lobby" after the
        // return.
        Assert.Equal("Playing", GGWPUNRoomManager.GetCustomProperty<string>("C6"));
        ReturnToLobbyButton button = ButtonIn<ReturnToLobbyButton>(new GameObject("Pause"), "Lobby");

        button.GetComponent<Button>().onClick.Invoke();
        // Waits until the expected lobby window is on top; the top window may be null during the
        // scene change, hence the null check first.
        RunUntil(() => UIWindow.GetTopLevelWindow() != null && UIWindow.GetTopLevelWindow().name == lobby);

        Assert.Equal(MainMenu, SceneManager.GetActiveScene().name);
        Assert.True(PhotonNetwork.InRoom);
        // The host stays in the room and the room is open again after the return.
        Assert.True(PhotonNetwork.CurrentRoom.IsOpen);
        Assert.Equal("Lobby", GGWPUNRoomManager.GetCustomProperty<string>("C6"));
    }

    // ---------- 4. menu music ----------

    [Fact]
    public void MenuMusic_PlaysTheMusicOfAnUnlockedLevelOnceItsBankIsLoaded()
    {
        // Three levels with their own music; L3 is never unlocked, so its music must not be
        // chosen.
        LevelDescription first = AddLevel("L1", "menu-1");
        LevelDescription second = AddLevel("L2", "menu-2");
        AddLevel("L3", "menu-3");
        Boot();
        // L2 is unlocked here; which of the first two levels is picked is not fixed, so the
        // assertion accepts either.
        ProfileManager.UnlockLevel(second);
        GameObject go = new GameObject("MenuMusic");
        StudioEventEmitter emitter = go.AddComponent<StudioEventEmitter>();
        go.AddComponent<MenuMusicHandler>();

        // The emitter's event instance becomes valid only once the handler has loaded the bank and
        // started the event.
        RunUntil(() => emitter.EventInstance.isValid());

        // Single throws if the emitter's event matches neither first nor second, such as L3's
        // music.
        LevelDescription chosen = new[] { first, second }.Single(l => l.MusicEventReference.Guid.Equals(emitter.EventReference.Guid));
        Assert.True(RuntimeManager.LoadedBanks.ContainsKey(chosen.MusicBank));
        emitter.EventInstance.getPlaybackState(out FMOD.Studio.PLAYBACK_STATE state);
        Assert.Equal(FMOD.Studio.PLAYBACK_STATE.PLAYING, state);
    }

    [Fact]
    public void MenuMusic_FallsBackToTheFirstLevelsMusicWhenTheChosenLevelHasNone()
    {
        LevelDescription first = AddLevel("L1", "fallback-1");
        LevelDescription silent = AddLevel("L2");
        Boot();
        ProfileManager.UnlockLevel(silent);
        // L1 is locked again so that the only unlocked level is L2, which has no music.
        ProfileManager.LevelProgress.LevelProgress.Find(p => p.CampaignLevelId == "L1").Unlocked = false;
        GameObject go = new GameObject("MenuMusic");
        StudioEventEmitter emitter = go.AddComponent<StudioEventEmitter>();
        go.AddComponent<MenuMusicHandler>();

        RunUntil(() => emitter.EventInstance.isValid());

        // The music comes from the first level in the collection, and its bank "fallback-1" is
        // loaded.
        Assert.Equal(first.MusicEventReference.Guid, emitter.EventReference.Guid);
        Assert.True(RuntimeManager.LoadedBanks.ContainsKey("fallback-1"));
    }

    [Fact]
    public void MenuMusic_StopsWhileTheLoadingScreenIsOpenAndPlaysAgainWhenItCloses()
    {
        AddLevel("L1", "music-1");
        Boot();
        GameObject go = new GameObject("MenuMusic");
        StudioEventEmitter emitter = go.AddComponent<StudioEventEmitter>();
        go.AddComponent<MenuMusicHandler>();
        RunUntil(() => emitter.EventInstance.isValid());

        // Opening the loading screen releases the music's event instance at once and closing it
        // makes a new one, with no frame in between.
        LoadingScreen.Open();
        Assert.False(emitter.EventInstance.isValid());
        LoadingScreen.Close();
        Assert.True(emitter.EventInstance.isValid());
    }

    // ---------- 5. subtitles ----------

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Subtitles_ShowEachCuesTermForItsTimeOnlyWhenTheOptionIsOn(bool on)
    {
        // When the option is off the same cutscene plays but the text never changes, so no changes
        // are recorded.
        Options.SetToggleValue(ToggleOptions.Subtitles, on);
        // A three-second clip with three cues: 0.5 to 1.0 and 1.5 to 2.0 show intro_line, and 2.2
        // to 2.5 shows last_line.
        LoadLevelWithCutscenes(true, Cutscene(3, "1\n00:00:00,500 --> 00:00:01,000\nintro_line\n\n2\n00:00:01,500 --> 00:00:02,000\nintro_line\n\n3\n00:00:02,200 --> 00:00:02,500\nlast_line\n"));
        TMPro.TMP_Text text = Live("Level(Clone)/Cutscenes/Subtitles").GetComponent<TMPro.TMP_Text>();
        // Cue times are measured from here on unscaled time, which still runs while the level is
        // paused for the cutscene.
        float start = Time.unscaledTime;

        // Each change of the shown text, with the second of the video it happened at.
        List<string> changes = new List<string>();
        string last = "";
        // Bounded at 400 frames in case the cutscene never ends; the loop stops as soon as it
        // does.
        for (int i = 0; i < 400 && Cutscenes.IsPlaying; i++)
        {
            EngineLoop.RunFrame();
            if (text.text != last)
            {
                last = text.text;
                // Times are rounded to a tenth of a second; for example, text set 1.52 seconds in
                // is recorded as "1.5:intro_line".
                changes.Add(Math.Round(Time.unscaledTime - start, 1) + ":" + last);
            }
        }

        // The text is cleared at the end of each cue, so the repeated intro_line gives two changes
        // with "1:" between them; six entries in all when on.
        Assert.Equal(on ? new[] { "0.5:intro_line", "1:", "1.5:intro_line", "2:", "2.2:last_line", "2.5:" } : new string[0], changes.ToArray());
        // The subtitle object is switched off after the cutscene in both cases.
        Assert.False(text.gameObject.activeSelf);
    }

    [Theory]
    [InlineData("1\n00:00:01,500 --> 00:00:04,000\nHello\n\n2\n00:00:05,000 --> 00:00:06,250\nTwo\nlines\n", "1|1.5|4|Hello;2|5|6.25|Two\r\nlines")]
    [InlineData("1\r\n00:00:00,000 --> 00:00:02,000\r\nLast without blank", "1|0|2|Last without blank")]
    [InlineData("junk\n1\nbad time\n00:00:01,000 --> 00:00:02,000\nKept\n", "1|1|2|Kept")]
    [InlineData("", "")]
    public void SRTParser_ReadsCuesWithTheirTimesAndSkipsWhatItCannotRead(string srt, string expected)
    {
        // Each case gives the SRT text and the cues expected as "index|from|to|text" joined with
        // ";".
        List<Subtitle> cues = SRTParser.Load(new TextAsset(srt));

        // Times come out in seconds: 00:00:01,500 gives 1.5 and 00:00:06,250 gives 6.25; a
        // two-line cue is joined with "\r\n"; a final cue without a blank line is kept; in the
        // third case the lines that cannot be read are skipped and the cue keeps index 1; empty
        // input gives no cues and an empty string.
        Assert.Equal(expected, string.Join(";", cues.Select(c => c.Index + "|" + c.From + "|" + c.To + "|" + c.Text)));
    }

    // ---------- 6. cutscenes ----------

    [Fact]
    public void Cutscenes_PlayAfterTheLevelLoadsWhileItIsPausedAndThenGiveTheLevelBack()
    {
        // Two clips of 1 and 2 seconds played one after the other, about 3 seconds in all.
        LoadLevelWithCutscenes(true, Cutscene(1), Cutscene(2));
        float started = Time.unscaledTime;
        Assert.True(LevelManager.Paused);
        // While the cutscenes play the level stays paused, the safe-area UI is hidden, the black
        // background is shown and the level has not started.
        Assert.False(CanvasManager.GetSafeAreaTransform().gameObject.activeSelf);
        Assert.True(Live("Level(Clone)/Cutscenes/BlackBG").activeSelf);
        Assert.False(_levelStarted);

        // Waits up to 400 for the level start event, raised once both cutscenes have played.
        RunUntil(() => _levelStarted, 400);

        // The range allows for frame steps and the changes between the two clips.
        Assert.InRange(Time.unscaledTime - started, 2.9f, 3.5f);
        Assert.False(LevelManager.Paused);
        Assert.True(CanvasManager.GetSafeAreaTransform().gameObject.activeSelf);
        Assert.False(Live("Level(Clone)/Cutscenes/BlackBG").activeSelf);
    }

    [Theory]
    [InlineData(true, 150, true)]
    [InlineData(true, 60, false)]
    [InlineData(false, 150, true)]
    [InlineData(false, 60, false)]
    public void Cutscenes_AHeldButtonSkipsOfflineOrVotesOnlineOnceHeldForTheSkipTime(bool offline, int heldFrames, bool skipped)
    {
        // A 20-second clip, so the cutscene is still running in the cases where the button is not
        // held long enough.
        LoadLevelWithCutscenes(offline, Cutscene(20));
        Rewired.Player player = Rewired.ReInput.players.GetPlayer(0);

        // UISubmit is held on player 0: offline holding skips directly, online it counts as that
        // player's skip vote.
        player.SetButton(RewiredConsts.Action.UISubmit, true);
        // 150 frames of holding reach the skip time and 60 do not; the later 90 frames give the
        // skip time to take effect.
        EngineLoop.RunFrames(heldFrames);
        player.SetButton(RewiredConsts.Action.UISubmit, false);
        EngineLoop.RunFrames(90);

        Assert.Equal(skipped, _levelStarted);
        Assert.Equal(!skipped, Cutscenes.IsPlaying);
    }

    [Fact]
    public void Cutscenes_WithoutAClipAreSkippedAndTheLevelCanStayPaused()
    {
        // The level is started first so that its pause state can be checked after the cutscenes.
        StartLevel();
        bool done = false;
        // With this off the level stays paused after the cutscenes; the constructor sets it back
        // to true for other tests.
        CutsceneNetworkManager.UnpauseAfterCutscenes = false;

        // A null entry and a cutscene without a clip, both skipped; done is set once the coroutine
        // has finished.
        CoroutineAssistant.AssistCoroutine(Then(CutsceneNetworkManager.PrepareAndPlayCutscene(new[] { null, ScriptableObject.CreateInstance<Cutscene>() }), () => done = true));
        EngineLoop.RunFrames(3);

        // Three frames are enough, since neither entry plays a video.
        Assert.True(done);
        Assert.True(LevelManager.Paused);
        Assert.True(CanvasManager.GetSafeAreaTransform().gameObject.activeSelf);
    }

    // ---------- shared ----------

    /// <summary>
    /// What the boot (InitGame) sets up before these jobs: save data, the profile, the input manager and the
    /// loading screen.
    /// </summary>
    private void Boot()
    {
        // The save data is wiped before Init so every booted test starts from a fresh profile and
        // settings.
        SaveData.DeleteAll();
        SaveData.Init();
        // Added to the input object built in the constructor, since Boot is not called by every
        // test.
        _input.AddComponent<ControllerManager>();
        ProfileManager.LoadProfileProgress();
        GameSettings.LoadGameSettings();
        // The loading screen prefab's fields are set by reflection before it is instantiated; the
        // menu music and level load tests open and close it.
        GameObject loadingScreen = Prefab("LoadingScreen");
        LoadingScreen screen = loadingScreen.AddComponent<LoadingScreen>();
        SetField(screen, "_text", Child(loadingScreen, "Text").AddComponent<TMPro.TextMeshProUGUI>());
        SetField(screen, "_loadingBar", Child(loadingScreen, "LoadingBar").AddComponent<SlicedFilledImage>());
        SetField(screen, "_closePrompt", Child(loadingScreen, "ClosePrompt"));
        UnityEngine.Object.Instantiate(loadingScreen);
    }

    /// <summary>A level scene's level manager, offline, as a level holds it.</summary>
    private static void StartLevel()
    {
        // Offline mode lets the level manager's PhotonView run without a server connection.
        PhotonNetwork.OfflineMode = true;
        new GameObject("Camera").AddComponent<Camera>();
        GameObject level = new GameObject("LevelManager");
        level.AddComponent<PhotonView>();
        level.AddComponent<CampaignLevelManager>();
        // One frame lets the camera and the level manager start.
        EngineLoop.RunFrame();
    }

    private static void ConnectOnline()
    {
        bool? connected = null;
        // The callback reports whether the connection worked; RunUntil bounds the wait at 20, and
        // Assert.True fails if the value is false or still unset.
        CoroutineAssistant.AssistCoroutine(GGWPUNConnectionManager.TryConnectToMasterServer(false, ok => connected = ok));
        RunUntil(() => connected.HasValue, 20);
        Assert.True(connected);
    }

    /// <summary>A campaign room of these tests, with hot join.</summary>
    private static void CreateRoom(bool offline)
    {
        // Forwards to the shared CreateRoom with the campaign properties these tests use.
        CreateRoom(offline, new ZENMERENRoomProperties(false, true, ""));
    }

    /// <summary>A campaign level of the collection whose scene loads by its own name, with its music.</summary>
    private LevelDescription AddLevel(string id, string music = "")
    {
        // The scene reference uses the id, so the loaded scene's name equals the level id, as the
        // scene-loaded handler and the scene assertions expect.
        LevelDescription level = new LevelDescription { UniqueID = id, Scene = new SceneReference(id), DevOnly = false, MusicBank = music };
        // An empty music name leaves the level without a music event, as in the fallback test;
        // otherwise the event path is "event:/" plus the name, for example "event:/menu-1".
        if (music != "")
            level.MusicEventReference = RuntimeManager.PathToEventReference("event:/" + music);
        // Registered under its id so the level can load the scene by that name.
        AddressablesStandIn.RegisterScene(id, id);
        // Appended to the collection's campaign list, so the first AddLevel call gives the first
        // level.
        GetField<List<LevelDescription>>(_levels, "_campaignLevels").Add(level);
        return level;
    }

    /// <summary>
    /// Makes a room, then loads a campaign level that plays the cutscenes first, as the game does when a level
    /// starts from its beginning. The level scene holds the level manager and the cutscene player (video
    /// player, black background, skip image, subtitles). Returns once the first cutscene plays.
    /// </summary>
    private void LoadLevelWithCutscenes(bool offline, params Cutscene[] cutscenes)
    {
        LevelDescription level = AddLevel("L1");
        // The cutscenes the level plays before it starts.
        level.PreLevelCutscenes = cutscenes.ToList();
        Boot();
        CreateRoom(offline);
        // Prefab of the level's contents: camera, level manager and cutscene player; the objects
        // live under "Level(Clone)" once instantiated.
        GameObject prefab = Prefab("Level");
        Child(prefab, "Camera").AddComponent<Camera>();
        GameObject manager = Child(prefab, "LevelManager");
        manager.AddComponent<PhotonView>();
        manager.AddComponent<CampaignLevelManager>();
        GameObject player = Child(prefab, "Cutscenes");
        player.AddComponent<VideoPlayer>();
        Cutscenes cutscenePlayer = player.AddComponent<Cutscenes>();
        SetField(cutscenePlayer, "_skipImage", Prefab("SkipImage"));
        GameObject black = Child(player, "BlackBG");
        // Starts inactive so the tests can see the cutscene player turn it on and then off again.
        black.SetActive(false);
        SetField(cutscenePlayer, "_cinematicBlackBG", black);
        GameObject subtitles = Child(player, "Subtitles");
        subtitles.AddComponent<TMPro.TextMeshProUGUI>();
        subtitles.AddComponent<Localize>();
        subtitles.AddComponent<SubtitleDisplay>();
        // Instantiates the level contents when L1 loads, so they appear in the level scene.
        _sceneContent = (scene, mode) =>
        {
            if (scene.name == "L1")
                UnityEngine.Object.Instantiate(prefab);
        };
        SceneManager.sceneLoaded += _sceneContent;
        GGWPUNLevelLoadManager.OnLevelStart += OnLevelStart;
        // Static value reset to 0 before the load, so a checkpoint from an earlier test does not
        // carry over.
        Checkpoint.LastActivatedCheckpointID = 0;

        GGWPUNLevelLoadManager.LoadLevel(level);
        // Returns once the first cutscene is playing; the level is still paused at that point.
        RunUntil(() => Cutscenes.IsPlaying);
    }

    private void OnLevelStart()
    {
        // Called through GGWPUNLevelLoadManager.OnLevelStart.
        _levelStarted = true;
    }

    private static Cutscene Cutscene(double seconds, string srt = null)
    {
        Cutscene cutscene = ScriptableObject.CreateInstance<Cutscene>();
        // The clip length is given in seconds; for example, Cutscene(3) makes a three-second clip.
        cutscene.Clip = new VideoClip(seconds);
        // No SRT text leaves the cutscene without subtitles.
        cutscene.Subtitles = srt == null ? null : new TextAsset(srt);
        return cutscene;
    }

    private static LevelDescription LevelWithCutscenes(params Cutscene[] cutscenes)
    {
        return new LevelDescription { UniqueID = "Level", Scene = new SceneReference("Level"), PreLevelCutscenes = cutscenes.ToList() };
    }

    private static T WindowPrefab<T>(string name, int priority) where T : UIWindow
    {
        // The priority decides the stack slot: equal priorities replace each other and higher ones
        // stack above.
        GameObject prefab = Prefab(name);
        T window = prefab.AddComponent<T>();
        window.WindowStackPriority = priority;
        // Each window gets its own EventSystem child, which the stack switches off while the
        // window is covered.
        Child(prefab, "EventSystem").AddComponent<EventSystem>();
        return window;
    }

    private static T ButtonIn<T>(GameObject parent, string name) where T : UIButton
    {
        // The Button is added before the game's button component; tests press it through its
        // onClick.
        GameObject go = Child(parent, name);
        go.AddComponent<Button>();
        return go.AddComponent<T>();
    }

    private static void Press(string path)
    {
        // Finds the live object by its path, for example "Menu(Clone)/OpenOptions", and invokes
        // its onClick directly.
        Live(path).GetComponent<Button>().onClick.Invoke();
    }

    /// <summary>The message box prefab: localized title and body, a row for the options and the option button.</summary>
    private static MessageBox MessageBoxPrefab()
    {
        GameObject prefab = Prefab("MessageBox");
        MessageBox box = prefab.AddComponent<MessageBox>();
        // Priority 10 puts a message box above the windows of priority 0 and 1 used in these
        // tests.
        box.WindowStackPriority = 10;
        GameObject title = Child(prefab, "Title");
        SetField(box, "_title", title.AddComponent<TMPro.TextMeshProUGUI>());
        SetField(box, "_titleLabel", title.AddComponent<Localize>());
        GameObject message = Child(prefab, "Message");
        SetField(box, "_message", message.AddComponent<TMPro.TextMeshProUGUI>());
        SetField(box, "_messageBody", message.AddComponent<Localize>());
        SetField(box, "_buttonLayoutGroup", Child(prefab, "Options").AddComponent<HorizontalLayoutGroup>());
        // Option button prefab: a Button whose Label child holds text and a Localize component;
        // Option later finds a button by that Localize term.
        GameObject option = Prefab("Option");
        Child(option, "Label").AddComponent<TMPro.TextMeshProUGUI>().gameObject.AddComponent<Localize>();
        SetField(box, "_buttonPrefab", option.AddComponent<Button>());
        return box;
    }

    private static MessageBox OpenBox()
    {
        // Returns null when no box exists, which the tests use to check that a box has closed.
        return UnityEngine.Object.FindObjectOfType<MessageBox>();
    }

    private static string Text(MessageBox box, string child)
    {
        // Reads the shown text of the box's named child, "Title" or "Message".
        return box.transform.Find(child).GetComponent<TMPro.TMP_Text>().text;
    }

    private static Button[] OptionButtons(MessageBox box)
    {
        // The option buttons under the box's "Options" row, in their child order.
        return box.transform.Find("Options").GetComponentsInChildren<Button>();
    }

    private static Button Option(MessageBox box, string term)
    {
        // Single throws if no option button, or more than one, carries the term.
        return OptionButtons(box).Single(b => b.GetComponentInChildren<Localize>().Term == term);
    }

    private static MessageBoxDescriptionOneOption OneOption(string message)
    {
        // The title term is the message plus " title" and the only option term is "ok".
        return new MessageBoxDescriptionOneOption { Title = new LocalizedString(message + " title"), Message = new LocalizedString(message), Confirm = new LocalizedString("ok") };
    }

    private static MessageBoxDescriptionTwoOptions TwoOptions(string message)
    {
        // Same title and message as OneOption, with the terms "yes" to confirm and "no" to cancel.
        return new MessageBoxDescriptionTwoOptions { Title = new LocalizedString(message + " title"), Message = new LocalizedString(message), Confirm = new LocalizedString("yes"), Cancel = new LocalizedString("no") };
    }

    /// <summary>A window that may never open, as a window whose check fails.</summary>
    private class NeverOpensWindow : UIWindow
    {
        /// <summary>
        /// Waits one frame, then tells the caller that the window may not open.
        /// </summary>
        protected override System.Collections.IEnumerator WaitUntillValidToOpen(UnityEngine.Events.UnityAction<bool> canOpenCLBK)
        {
            yield return null;
            canOpenCLBK?.Invoke(false);
        }
    }
}
