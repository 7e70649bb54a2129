using System;
using System.Collections;
using System.Reflection;
using ExitGames.Client.Photon;
using I2.Loc;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Connecting, rooms, the room list, hot-join and kick, invites and networked spawning, run through the
/// game's networking classes on the Photon stand-in.
/// </summary>
public class NetworkingTests : GameTest
{
    /// <summary>
    /// Key passed to RoomAssets for the player prefab that rooms spawn.
    /// </summary>
    private const string PlayerGuid = "PlayerPrefab";

    /// <summary>
    /// Name of the room made by RemoteHostedRoom; tests that join that room after this client has
    /// left it read the name from here.
    /// </summary>
    private string _remoteRoomKey;

    /// <summary>
    /// The assets the networking code loads: ManagerReferences from Resources, the rest from Addressables, with
    /// prefabs holding the components the code looks up.
    /// </summary>
    public NetworkingTests()
    {
        // Registrations outlive the engine reset; assets that other tests registered are gone with it.
        AddressablesStandIn.Clear();
        // The start program's assets; this file's own GlobalReferences and LevelCollection take their keys.
        Program.RegisterAssets();

        NetworkingVersion version = ScriptableObject.CreateInstance<NetworkingVersion>();
        version.Version = "net-test";
        AddressablesStandIn.Register("NetworkingVersion", version);

        // One message box prefab serves every message description below; its body gets a Localize
        // component, and OpenMessage reads that component's Term to tell which message is showing.
        MessageBox messageBox = MessageBoxWithButtons(10);
        SetField(messageBox, "_messageBody", messageBox.gameObject.AddComponent<Localize>());

        GlobalReferences globals = ScriptableObject.CreateInstance<GlobalReferences>();
        RoomAssets(globals, PlayerGuid);
        SetField(globals, "_defaultMessageBoxPrefab", messageBox);
        // Each failure message uses its own term for both title and text, so a test identifies the
        // message by that single word.
        SetField(globals, "_kickedByHostFailMessage", Message("kicked"));
        SetField(globals, "_genericConnectionFailMessage", Message("failed"));
        SetField(globals, "_connectionTimeoutErrorMessage", Message("timeout"));
        SetField(globals, "_roomFullErrorMessage", Message("full"));
        // The accept and deny terms are what MessageButton searches for to find the hot-join box's
        // two buttons.
        SetField(globals, "_hotJoinMessageBoxDescription", new MessageBoxDescriptionTwoOptions { Title = "hotjoin", Message = "hotjoin", Confirm = "accept", Cancel = "deny" });
        SetField(globals, "_defaultPopUpPrefab", Prefab("HotJoinPopUp"));
        SetField(globals, "_defaultOnlineCampaignLobby", Prefab("OnlineCampaignLobby").AddComponent<UIWindow>());
        SetField(globals, "_defaultOnlineVersusLobby", Prefab("OnlineVersusLobby").AddComponent<UIWindow>());
        AddressablesStandIn.Register("GlobalReferences", globals);

        LevelCollection levels = ScriptableObject.CreateInstance<LevelCollection>();
        // Level also registers each level's scene under its ID, so loading Campaign1 or Versus1
        // can resolve.
        SetField(levels, "_campaignLevels", new System.Collections.Generic.List<LevelDescription> { Level("Campaign1") });
        SetField(levels, "_versusLevels", new System.Collections.Generic.List<LevelDescription> { Level("Versus1") });
        SetField(levels, "_mainMenuScene", new SceneReference("MainMenu"));
        AddressablesStandIn.Register("LevelCollection", levels);

        // What the boot leaves running: the input manager, in the main menu.
        new GameObject("InputManager").AddComponent<Rewired.InputManager>();
        SceneManagerStandIn.NameActiveScene("MainMenu");
        GameSettings.IsVersus = false;
        // A new versus room is expected to start with this mode, as
        // TheHostsModeAndLevelChoicesAreWrittenToTheRoom checks.
        GameSettings.SelectedVersusMode = VersusMode.DeathMatch;
        GameSettings.SelectedCampaignLevel = LevelCollection.CampaignLevels[0];

        // No joiner is still waiting from the room an earlier test ended in.
        GGWPUNRoomManager.KickPlayerWaitingToJoin();
        // The lobby filters are static and keep their values from test to test; these values let
        // every room through, including closed ones.
        GGWPUNLobbyManager.NameFilter = "";
        GGWPUNLobbyManager.GameModeFilter = GameModeFilterSetting.All;
        GGWPUNLobbyManager.ShowFull = true;
        GGWPUNLobbyManager.ShowPrivate = true;

        // The connection settings are applied once a run, and the chosen region is kept between runs; each test
        // is a fresh run that starts from "best".
        typeof(GGWPUNConnectionManager).GetField("_init", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        // Reconnects in the best region within at most five frames.
        Run(GGWPUNConnectionManager.ChangeRegion(AvailableRegions.best), 5);
    }

    // A game still running at the end is ended as leaving it ends it, so its static handlers do not outlive the test.
    // ---- Connection and region ----

    [Fact]
    public void ConnectingReachesTheMasterServerWithTheGamesSettings()
    {
        bool? connected = null;
        // The callback sets connected; if it is still null after ten frames, the attempt never
        // reported.
        Run(GGWPUNConnectionManager.TryConnectToMasterServer(false, success => connected = success), 10);

        Assert.True(connected);
        Assert.True(GGWPUNConnectionManager.IsConnected);
        Assert.Equal("00000000-0000-0000-0000-000000000000", PhotonNetwork.PhotonServerSettings.AppSettings.AppIdRealtime);
        // The app version comes from the NetworkingVersion asset registered in the constructor.
        Assert.Equal("net-test", PhotonNetwork.PhotonServerSettings.AppSettings.AppVersion);
    }

    [Fact]
    public void RegionDropdownReconnectsToTheChosenRegion()
    {
        Run(GGWPUNConnectionManager.TryConnectToMasterServer(false, null), 10);
        // The dropdown as the menu scene holds it: set up while its menu is inactive, then shown.
        GameObject menu = Inactive("Menu");
        TMPro.TMP_Dropdown live = Child(menu, "RegionDropdown").AddComponent<TMPro.TMP_Dropdown>();
        live.gameObject.AddComponent<RegionSelectionDropdown>().CustomDropdownLabels = RegionSelectionDropdown.CustomEnumLabel.New<RegionSelectionDropdown.CustomEnumLabel>();
        // Activating the menu after setup is when the dropdown is expected to read the current
        // region, which the constructor set to best.
        menu.SetActive(true);
        Assert.Equal((int)AvailableRegions.best, live.value);

        live.value = (int)AvailableRegions.us;
        // Choosing a new region starts a reconnect: the dropdown is expected to lock at once and
        // unlock within ten frames, once the client is connected again.
        Assert.False(live.interactable);
        EngineLoop.RunFrames(10);

        Assert.True(live.interactable);
        Assert.True(GGWPUNConnectionManager.IsConnected);
        Assert.Equal(AvailableRegions.us, GGWPUNConnectionManager.CurrentRegion);
        Assert.Equal("us", PhotonNetwork.PhotonServerSettings.AppSettings.FixedRegion);
        // The region's character is what a room key made while on this region starts with, as
        // TheRoomKeyStartsWithTheRegionCharacterOfTheConnection checks for 'A'.
        Assert.Equal('U', GGWPUNConnectionManager.GetRegionCharacterIdentifier());
        Assert.Equal(AvailableRegions.us, SaveData.GetEnum(SaveDataDefines.SelectedRegion, AvailableRegions.best));
    }

    [Theory]
    [InlineData('E', AvailableRegions.eu)]
    [InlineData('S', AvailableRegions.sa)]
    [InlineData('L', AvailableRegions.best)]
    public void ARoomKeysRegionCharacterSelectsItsRegion(char regionCharacter, AvailableRegions expected)
    {
        // A key's first character picks the region; 'E' and 'S' map to eu and sa, 'L' maps to
        // best, and each change leaves the client disconnected.
        Run(GGWPUNConnectionManager.ChangeRegion(regionCharacter), 10);

        Assert.Equal(expected, GGWPUNConnectionManager.CurrentRegion);
        Assert.False(PhotonNetwork.IsConnected);
    }

    [Fact]
    public void TheRoomKeyStartsWithTheRegionCharacterOfTheConnection()
    {
        Run(GGWPUNConnectionManager.ChangeRegion('A'), 10);
        Run(GGWPUNRoomManager.TryCreateRoom(false, true, new ZENMERENRoomProperties(false, true, "Room"), null), 20);

        // The room key's first character is the character of the region set just above.
        Assert.StartsWith("A", PhotonNetwork.CurrentRoom.Name);
    }

    [Fact]
    public void DisconnectingLeavesTheRoomAndEndsTheGame()
    {
        Run(GGWPUNRoomManager.TryCreateRoom(false, true, new ZENMERENRoomProperties(false, true, "Room"), null), 20);

        // A deliberate disconnect is expected to end the game and, unlike a timeout or kick, to
        // leave no message box open.
        GGWPUNConnectionManager.TryDisconnect();
        EngineLoop.RunFrames(3);

        Assert.False(PhotonNetwork.IsConnected);
        Assert.False(GameManager.Initialized);
        Assert.Null(OpenMessage());
    }

    [Fact]
    public void ATimeoutReturnsToTheMainMenuWithTheTimeoutMessage()
    {
        Run(GGWPUNRoomManager.TryCreateRoom(false, true, new ZENMERENRoomProperties(false, true, "Room"), null), 20);

        // Unlike TryDisconnect, a timeout is expected to bring the main menu window back and show
        // the timeout message.
        PhotonNetworkStandIn.TimeOut();
        EngineLoop.RunFrames(10);

        Assert.False(PhotonNetwork.IsConnected);
        Assert.False(GameManager.Initialized);
        Assert.NotNull(Live("MainMenuWindow(Clone)"));
        Assert.Equal("timeout", OpenMessage());
    }

    [Fact]
    public void BeingKickedReturnsToTheMainMenuWithTheKickedMessage()
    {
        Run(GGWPUNRoomManager.TryCreateRoom(false, true, new ZENMERENRoomProperties(false, true, "Room"), null), 20);

        // The close-connection event as the host sends it, here to this client itself.
        PhotonNetwork.CloseConnection(PhotonNetwork.LocalPlayer);
        EngineLoop.RunFrames(10);

        Assert.False(PhotonNetwork.IsConnected);
        // The kicked term, from the _kickedByHostFailMessage set in the constructor.
        Assert.Equal("kicked", OpenMessage());
    }

    // ---- Rooms ----

    [Fact]
    public void CreateRoomWindowCreatesTheRoomAndOpensTheCoopLobby()
    {
        // Saved choices that the create-room window starts from: a coop room that is public.
        SaveData.SetBool(SaveDataDefines.RoomCreation_Versus, false);
        SaveData.SetBool(SaveDataDefines.RoomCreation_Public, true);
        GameObject prefab = Prefab("CreateRoomWindow");
        CreateRoomWindow window = prefab.AddComponent<CreateRoomWindow>();
        SetField(window, "_openWindowOnCreateCoop", Prefab("CoopLobby").AddComponent<UIWindow>());
        SetField(window, "_openWindowOnCreateVersus", Prefab("VersusLobby").AddComponent<UIWindow>());
        SetField(window, "_publicGameSetting", Child(prefab, "Public").AddComponent<Toggle>());
        SetField(window, "_versusSetting", Child(prefab, "Versus").AddComponent<Toggle>());
        SetField(window, "_allowHotJoinToggle", Child(prefab, "HotJoin").AddComponent<Toggle>());
        SetField(window, "_roomNameInputField", Child(prefab, "Name").AddComponent<TMPro.TMP_InputField>());
        SetField(window, "_createButton", Child(prefab, "Create").AddComponent<Button>());

        UIWindow.OpenWindow(window);
        EngineLoop.RunFrames(3);
        // The name is typed into the opened clone's field, since the window works on its instance
        // and not on the prefab.
        Live("CreateRoomWindow(Clone)/Name").GetComponent<TMPro.TMP_InputField>().text = "Friday night";
        Live("CreateRoomWindow(Clone)/Create").GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(20);

        Assert.True(PhotonNetwork.InRoom);
        // The key starts with E and continues with four characters from a set that leaves out I, O
        // and zero; the room-key field sanitizer strips those same characters.
        Assert.Matches("^E[ABCDEFGHJKLMNPQRSTUVWXYZ1-9]{4}$", PhotonNetwork.CurrentRoom.Name);
        // Read back from the room's properties: the typed name, the application version, the
        // platform, the level ID, a mode of 0 for coop, and the Lobby state.
        Assert.Equal("Friday night", GGWPUNRoomManager.GetCustomProperty<string>("C0"));
        Assert.Equal(Application.version, GGWPUNRoomManager.GetCustomProperty<string>("C1"));
        Assert.Equal("Standalone", GGWPUNRoomManager.GetCustomProperty<string>("C2"));
        Assert.Equal("Campaign1", GGWPUNRoomManager.GetCustomProperty<string>("C3"));
        Assert.Equal(0, GGWPUNRoomManager.GetCustomProperty<int>("C5"));
        Assert.Equal("Lobby", GGWPUNRoomManager.GetCustomProperty<string>("C6"));
        // Creating the room spawns this client's player, so the count is one.
        Assert.Equal(1, GameManager.PlayerCount);
        Assert.NotNull(Live("CoopLobby(Clone)"));
        Assert.Null(Live("CreateRoomWindow(Clone)"));
    }

    [Fact]
    public void EnterRoomKeyWindowJoinsTheRoomByItsKeyAndOpensTheLobby()
    {
        string key = HostAndLeaveRoom();
        OpenEnterRoomKeyWindow(key);

        // Enter pressed in the key field presses the join button.
        InputStandIn.SetKey(KeyCode.Return, true);
        // Return is held while the field is submitted; LeavingTheKeyFieldWithoutEnterDoesNotJoin
        // submits the same way without it and expects no join.
        Live("EnterRoomKeyWindow(Clone)/Key").GetComponent<TMPro.TMP_InputField>().onSubmit.Invoke(key);
        EngineLoop.RunFrames(20);

        Assert.True(PhotonNetwork.InRoom);
        Assert.Equal(key, PhotonNetwork.CurrentRoom.Name);
        Assert.Equal(1, GameManager.PlayerCount);
        Assert.NotNull(Live("OnlineCampaignLobby(Clone)"));
        Assert.Null(Live("EnterRoomKeyWindow(Clone)"));
    }

    [Theory]
    [InlineData("LAB")]
    [InlineData("LZZZZ")]
    public void AWrongRoomKeyGetsTheConnectionFailedMessage(string key)
    {
        // A room exists on the server, but neither key names it: "LAB" is too short and "LZZZZ"
        // matches no room.
        HostAndLeaveRoom();

        OpenEnterRoomKeyWindow(key);
        Live("EnterRoomKeyWindow(Clone)/Join").GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(20);

        Assert.False(PhotonNetwork.InRoom);
        Assert.Equal("failed", OpenMessage());
        // The key window stays open after the failed join.
        Assert.NotNull(Live("EnterRoomKeyWindow(Clone)"));
    }

    [Fact]
    public void LeavingTheKeyFieldWithoutEnterDoesNotJoin()
    {
        string key = HostAndLeaveRoom();
        OpenEnterRoomKeyWindow(key);

        // Without Return held, submitting the field, as leaving it does, must not press Join.
        Live("EnterRoomKeyWindow(Clone)/Key").GetComponent<TMPro.TMP_InputField>().onSubmit.Invoke(key);
        EngineLoop.RunFrames(20);

        Assert.False(PhotonNetwork.InRoom);
        Assert.NotNull(Live("EnterRoomKeyWindow(Clone)"));
    }

    [Theory]
    [InlineData("labcd", "LABCD")]
    [InlineData("L0O1I", "L1")]
    [InlineData("ABCDEFG", "ABCDE")]
    [InlineData(" a-b c ", "ABC")]
    public void TheRoomKeyFieldKeepsOnlyKeyCharactersInCapitals(string typed, string expected)
    {
        TMPro.TMP_InputField field = new GameObject("Key").AddComponent<TMPro.TMP_InputField>();
        SanitizeKeyInput sanitize = field.gameObject.AddComponent<SanitizeKeyInput>();
        // One frame so the field and its sanitizer start before the test uses them.
        EngineLoop.RunFrame();

        field.text = typed;
        sanitize.SanitizeInput();

        Assert.Equal(expected, field.text);
    }

    [Fact]
    public void JoiningARandomRoomFindsAnOpenRoomWithTheSameSettings()
    {
        string key = HostAndLeaveRoom();

        bool? joined = null;
        // The same properties as the room just left, so matching finds it;
        // JoiningARandomRoomFailsWhenNoRoomHasTheSameSettings changes only the name and finds
        // nothing.
        Run(GGWPUNRoomManager.TryJoinRandomRoom(new ZENMERENRoomProperties(false, true, "Room"), success => joined = success), 20);

        Assert.True(joined);
        Assert.Equal(key, PhotonNetwork.CurrentRoom.Name);
    }

    [Fact]
    public void JoiningARandomRoomFailsWhenNoRoomHasTheSameSettings()
    {
        HostAndLeaveRoom();

        bool? joined = null;
        Run(GGWPUNRoomManager.TryJoinRandomRoom(new ZENMERENRoomProperties(false, true, "Other room"), success => joined = success), 20);

        Assert.False(joined);
        Assert.False(PhotonNetwork.InRoom);
    }

    [Fact]
    public void TheHostsModeAndLevelChoicesAreWrittenToTheRoom()
    {
        // A first argument of true makes a versus room, whose mode starts as the DeathMatch
        // selected in the constructor.
        Run(GGWPUNRoomManager.TryCreateRoom(false, true, new ZENMERENRoomProperties(true, false, "Versus"), null), 20);
        Assert.Equal((int)VersusMode.DeathMatch, GGWPUNRoomManager.GetCustomProperty<int>("C5"));

        GameSettings.SelectedVersusMode = VersusMode.KingOfTheHill;
        GameSettings.SelectedVersusLevel = LevelCollection.VersusLevels[0];
        // The host changes only GameSettings; within two frames the room properties must follow
        // without any explicit write.
        EngineLoop.RunFrames(2);

        Assert.Equal((int)VersusMode.KingOfTheHill, GGWPUNRoomManager.GetCustomProperty<int>("C5"));
        Assert.Equal("Versus1", GGWPUNRoomManager.GetCustomProperty<string>("C3"));
        Assert.True(GameSettings.IsVersus);
    }

    [Fact]
    public void AGuestTakesTheModeAndLevelOfTheHostsRoom()
    {
        GameSettings.SelectedVersusLevel = LevelCollection.VersusLevels[0];
        GameSettings.SelectedVersusMode = VersusMode.Juggernaut;
        // The remote room is made while Juggernaut and Versus1 are selected; the local choices are
        // then reset, so the join must restore them from the room.
        RemoteHostedRoom(true, "Lobby");
        GameSettings.IsVersus = false;
        GameSettings.SelectedVersusMode = VersusMode.DeathMatch;
        GameSettings.SelectedCampaignLevel = LevelCollection.CampaignLevels[0];

        Run(GGWPUNRoomManager.TryJoinRoom(_remoteRoomKey, null), 20);
        // Extra frames after the join let the room's properties reach GameSettings and the versus
        // lobby open.
        EngineLoop.RunFrames(3);

        Assert.True(GameSettings.IsVersus);
        Assert.Equal(VersusMode.Juggernaut, GameSettings.SelectedVersusMode);
        Assert.Equal("Versus1", GameSettings.SelectedLevel.UniqueID);
        Assert.NotNull(Live("OnlineVersusLobby(Clone)"));
    }

    [Fact]
    public void AFullRoomGetsTheRoomFullMessage()
    {
        RemoteHostedRoom(false, "Lobby");
        // Together with the host, these make four players, the capacity the lobby presence shows
        // as /4.
        PhotonNetworkStandIn.AddRemotePlayer("Second", _remoteRoomKey);
        PhotonNetworkStandIn.AddRemotePlayer("Third", _remoteRoomKey);
        PhotonNetworkStandIn.AddRemotePlayer("Fourth", _remoteRoomKey);

        OpenEnterRoomKeyWindow(_remoteRoomKey);
        Live("EnterRoomKeyWindow(Clone)/Join").GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(20);

        Assert.False(PhotonNetwork.InRoom);
        Assert.Equal("full", OpenMessage());
    }

    // ---- Room list and filters ----

    [Fact]
    public void RoomListWindowListsTheRoomsAndJoinsTheChosenOne()
    {
        string alpha = HostAndLeaveRoom("Alpha");
        // Beta is made as a versus room; both rooms stay listed after this client leaves them.
        HostAndLeaveRoom("Beta", true);

        OpenRoomListWindow();

        // ListedRooms sorts the names, so the comparison does not depend on the order the rows
        // were built in.
        Assert.Equal(new[] { "Alpha", "Beta" }, ListedRooms());
        Assert.True(PhotonNetwork.InLobby);
        // Find returns the first child with this name; that row is expected to be Alpha's, and
        // joining from it must enter Alpha's room.
        Live("RoomListWindow(Clone)/Content/RoomListing(Clone)").GetComponent<RoomListing>().JoinRoom();
        EngineLoop.RunFrames(20);

        Assert.True(PhotonNetwork.InRoom);
        Assert.Equal(alpha, PhotonNetwork.CurrentRoom.Name);
    }

    [Fact]
    public void TheNameFilterAndTheRefreshButtonListOnlyMatchingRooms()
    {
        HostAndLeaveRoom("Alpha");
        HostAndLeaveRoom("Beta");
        OpenRoomListWindow();

        // Submitting "lph" filters names by substring, which leaves only Alpha.
        Live("RoomListWindow(Clone)/NameFilter").GetComponent<TMPro.TMP_InputField>().onSubmit.Invoke("lph");
        EngineLoop.RunFrames(3);
        Assert.Equal(new[] { "Alpha" }, ListedRooms());

        // The filter is static, so it is cleared directly before Refresh rebuilds the list.
        GGWPUNLobbyManager.NameFilter = "";
        Live("RoomListWindow(Clone)/Refresh").GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(3);
        Assert.Equal(new[] { "Alpha", "Beta" }, ListedRooms());
    }

    [Theory]
    [InlineData(GameModeFilterSetting.All, "Alpha,Beta")]
    [InlineData(GameModeFilterSetting.Campaign, "Alpha")]
    [InlineData(GameModeFilterSetting.Versus, "Beta")]
    public void TheGameModeFilterSeparatesCoopAndVersusRooms(GameModeFilterSetting mode, string expected)
    {
        HostAndLeaveRoom("Alpha");
        HostAndLeaveRoom("Beta", true);
        OpenRoomListWindow();

        // The filter is set directly and the list rebuilt; Alpha is coop and Beta versus, so each
        // mode keeps one of them.
        GGWPUNLobbyManager.GameModeFilter = mode;
        GGWPUNLobbyManager.UpdateRoomList();
        EngineLoop.RunFrames(3);

        Assert.Equal(expected.Split(','), ListedRooms());
    }

    [Fact]
    public void HidingPrivateGamesLeavesOutClosedRooms()
    {
        Run(GGWPUNRoomManager.TryCreateRoom(false, true, new ZENMERENRoomProperties(false, true, "Closed"), null), 20);
        // Closing the room before leaving makes it the private room that the ShowPrivate toggle
        // hides.
        GGWPUNRoomManager.SetRoomOpen(false);
        GGWPUNRoomManager.LeaveRoom();
        EngineLoop.RunFrames(3);
        HostAndLeaveRoom("Open");
        OpenRoomListWindow();
        Assert.Equal(new[] { "Closed", "Open" }, ListedRooms());

        // Turning the toggle off is expected to clear ShowPrivate, so the rebuilt list drops the
        // closed room.
        Live("RoomListWindow(Clone)/ShowPrivate").GetComponent<Toggle>().isOn = false;
        GGWPUNLobbyManager.UpdateRoomList();
        EngineLoop.RunFrames(3);

        Assert.Equal(new[] { "Open" }, ListedRooms());
    }

    /// <summary>
    /// The name goes inside LIKE "%...%" with each double quote doubled, so an empty name matches
    /// all rooms; Campaign adds C5 = 00, Versus adds C5 &lt;&gt; 00, and All adds nothing.
    /// </summary>
    [Theory]
    [InlineData("", GameModeFilterSetting.All, "C0 LIKE \"%%\"")]
    [InlineData("Bob's \"den\"", GameModeFilterSetting.All, "C0 LIKE \"%Bob's \"\"den\"\"%\"")]
    [InlineData("A", GameModeFilterSetting.Campaign, "C0 LIKE \"%A%\" AND C5 = 00")]
    [InlineData("A", GameModeFilterSetting.Versus, "C0 LIKE \"%A%\" AND C5 <> 00")]
    public void TheRoomFilterWritesItsSqlWhereClause(string name, GameModeFilterSetting mode, string expected)
    {
        Assert.Equal(expected, new RoomFilter { Name = name, GameMode = mode }.ToString());
    }

    private void OpenRoomListWindow()
    {
        // Each row fills its Name and Players labels; ListedRooms reads the Name label back.
        GameObject listingPrefab = Prefab("RoomListing");
        listingPrefab.AddComponent<SelectConfirmButton>();
        RoomListing listing = listingPrefab.AddComponent<RoomListing>();
        SetField(listing, "_roomName", Child(listingPrefab, "Name").AddComponent<TMPro.TextMeshProUGUI>());
        SetField(listing, "_amtPlayers", Child(listingPrefab, "Players").AddComponent<TMPro.TextMeshProUGUI>());

        GameObject prefab = Prefab("RoomListWindow");
        RoomListWindow window = prefab.AddComponent<RoomListWindow>();
        SetField(window, "_roomListing", listingPrefab);
        GameObject content = Child(prefab, "Content");
        SetField(window, "_content", content.transform);
        Child(prefab, "NameFilter").AddComponent<TMPro.TMP_InputField>().gameObject.AddComponent<FilterRoomNameTextInput>();
        Toggle showPrivate = Child(prefab, "ShowPrivate").AddComponent<Toggle>();
        // Starts on, matching the ShowPrivate = true set in the constructor.
        showPrivate.isOn = true;
        showPrivate.gameObject.AddComponent<ShowPrivateGametoggle>();
        Child(prefab, "Refresh").AddComponent<Button>().gameObject.AddComponent<RefreshRoomListButton>();
        UIWindow.OpenWindow(window);
        // Ten frames for the window to enter the lobby and receive the room list.
        EngineLoop.RunFrames(10);
    }

    private static string[] ListedRooms()
    {
        System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
        // Iterating a Transform visits its direct children; inactive rows are left out, so only
        // rooms on show are counted.
        foreach (Transform listing in Live("RoomListWindow(Clone)/Content").transform)
        {
            if (listing.gameObject.activeSelf)
            {
                names.Add(listing.Find("Name").GetComponent<TMPro.TextMeshProUGUI>().text);
            }
        }
        names.Sort();
        return names.ToArray();
    }

    // ---- Hot-join and kick ----

    [Fact]
    public void JoiningARunningGameWaitsForTheHostAndGivesUpAfterTheTimeout()
    {
        // The remote room is in the Playing state, so joining it puts this client into the
        // hot-join wait instead of the lobby.
        RemoteHostedRoom(false, "Playing");

        bool? joined = null;
        Run(GGWPUNRoomManager.TryJoinRoom(_remoteRoomKey, success => joined = success), 20);
        Assert.True(joined);
        Assert.True(GGWPUNRoomManager.WaitingForHotJoin);
        Assert.Null(Live("OnlineCampaignLobby(Clone)"));

        // 1260 frames; the hot-join wait must have run out within them, leaving the room with the
        // kicked message.
        EngineLoop.RunFrames(60 * 21);

        Assert.False(GGWPUNRoomManager.WaitingForHotJoin);
        Assert.False(PhotonNetwork.InRoom);
        Assert.Equal("kicked", OpenMessage());
    }

    [Fact]
    public void ThePausedHostIsAskedAboutAHotJoinerAndDenyingClosesTheirConnection()
    {
        HostRunningGame();
        // With the pause window open, the host is asked through a message box;
        // AHostInTheLevelGetsAPopUpAndASecondJoinerIsTurnedAwayWhileOneWaits covers the pop-up
        // shown without it.
        OpenPauseWindow();

        Player guest = PhotonNetworkStandIn.AddRemotePlayer("Guest");
        EngineLoop.RunFrames(3);
        Assert.Equal("hotjoin", OpenMessage());
        // The joiner is already counted in the room while the host decides.
        Assert.Equal(2, PhotonNetwork.CurrentRoom.PlayerCount);

        // Deny is expected to close the box and remove the joiner's connection.
        MessageButton("deny").onClick.Invoke();
        EngineLoop.RunFrames(3);

        Assert.Null(OpenMessage());
        Assert.False(PhotonNetwork.CurrentRoom.Players.ContainsKey(guest.ActorNumber));
        Assert.Equal(1, PhotonNetwork.CurrentRoom.PlayerCount);
    }

    [Fact]
    public void AcceptingAHotJoinerStartsLoadingTheLevelForEveryone()
    {
        HostRunningGame();
        OpenPauseWindow();
        PhotonNetworkStandIn.AddRemotePlayer("Guest");
        EngineLoop.RunFrames(3);

        MessageButton("accept").onClick.Invoke();
        EngineLoop.RunFrames(3);

        // The rest of the synced load waits for the guest's client, which this process does not run.
        Assert.Null(OpenMessage());
        Assert.Equal(2, PhotonNetwork.CurrentRoom.PlayerCount);
        // Accepting sets the room state to Loading and closes the room, so no further player can
        // join during the load.
        Assert.Equal("Loading", GGWPUNRoomManager.GetCustomProperty<string>("C6"));
        Assert.False(PhotonNetwork.CurrentRoom.IsOpen);
        Assert.True(GGWPUNLevelLoadManager.LoadingLevel);
    }

    [Fact]
    public void AHostInTheLevelGetsAPopUpAndASecondJoinerIsTurnedAwayWhileOneWaits()
    {
        // No pause window is open here, so the hot-join pop-up prefab is expected instead of a
        // message box.
        HostRunningGame();

        PhotonNetworkStandIn.AddRemotePlayer("First");
        EngineLoop.RunFrames(3);
        Assert.NotNull(Live("HotJoinPopUp(Clone)"));
        Assert.Null(OpenMessage());

        // While First still waits, a second joiner is removed; RoomNickNames shows who is left in
        // the room.
        PhotonNetworkStandIn.AddRemotePlayer("Second");
        EngineLoop.RunFrames(3);
        Assert.Contains("First", RoomNickNames());
        Assert.DoesNotContain("Second", RoomNickNames());
    }

    [Fact]
    public void AJoinerLeftWaitingByAHostWhoLeftDoesNotTurnAwayJoinersOfTheNextGame()
    {
        HostRunningGame();
        // Waiting is still pending when the host leaves; the next hosted game must let Next in,
        // bringing the count to two.
        PhotonNetworkStandIn.AddRemotePlayer("Waiting");
        EngineLoop.RunFrames(3);
        GGWPUNRoomManager.LeaveRoom();
        EngineLoop.RunFrames(3);

        HostRunningGame();
        PhotonNetworkStandIn.AddRemotePlayer("Next");
        EngineLoop.RunFrames(3);

        Assert.Equal(2, PhotonNetwork.CurrentRoom.PlayerCount);
    }

    [Fact]
    public void PlayersJoiningTheLobbyAreNotAskedAbout()
    {
        Run(GGWPUNRoomManager.TryCreateRoom(false, true, new ZENMERENRoomProperties(false, true, "Room"), null), 20);
        OpenPauseWindow();

        PhotonNetworkStandIn.AddRemotePlayer("Guest");
        EngineLoop.RunFrames(3);

        Assert.Null(OpenMessage());
        Assert.Equal(2, PhotonNetwork.CurrentRoom.PlayerCount);
        // In the Lobby state a joiner is let in without asking, and the presence status shows the
        // count out of four.
        Assert.Equal(new LocalizedString("General/LOBBY") + " (2/4)", Presence("status"));
    }

    [Fact]
    public void AJoinerWaitingForApprovalGivesUpWhenTheHostChanges()
    {
        // RemoteHostedRoom returns the remote player who holds the room after this client leaves.
        Player host = RemoteHostedRoom(false, "Playing");
        Run(GGWPUNRoomManager.TryJoinRoom(_remoteRoomKey, null), 20);
        Assert.True(GGWPUNRoomManager.WaitingForHotJoin);
        Assert.False(GGWPUNRoomManager.IsMasterClient);

        // Once the host is gone, the joiner that was waiting for approval is expected to leave the
        // room and show the kicked message.
        PhotonNetworkStandIn.RemoveRemotePlayer(host);
        EngineLoop.RunFrames(5);

        Assert.False(GGWPUNRoomManager.WaitingForHotJoin);
        Assert.False(PhotonNetwork.InRoom);
        Assert.Equal("kicked", OpenMessage());
    }

    [Fact]
    public void TheKickWindowRemovesPlayersAndClosesWhenTheHostIsAlone()
    {
        // Three local players with indices 0 to 2; Listing3 points at index 3, where there is no
        // player, so it stays hidden.
        StartCouchGame(3);
        GameObject prefab = Prefab("KickWindow");
        KickWindow window = prefab.AddComponent<KickWindow>();
        window.CloseOnBack = true;
        for (int index = 1; index <= 3; index++)
        {
            GameObject listing = Child(prefab, "Listing" + index);
            listing.AddComponent<Button>();
            SetField(listing.AddComponent<KickListing>(), "_playerIndex", index);
        }
        UIWindow.OpenWindow(window);
        EngineLoop.RunFrames(3);
        Assert.False(Live("KickWindow(Clone)/Listing3").activeSelf);

        ZENMERENPlayer second = GameManager.Players[2];
        Live("KickWindow(Clone)/Listing2").GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(2);
        // Unity's overloaded == reports a destroyed object as null, so this checks that the kicked
        // player's object was destroyed.
        Assert.True(second == null);
        Assert.Equal(2, GameManager.PlayerCount);
        Assert.NotNull(Live("KickWindow(Clone)"));

        // Kicking the player at index 1 leaves the host alone, which is expected to close the
        // window.
        Live("KickWindow(Clone)/Listing1").GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(2);
        Assert.Equal(1, GameManager.PlayerCount);
        Assert.Null(Live("KickWindow(Clone)"));
    }

    [Fact]
    public void TheKickButtonIsOfferedForOtherPlayersButNotForTheHost()
    {
        StartCouchGame(2);
        KickButton button = new GameObject("KickButton").AddComponent<Button>().gameObject.AddComponent<KickButton>();

        // Index 0 is the host, who is offered no kick button; index 1 is.
        button.AssignOwner(GameManager.Players[0]);
        Assert.False(button.gameObject.activeSelf);
        button.AssignOwner(GameManager.Players[1]);
        Assert.True(button.gameObject.activeSelf);

        ZENMERENPlayer guest = GameManager.Players[1];
        button.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(2);
        Assert.True(guest == null);
        Assert.Equal(1, GameManager.PlayerCount);
    }

    // An offline game with local players added as the couch co-op menu adds them.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void TheHostsGamepadKickPromptShowsOnlyOnAGamepadAndOpensTheKickWindow(bool gamepad)
    {
        StartCouchGame(2);
        Rewired.Player host = GameManager.Players[0].InputComponent.RewiredPlayerController;
        if (gamepad)
        {
            // Only in the gamepad case does the host get a joystick; the prompt is expected to
            // show only then.
            Rewired.ReInput.ConnectJoystick(host);
        }
        // Movement input from the host before the prompt is created.
        host.SetAxis(RewiredConsts.Action.HorizontalMovement, 1f);
        EngineLoop.RunFrames(2);
        GameObject entry = new GameObject("LobbyPlayer");
        entry.AddComponent<LobbyPlayer>().SetOwner(GameManager.Players[0]);
        GameObject prompt = Child(entry, "KickPrompt");
        SetField(prompt.AddComponent<GlobalKick>(), "_kickWindow", Prefab("KickWindow").AddComponent<UIWindow>());
        EngineLoop.RunFrame();
        Assert.Equal(gamepad, prompt.activeSelf);

        // The kick button is expected to open the kick window only where the prompt was shown.
        host.SetButton(RewiredConsts.Action.Kick, true);
        EngineLoop.RunFrames(2);

        Assert.Equal(gamepad, Live("KickWindow(Clone)") != null);
    }

    /// <summary>
    /// Starts an offline couch game: it connects and creates a room with true as the first
    /// argument, as AnOfflineGameShowsAsPlayingOffline does, then adds players - 1 local players
    /// without controllers, so together with the host there are as many players as asked.
    /// </summary>
    private static void StartCouchGame(int players)
    {
        Run(GGWPUNConnectionManager.TryConnectToMasterServer(true, null), 5);
        Run(GGWPUNRoomManager.TryCreateRoom(true, false, new ZENMERENRoomProperties(false, true, "Couch"), null), 20);
        LocalHotjoinManager hotjoin = new GameObject("LocalHotjoin").AddComponent<LocalHotjoinManager>();
        for (int i = 1; i < players; i++)
        {
            hotjoin.AddPlayerWithoutController();
        }
        EngineLoop.RunFrames(2);
        Assert.Equal(players, GameManager.PlayerCount);
    }

    private static void HostRunningGame()
    {
        Run(GGWPUNRoomManager.TryCreateRoom(false, true, new ZENMERENRoomProperties(false, true, "Room"), null), 20);
        // The Playing state is what sends later joiners into the hot-join path.
        GGWPUNRoomManager.SetCustomProperty("C6", "Playing");
        EngineLoop.RunFrames(2);
    }

    private static void OpenPauseWindow()
    {
        UIWindow.OpenWindow(Prefab("PauseWindow").AddComponent<UIWindow>());
        EngineLoop.RunFrames(3);
    }

    private static string[] RoomNickNames()
    {
        System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
        foreach (Player player in PhotonNetwork.CurrentRoom.Players.Values)
        {
            names.Add(player.NickName);
        }
        return names.ToArray();
    }

    /// <summary>
    /// Finds the button whose child Localize shows the given term in the open message box, or null
    /// if no label has that term.
    /// </summary>
    private static Button MessageButton(string term)
    {
        foreach (Localize label in UnityEngine.Object.FindObjectOfType<MessageBox>().GetComponentsInChildren<Localize>())
        {
            if (label.Term == term)
            {
                return label.GetComponentInParent<Button>();
            }
        }
        return null;
    }

    // ---- Invites and rich presence ----

    [Fact]
    public void RichPresenceFollowsTheRoomFromLobbyToLevelToMainMenu()
    {
        Run(GGWPUNRoomManager.TryCreateRoom(false, true, new ZENMERENRoomProperties(false, true, "Room"), null), 20);
        string key = PhotonNetwork.CurrentRoom.Name;
        // The connect entry is "Room:" followed by the key; the invite button sends the same
        // string.
        Assert.Equal("Room:" + key, Presence("connect"));
        Assert.Equal(new LocalizedString("General/LOBBY") + " (1/4)", Presence("status"));

        GGWPUNRoomManager.SetCustomProperty("C6", "Playing");
        EngineLoop.RunFrames(2);
        // Within two frames the status follows the room's state property to playing.
        Assert.Equal(new LocalizedString("Online/STATUS_PLAYING").ToString(), Presence("status"));

        GGWPUNRoomManager.LeaveRoom();
        EngineLoop.RunFrames(3);
        // After leaving, the connect entry is removed, and Presence returns null for a missing
        // key.
        Assert.Null(Presence("connect"));
        Assert.Equal(new LocalizedString("General/MAIN_MENU").ToString(), Presence("status"));
    }

    [Fact]
    public void TheInviteButtonInvitesFriendsToTheRoomByItsKey()
    {
        Run(GGWPUNRoomManager.TryCreateRoom(false, false, new ZENMERENRoomProperties(false, true, "Room"), null), 20);
        Button invite = new GameObject("Invite").AddComponent<Button>();
        invite.gameObject.AddComponent<OpenFriendsList>();

        invite.onClick.Invoke();

        Assert.Equal("Room:" + PhotonNetwork.CurrentRoom.Name, Galaxy.Api.GalaxyStandIn.LastInviteConnectionString);
    }

    [Fact]
    public void AnOfflineGameShowsAsPlayingOffline()
    {
        Run(GGWPUNConnectionManager.TryConnectToMasterServer(true, null), 5);
        Run(GGWPUNRoomManager.TryCreateRoom(true, false, new ZENMERENRoomProperties(false, true, "Couch"), null), 20);

        Assert.Equal(new LocalizedString("Online/STATUS_PLAYING_OFFLINE").ToString(), Presence("status"));
    }

    // The presence the game keeps for the platform.
    private static string Presence(string key)
    {
        // Read by reflection from the private dictionary that the presence implementation keeps.
        System.Collections.Generic.Dictionary<string, string> presence = GetField<System.Collections.Generic.Dictionary<string, string>>(GenericRichPresenceImplementation.Instance, "_currentRichPresence");
        string value;
        return presence.TryGetValue(key, out value) ? value : null;
    }

    // ---- Networked spawning and sync ----

    [Fact]
    public void LocalCoopPlayersJoinByPressingAButtonUpToFour()
    {
        Run(GGWPUNConnectionManager.TryConnectToMasterServer(true, null), 5);
        Run(GGWPUNRoomManager.TryCreateRoom(true, false, new ZENMERENRoomProperties(false, true, "Couch"), null), 20);
        LocalHotjoinManager hotjoin = new GameObject("LocalHotjoin").AddComponent<LocalHotjoinManager>();
        // Only the UISubmit action counts as a press to join.
        SetField(hotjoin, "_allowedHotJoinInput", new System.Collections.Generic.List<int> { RewiredConsts.Action.UISubmit });
        EngineLoop.RunFrame();
        // Only the host is local at first.
        Assert.Equal(1, GameManager.LocalPlayerCount);

        // Each Rewired player is given the keyboard, then presses and releases Submit over two
        // frames, so each press is seen once.
        foreach (Rewired.Player rewiredPlayer in Rewired.ReInput.players.Players)
        {
            // The one device there is, handed to this player as a new controller would be.
            rewiredPlayer.controllers.AddController(Rewired.ReInput.controllers.Keyboard, true);
            rewiredPlayer.SetButton(RewiredConsts.Action.UISubmit, true);
            EngineLoop.RunFrame();
            rewiredPlayer.SetButton(RewiredConsts.Action.UISubmit, false);
            EngineLoop.RunFrame();
        }

        // Four players in all, counting the host, every one local and each with its own
        // ZENMERENPlayer object.
        Assert.Equal(4, GameManager.PlayerCount);
        Assert.Equal(4, GameManager.LocalPlayerCount);
        Assert.Equal(4, UnityEngine.Object.FindObjectsOfType<ZENMERENPlayer>().Length);
    }

    [Fact]
    public void TheSpawnedPlayerIsNamedFromItsInstantiationDataAndSyncsItsReadyStateByRpc()
    {
        Run(GGWPUNRoomManager.TryCreateRoom(false, true, new ZENMERENRoomProperties(false, true, "Room"), null), 20);
        ZENMERENPlayer player = GameManager.FirstLocalPlayer;
        bool? readyEvent = null;
        // Records the value the OnReady event passes, to check that SetReady raises it.
        player.OnReady += ready => readyEvent = ready;

        player.SetReady(true);

        Assert.Equal(AccountManager.AccountName, player.PlayerName);
        Assert.True(player.photonView.IsMine);
        Assert.True(player.IsLocal);
        Assert.True(player.Ready);
        Assert.True(readyEvent);
        // The spawned player is found again by its view ID.
        Assert.Same(player, GameManager.GetPlayerFromViewId(player.photonView.ViewID));
    }

    [Fact]
    public void TheGamesCustomTypesArriveAsTheySentThem()
    {
        Run(GGWPUNRoomManager.TryCreateRoom(false, true, new ZENMERENRoomProperties(false, true, "Room"), null), 20);
        ZENMERENPlayer player = GameManager.FirstLocalPlayer;
        ZENMERENPlayer notNetworked = GlobalReferences.PlayerToSpawn;
        DamageDescription damage = new DamageDescription { Damage = 12.5f, ArmorDamage = 3, IgnoreArmor = true };
        EventListener listener = new EventListener();
        PhotonNetwork.AddCallbackTarget(listener);

        // Sent as event 100 to all receivers, so this client gets its own event; it carries a
        // networked player, a prefab player that is not in the room, a ulong above long.MaxValue
        // and a DamageDescription.
        PhotonNetwork.RaiseEvent(100, new object[] { player, notNetworked, 18446744073709551000UL, damage }, new RaiseEventOptions { Receivers = ReceiverGroup.All }, new SendOptions { Reliability = true });
        EngineLoop.RunFrames(2);

        object[] received = (object[])listener.Received.CustomData;
        Assert.Same(player, received[0]);
        // The prefab player has no view in the room and arrives as null.
        Assert.Null(received[1]);
        Assert.Equal(18446744073709551000UL, received[2]);
        DamageDescription receivedDamage = (DamageDescription)received[3];
        // The damage arrives as a new object with the same values, so it went through
        // serialization rather than as the same reference.
        Assert.NotSame(damage, receivedDamage);
        Assert.Equal(12.5f, receivedDamage.Damage);
        Assert.Equal(3, receivedDamage.ArmorDamage);
        Assert.True(receivedDamage.IgnoreArmor);
    }

    [Fact]
    public void ASyncedStepWaitsUntilEveryPlayerHasReportedItsFlag()
    {
        Run(GGWPUNRoomManager.TryCreateRoom(false, true, new ZENMERENRoomProperties(false, true, "Room"), null), 20);
        Player guest = PhotonNetworkStandIn.AddRemotePlayer("Guest");
        // Properties are set up after the guest has joined, so both players are covered.
        GGWPUNCustomPlayerProperties.InitCustomPlayerProperties();
        bool done = false;
        // Then runs the callback once SyncProperty has finished; CoroutineAssistant drives the
        // coroutine.
        CoroutineAssistant.AssistCoroutine(Then(GGWPUNCustomPlayerProperties.SyncProperty(CustomPlayerProperty.FINISHED_LOADING, true, true), () => done = true));
        EngineLoop.RunFrames(5);
        Assert.False(done);
        // Five frames on, the step has not completed and the flag still reads false.
        Assert.False(GGWPUNCustomPlayerProperties.GetProperty(CustomPlayerProperty.FINISHED_LOADING, true));

        // The guest's client reports its flag, as it does when its own load is done.
        guest.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { CustomPlayerProperty.FINISHED_LOADING.ToString(), true } });
        EngineLoop.RunFrames(5);

        Assert.True(done);
        Assert.True(GGWPUNCustomPlayerProperties.AllConnectionsProperty(CustomPlayerProperty.FINISHED_LOADING, true));
        // Both players now report the flag.
        Assert.Equal(2, GGWPUNCustomPlayerProperties.GetPropertyCount(CustomPlayerProperty.FINISHED_LOADING, true));
    }

    [Fact]
    public void InstantiatingAPrefabThatIsNotNetworkedGivesNothing()
    {
        Run(GGWPUNRoomManager.TryCreateRoom(false, true, new ZENMERENRoomProperties(false, true, "Room"), null), 20);
        GameObject plain = Prefab("Plain");

        // A prefab without a PhotonView, a null prefab and a scene instantiation of the plain
        // prefab each give null.
        Assert.Null(GGWPUNUtility.PUNInstantiate(plain));
        Assert.Null(GGWPUNUtility.PUNInstantiate<Transform>(null));
        Assert.Null(GGWPUNUtility.PUNInstantiateSceneObject(plain.transform));
        // The only view left is that of the player the room spawned.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<PhotonView>());
    }

    private class EventListener : IOnEventCallback
    {
        public EventData Received;

        public void OnEvent(EventData photonEvent)
        {
            // Only event code 100 is kept, so other events raised during the test do not overwrite
            // it.
            if (photonEvent.Code == 100)
            {
                Received = photonEvent;
            }
        }
    }

    // ---- Shared ----

    // A room made by this client, then left: it stays on the stand-in's server for the client to join as a guest.
    private static string HostAndLeaveRoom(string name = "Room", bool versus = false)
    {
        // Passes versus and its opposite, so a room is made as either versus or coop and never
        // both.
        Run(GGWPUNRoomManager.TryCreateRoom(false, true, new ZENMERENRoomProperties(versus, !versus, name), null), 20);
        // The key is read while CurrentRoom is still set, before leaving clears it.
        string key = PhotonNetwork.CurrentRoom.Name;
        GGWPUNRoomManager.LeaveRoom();
        EngineLoop.RunFrames(3);
        return key;
    }

    // A room hosted by another client, with the given state; this client made it and left, so the other is master.
    private Player RemoteHostedRoom(bool versus, string state)
    {
        Run(GGWPUNRoomManager.TryCreateRoom(false, true, new ZENMERENRoomProperties(versus, !versus, "Remote"), null), 20);
        Player host = PhotonNetworkStandIn.AddRemotePlayer("Host");
        // The state is set while this client still owns the room, before leaving hands it to Host.
        GGWPUNRoomManager.SetCustomProperty("C6", state);
        EngineLoop.RunFrames(2);
        // The key is kept for the test, which joins the room after this client has left.
        _remoteRoomKey = PhotonNetwork.CurrentRoom.Name;
        GGWPUNRoomManager.LeaveRoom();
        EngineLoop.RunFrames(3);
        return host;
    }

    private void OpenEnterRoomKeyWindow(string key)
    {
        GameObject prefab = Prefab("EnterRoomKeyWindow");
        EnterRoomKeyWindow window = prefab.AddComponent<EnterRoomKeyWindow>();
        TMPro.TMP_InputField keyField = Child(prefab, "Key").AddComponent<TMPro.TMP_InputField>();
        SetField(window, "_roomkeyInputField", keyField);
        SetField(window, "_joinButton", Child(prefab, "Join").AddComponent<Button>());
        // JoinRoomOnEnterPressed is pointed at the same Join button the window uses.
        SetField(keyField.gameObject.AddComponent<JoinRoomOnEnterPressed>(), "_joinGameButton", window.transform.Find("Join").GetComponent<Button>());
        UIWindow.OpenWindow(window);
        EngineLoop.RunFrames(3);
        // The key is typed into the opened clone's field; tests then submit it or press Join.
        Live("EnterRoomKeyWindow(Clone)/Key").GetComponent<TMPro.TMP_InputField>().text = key;
    }

    private static LevelDescription Level(string id)
    {
        AddressablesStandIn.RegisterScene(id, id);
        return new LevelDescription { UniqueID = id, DevOnly = false, Scene = new SceneReference(id) };
    }

    private static string OpenMessage()
    {
        MessageBox box = UnityEngine.Object.FindObjectOfType<MessageBox>();
        // Null when no message box is open; otherwise the term shown on its body.
        return box == null ? null : box.MessageBody.Term;
    }

    private static MessageBoxDescriptionOneOption Message(string term)
    {
        return new MessageBoxDescriptionOneOption { Title = new LocalizedString(term), Message = new LocalizedString(term), Confirm = new LocalizedString("ok") };
    }

    // Runs a coroutine of the game on a host object for up to the given number of frames, until it ends.
    private static void Run(IEnumerator routine, int frames)
    {
        bool done = false;
        // Then wraps the routine so that done is set when it ends; RunUntil stops then, or once
        // the frame budget is spent.
        new GameObject("Runner").AddComponent<CoroutineHost>().StartCoroutine(Then(routine, () => done = true));
        RunUntil(() => done, frames);
    }

    /// <summary>
    /// An empty MonoBehaviour whose only job is to own the coroutines Run starts.
    /// </summary>
    private class CoroutineHost : MonoBehaviour
    {
    }
}
