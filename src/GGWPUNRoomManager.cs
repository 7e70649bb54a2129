/*
 * Runs Photon room creation and joining as coroutines that drive a loading screen, and answers
 * room and matchmaking callbacks through one instance registered in the static constructor. Each
 * join path awaits a master-server connection, sends the Photon request, polls JoiningRoom until
 * the client state settles and reports InRoom to the caller. Room settings travel as custom
 * properties: the creator writes them in BuildRoomProperties, the master client pushes level and
 * versus changes, and other clients copy them into GameSettings. A client joining a room past its
 * lobby waits as a hot joiner, while the master client holds one pending joiner for the local
 * player to accept or kick.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using I2.Loc;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Implements both Photon callback interfaces so the single _instance receives room events once
/// PhotonNetwork.AddCallbackTarget has registered it.
/// </summary>
public class GGWPUNRoomManager : IInRoomCallbacks, IMatchmakingCallbacks
{
    public delegate void          OnPlayerRoomEvent(Player player);
    /// <summary>
    /// Raised from OnPlayerEnteredRoom before rich presence is updated and before any hot-join
    /// handling.
    /// </summary>
    public         OnPlayerRoomEvent OnPlayerJoinedRoomEvent;
    /// <summary>
    /// Raised from OnPlayerLeftRoom after the pending joiner, if it was the leaving player, has
    /// been released.
    /// </summary>
    public         OnPlayerRoomEvent OnPlayerLeftRoomEvent;
    /// <summary>
    /// Static, unlike the two per-instance events, and raised first in OnMasterClientSwitched.
    /// </summary>
    public static  OnPlayerRoomEvent OnMasterClientChanged;

    /// <summary>
    /// Created once by the static constructor; Instance has no setter, so other code can only read
    /// it.
    /// </summary>
    private static GGWPUNRoomManager _instance = null;
    public static GGWPUNRoomManager Instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// True from the moment TryJoinRoom lands in a room that is not in its lobby state until
    /// UnbindHotJoined runs, which happens on level load, on timeout, on a master-client switch or
    /// on leaving the room.
    /// </summary>
    public static bool WaitingForHotJoin {
        get;
        private set;
    } = false;

    /// <summary>
    /// Handle of the running HotJoinTimeout so UnbindHotJoined can stop it once the hot join
    /// resolves; null when no timeout is running.
    /// </summary>
    private static Coroutine _hotJoinTimeoutCoroutine = null;

    /// <summary>
    /// Set by OnJoinRoomFailed and reset to 0 at the start of TryJoinRoom, so after a failed join
    /// it holds that join's Photon return code, which TryJoinRoomFromInvite_Enumerator compares
    /// with ErrorCode.GameFull.
    /// </summary>
    public static short LastPhotonErrorCode = 0;

    /// <summary>
    /// The one player the master client is currently deciding on; while it is set, the master
    /// client disconnects any further player entering a room outside its lobby state.
    /// </summary>
    private static Player        _playerWaitingToJoin = null;
    /// <summary>
    /// The accept-or-kick box for the pending player, kept so UnlinkWaitingPlayer can detach its
    /// listener and close it.
    /// </summary>
    private static MessageBox    _joiningMessageBox = null;
    /// <summary>
    /// Character set for the random part of a room key; each character after the first is picked
    /// uniformly from these 33 characters.
    /// </summary>
    private static string        _validTokens = "ABCDEFGHJKLMNPQRSTUVWXYZ123456789";
    /// <summary>
    /// TryJoinRoom rejects any room name whose length differs from this before it connects.
    /// </summary>
    public const int ROOMKEY_LENGTH = 5;
    public const int MAX_PLAYERS    = 4;

    //loadingscreen progressdefs
    private const float LOADING_SCREEN_PROGRESS_Base = 0.1f;
    /// <summary>
    /// Progress fractions passed to LoadingScreen at fixed points: the base value on opening, this
    /// one after the master-server connection attempt, and the complete value once the client stops
    /// joining.
    /// </summary>
    private const float LOADING_SCREEN_PROGRESS_CONNECTTOMASTERSERVER = 0.3f;
    private const float LOADING_SCREEN_PROGRESS_COMPLETE = 1.0f;
    /// <summary>
    /// Seconds a hot joiner waits in HotJoinTimeout for the master client to load a level before
    /// leaving the room.
    /// </summary>
    private const float HOTJOIN_TIMEOUT_DURATION = 20f;

    /// <summary>
    /// Runs once, before the first use of any static member, so the first access registers the
    /// instance with Photon and sets the nickname from AccountManager at that moment only.
    /// </summary>
    static GGWPUNRoomManager()
    {
        if (_instance == null)
        {
            _instance = new GGWPUNRoomManager();
            PhotonNetwork.AddCallbackTarget(_instance);
            PhotonNetwork.NickName = AccountManager.AccountName;
        }
    }

    public static bool InRoom
    {
        get { return PhotonNetwork.InRoom; }
    }

    public static bool IsMasterClient
    {
        get { return PhotonNetwork.IsMasterClient; }
    }

    public static bool JoiningRoom
    {
        get
        {
            // Treats the server hop states as still joining, so the wait loops after
            // CreateRoom/JoinRoom do not end while the client is switching servers.
            return PhotonNetwork.NetworkClientState == ClientState.Joining || PhotonNetwork.NetworkClientState == ClientState.DisconnectingFromMasterServer || PhotonNetwork.NetworkClientState == ClientState.ConnectingToGameServer;
        }
    }

    /// <summary>
    /// True only when room key C6 equals "Lobby", the value BuildRoomProperties writes at creation;
    /// outside a room GetCustomProperty returns null, so this is false.
    /// </summary>
    public static bool IsInLobby
    {
        get
        {
            return (GetCustomProperty<string>("C6") == "Lobby");
        }
    }

    /// <summary>
    /// Set by TryCreateRoom just before the create request; the join paths do not set it.
    /// </summary>
    public static ZENMERENRoomProperties CurrentProperties {
        get; protected set;
    }

    #region    API

    /// <summary>
    /// Opens the loading screen, connects, creates a room named by a fresh random key, then waits
    /// for the join and for LoadingScreen.HoldOpen before closing and reporting InRoom; isPublic
    /// sets room visibility and offline goes to the connection attempt.
    /// </summary>
    public static IEnumerator TryCreateRoom(bool offline, bool isPublic, ZENMERENRoomProperties properties, UnityAction<bool> onCompleteCLKB, GameObject loadingScreenInfo = null)
    {
        LoadingScreen.Open(LoadingType.JoiningRoom, loadingScreenInfo);
        LoadingScreen.SetLoadingProgress(LOADING_SCREEN_PROGRESS_Base);

        var success = false;
        // Set before connecting; BuildRoomProperties itself picks the C5 value from
        // properties.IsVersus.
        GameSettings.IsVersus = (properties.IsVersus);
        yield return GGWPUNConnectionManager.TryConnectToMasterServer(offline, connectionSuccess => { success = connectionSuccess; });
        LoadingScreen.SetLoadingProgress(LOADING_SCREEN_PROGRESS_CONNECTTOMASTERSERVER);

        // On failure the callback gets false and the screen closes; no room request is sent.
        if (!success)
        {
            if (onCompleteCLKB != null)
                onCompleteCLKB(false);

            LoadingScreen.Close();
            yield break;
        }

        string randomRoomKey = GenerateRandomRoomKey(ROOMKEY_LENGTH);

        // Marks a level as loading before the request; OnCreateRoomFailed, and OnJoinedRoom on the
        // master client, clear it again.
        GGWPUNLevelLoadManager.SetLoadingLevel(true);

        Hashtable roomProperties = BuildRoomProperties(properties);

        CurrentProperties = properties;
        // Every property key is also listed for the lobby, so lobby listings and JoinRandomRoom
        // filters can match on all of them.
        PhotonNetwork.CreateRoom(randomRoomKey, new RoomOptions { CustomRoomPropertiesForLobby = roomProperties.Keys.Cast<string>().ToArray(), CustomRoomProperties = roomProperties, MaxPlayers = (byte)MAX_PLAYERS, IsVisible = isPublic }, GGWPUNLobbyManager.DefaultLobby);
        // Polls once per frame; because the server hop states count as joining, the loop ends only
        // once the client is in the room or the attempt has failed.
        while (JoiningRoom)
            yield return null;

        LoadingScreen.SetLoadingProgress(LOADING_SCREEN_PROGRESS_COMPLETE);
        // WaitWhile checks HoldOpen every frame, so other code can keep the screen up after the
        // room is joined.
        yield return new WaitWhile(delegate { return LoadingScreen.HoldOpen; });

        LoadingScreen.Close();
        if (onCompleteCLKB != null)
            onCompleteCLKB(InRoom);
    }
    
    /// <summary>
    /// Maps the settings to keys C0, C1, C2, C3, C5 and C6; C5 holds the selected versus mode or
    /// VersusMode.None, and C6 starts as "Lobby", which IsInLobby and SetCorrectRichPresence test.
    /// </summary>
    private static Hashtable BuildRoomProperties(ZENMERENRoomProperties properties)
    {
        Hashtable roomProperties = new Hashtable();
        roomProperties.Add("C0", properties.DisplayName);
        roomProperties.Add("C1", Application.version);
        roomProperties.Add("C2", "Standalone");
        roomProperties.Add("C5", (properties.IsVersus ? GameSettings.SelectedVersusMode : VersusMode.None));
        roomProperties.Add("C3", GameSettings.SelectedLevel.UniqueID);
        roomProperties.Add("C6", "Lobby");
        return roomProperties;
    }

    /// <summary>
    /// Opens no loading screen; the same property set serves as an exact-match filter, so only
    /// rooms whose name, version, platform, mode, level and C6 all match are found, and 0 places no
    /// limit on max players.
    /// </summary>
    public static IEnumerator TryJoinRandomRoom(ZENMERENRoomProperties properties, UnityAction<bool> onCompleteCLKB)
    {
        var success = false;
        yield return GGWPUNConnectionManager.TryConnectToMasterServer(false, connectionSuccess => { success = connectionSuccess; });

        if (!success)
        {
            if (onCompleteCLKB != null)
                onCompleteCLKB(false);
            yield break;
        }

        GGWPUNLevelLoadManager.SetLoadingLevel(true);

        // Scene sync is turned on only in this path; the other join paths leave
        // AutomaticallySyncScene as it was.
        PhotonNetwork.AutomaticallySyncScene = true;
        PhotonNetwork.JoinRandomRoom(BuildRoomProperties(properties), 0);
        while (JoiningRoom)
            yield return null;

        if (onCompleteCLKB != null)
            onCompleteCLKB(InRoom);
    }

    /// <summary>
    /// Validates the key, switches region by its first character, connects and joins, then either
    /// opens the lobby window or enters the hot-join wait depending on C6; e.g. a key "ABCDE"
    /// selects the region for 'A' before connecting.
    /// </summary>
    public static IEnumerator TryJoinRoom(string roomName, UnityAction<bool> onCompleteCLKB)
    {
        // Cleared first so a code from an earlier failed join is never reported for this one,
        // including when validation below fails.
        LastPhotonErrorCode = 0;
        // A null, empty or wrongly sized key fails at once, before the loading screen opens.
        if (string.IsNullOrEmpty(roomName) || roomName.Length != ROOMKEY_LENGTH)
        {
            if (onCompleteCLKB != null)
                onCompleteCLKB(false);

            yield break;
        }

        LoadingScreen.Open(LoadingType.JoiningRoom);
        LoadingScreen.SetLoadingProgress(LOADING_SCREEN_PROGRESS_Base);

        WaitingForHotJoin = false;
        var success   = false;

        // The first key character is the region identifier written by GenerateRandomRoomKey, so
        // the client moves to the room's region before connecting.
        char roomPrefix = roomName.First();
        yield return GGWPUNConnectionManager.ChangeRegion(roomPrefix);
           
        yield return GGWPUNConnectionManager.TryConnectToMasterServer(false, connectionSuccess => { success = connectionSuccess;});
        LoadingScreen.SetLoadingProgress(LOADING_SCREEN_PROGRESS_CONNECTTOMASTERSERVER);
        // Proceeds when either the attempt reported success or the client is already connected.
        if (!success && !GGWPUNConnectionManager.IsConnected)
        {
            LoadingScreen.Close();
            if (onCompleteCLKB != null)
                onCompleteCLKB(false);
            yield break;
        }


        PhotonNetwork.JoinRoom(roomName);
        while (JoiningRoom)
            yield return null;

        LoadingScreen.SetLoadingProgress(LOADING_SCREEN_PROGRESS_COMPLETE);

        // A failed join closes the screen and reports false; callers read LastPhotonErrorCode for
        // the reason.
        if (!InRoom)
        {
            LoadingScreen.Close();
            if (onCompleteCLKB != null)
                onCompleteCLKB(false);
            yield break;
        }


        // C6 still equal to "Lobby" means the match has not started, so the lobby window opens;
        // otherwise the loading screen stays up with a waiting message while the client waits as a
        // hot joiner.
        if (IsInLobby)
        {
            GGWPUNLevelLoadManager.OpenLobbyWindow();
            LoadingScreen.Close();
        }
        else
        {
            // A later level load runs UnbindHotJoined, which removes this handler, clears
            // WaitingForHotJoin and stops the timeout.
            GGWPUNLevelLoadManager.OnLevelLoaded += UnbindHotJoined;
            WaitingForHotJoin = true;
            _hotJoinTimeoutCoroutine = CoroutineAssistant.AssistCoroutine(HotJoinTimeout());
            LoadingScreen.SetLoadingMessage(GlobalReferences.WaitingForHostResponse);
        }

        // In both the lobby and hot-join cases the callback gets true here, before a hot join is
        // settled.
        if (onCompleteCLKB != null)
            onCompleteCLKB(InRoom);
    }

    public static void TryJoinRoomFromInvite(string roomCode)
    {
        CoroutineAssistant.AssistCoroutine(TryJoinRoomFromInvite_Enumerator(roomCode));
    }

    /// <summary>
    /// Returns to the main menu, disconnects, re-checks authentication and then joins; a failed
    /// check or join sends the player back to the main menu with a message.
    /// </summary>
    public static IEnumerator TryJoinRoomFromInvite_Enumerator(string roomcode)
    {
        yield return GGWPUNLevelLoadManager.ReturnToMainMenu_Enumerator(false,true);

        GGWPUNConnectionManager.TryDisconnect();

        bool success = false;
        Debug.Log("Authentication check for invite");
        yield return GGWPUNConnectionManager.AuthenticationCheck(authSuccess =>
        {
            success = authSuccess;
        });
        if (!success)
        {
            GGWPUNLevelLoadManager.ReturnToMainMenu(null, GlobalReferences.GenericConnectionFailMessage);
            yield break;
        }
        Debug.Log($"Authentication check passed, attempting to join room {roomcode}");
        yield return TryJoinRoom(roomcode, a => {
            if (!a)
            {
                // A full room gets its own message; every other failure, including a malformed
                // key, gets the generic one.
                GGWPUNLevelLoadManager.ReturnToMainMenu(null, LastPhotonErrorCode == ErrorCode.GameFull ? GlobalReferences.RoomFullErrorMessage : GlobalReferences.GenericConnectionFailMessage);
            }
        });
    }

    /// <summary>
    /// Completes only if UnbindHotJoined has not stopped it within HOTJOIN_TIMEOUT_DURATION
    /// seconds; clearing the hot-join state before LeaveRoom makes OnLeftRoom skip its own hot-join
    /// cleanup, so the screen is closed here instead.
    /// </summary>
    private static IEnumerator HotJoinTimeout()
    {
        yield return new WaitForSeconds(HOTJOIN_TIMEOUT_DURATION);

        UnbindHotJoined();
        PhotonNetwork.LeaveRoom(true);
        LoadingScreen.Close();

        MessageBox.Create(GlobalReferences.KickedByHostFailMessage, null, null, true);
    }

    /// <summary>
    /// Undoes what TryJoinRoom set up for a hot join; running it again does nothing more, since
    /// removing an absent handler is a no-op and the handle is null-checked.
    /// </summary>
    private static void UnbindHotJoined()
    {
        GGWPUNLevelLoadManager.OnLevelLoaded -= UnbindHotJoined;
        WaitingForHotJoin = false;

        if(_hotJoinTimeoutCoroutine != null)
        {
            CoroutineAssistant.StopAssistedCoroutine(_hotJoinTimeoutCoroutine);
            _hotJoinTimeoutCoroutine = null;
        }
    }

    /// <summary>
    /// Only the master client of a joined room changes IsOpen; on other clients the call has no
    /// effect.
    /// </summary>
    public static void SetRoomOpen(bool roomOpen)
    {
        if (InRoom && IsMasterClient)
        { 
            PhotonNetwork.CurrentRoom.IsOpen = roomOpen;
        }
    }

    public static void LeaveRoom()
    {
        // Passes true for Photon's becomeInactive flag, as the hot-join paths do.
        PhotonNetwork.LeaveRoom(true);
    }
    #endregion API

    #region Callbacks

    /// <summary>
    /// Notifies listeners, and if this client became master it starts forwarding level and versus
    /// changes into room properties; a hot joiner still waiting treats the switch as a refusal and
    /// leaves with the kicked-by-host message.
    /// </summary>
    public void OnMasterClientSwitched(Player newMasterClient)
    {
        if (OnMasterClientChanged != null)
            OnMasterClientChanged(newMasterClient);

        if (IsMasterClient)
        {
            LinkDelegatesForRoomProperties();
        }

        if (WaitingForHotJoin)
        {
            UnbindHotJoined();
            PhotonNetwork.LeaveRoom(true);
            MessageBox.Create(GlobalReferences.KickedByHostFailMessage, null, null, true);
        }
    }

    /// <summary>
    /// Past the lobby, the master client admits one joiner at a time: it records the newcomer, then
    /// shows the accept box now if paused, refuses at once during a cutscene, or else shows a popup
    /// and defers the box to the next pause.
    /// </summary>
    public void OnPlayerEnteredRoom(Player newPlayer)
    {
        if (OnPlayerJoinedRoomEvent != null)
            OnPlayerJoinedRoomEvent(newPlayer);

        SetCorrectRichPresence();



        if(IsMasterClient && !IsInLobby)
        {
            if (_playerWaitingToJoin != null)
            {
                //Kick out another player that tried to join while we are waiting for a response.
                PhotonNetwork.CloseConnection(newPlayer);
                return;
            }

            _playerWaitingToJoin = newPlayer;

            // A top window whose name contains the pause window name means the game is already
            // paused, so the box can appear at once.
            if (UIWindow.GetTopLevelWindow() && UIWindow.GetTopLevelWindow().name.Contains(GlobalReferences.PauseWindowName))
                CreateHotJoinMessageBox();
            else
            {
                if(Cutscenes.IsPlaying)
                {
                    //we are playing a video, autodeny
                    KickPlayerWaitingToJoin_Internal();
                    return;
                }

                // The OnPause subscription made here is removed again by UnlinkWaitingPlayer.
                GameObject.Instantiate(GlobalReferences.DefaultPopUpPrefab, CanvasManager.GetCanvasTransform());
                if (LevelManager.Instance)
                {
                    LevelManager.Instance.OnPause += CreateHotJoinMessageBox;
                }
            }
        }
    }

    /// <summary>
    /// Accept clears the pending player and reloads the selected level; both other callbacks kick
    /// the pending player, and the last one keeps the box so UnlinkWaitingPlayer can close it and
    /// hooks OnMessageBoxFilled to localization.
    /// </summary>
    void CreateHotJoinMessageBox()
    {
        MessageBox.Create(
            GlobalReferences.HotJoinMessageBoxDescription,
            () => { UnlinkWaitingPlayer(); GGWPUNLevelLoadManager.LoadLevel(GameSettings.SelectedLevel, null); },
            () => { KickPlayerWaitingToJoin_Internal(); },
            () => { KickPlayerWaitingToJoin_Internal(); },
            (MessageBox MB) => {
                _joiningMessageBox = MB;
                MB.MessageBody.LocalizeEvent.AddListener(OnMessageBoxFilled);
            });
    }

    /// <summary>
    /// Static entry point; does nothing before the instance exists or when no player is pending.
    /// </summary>
    public static void KickPlayerWaitingToJoin()
    {
        if (Instance != null)
        {
            Instance.KickPlayerWaitingToJoin_Internal();
        }
    }

    /// <summary>
    /// Disconnects the pending player and clears the pending state; with nobody pending it does
    /// nothing.
    /// </summary>
    protected void KickPlayerWaitingToJoin_Internal()
    {
        if (_playerWaitingToJoin != null)
        {
            PhotonNetwork.CloseConnection(_playerWaitingToJoin);
            UnlinkWaitingPlayer();
        }
    }

    /// <summary>
    /// Runs when the box body is localized, replacing the {playername} placeholder in
    /// Localize.MainTranslation with the pending player's nickname.
    /// </summary>
    void OnMessageBoxFilled()
    {
        Localize.MainTranslation = Localize.MainTranslation.Replace("{playername}", _playerWaitingToJoin.NickName);
    }

    /// <summary>
    /// Clears the pending joiner, drops the deferred OnPause subscription and closes any open box,
    /// which lets OnPlayerEnteredRoom take the next joiner.
    /// </summary>
    void UnlinkWaitingPlayer()
    {
        _playerWaitingToJoin = null;
        if (LevelManager.Instance)
        {
            LevelManager.Instance.OnPause -= CreateHotJoinMessageBox;
        }
        if (_joiningMessageBox)
        {
            _joiningMessageBox.MessageBody.LocalizeEvent.RemoveListener(OnMessageBoxFilled);
            _joiningMessageBox.Close();
            _joiningMessageBox = null;
        }
    }

    public void OnPlayerLeftRoom(Player otherPlayer)
    {
        SetCorrectRichPresence();

        // A pending request from the leaving player is dropped and its box closed before listeners
        // are told.
        if (_playerWaitingToJoin == otherPlayer)
        {
            UnlinkWaitingPlayer();
        }        

        if (OnPlayerLeftRoomEvent != null)
            OnPlayerLeftRoomEvent(otherPlayer);
    }

    /// <summary>
    /// Builds a multi-line text listing each changed key and value and passes it to LogVerbose.
    /// </summary>
    public void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps)
    {            
        string message = "Player " + targetPlayer.NickName + "(" + targetPlayer.ActorNumber + ") updated " + changedProps.Count + " properties \n{ \n";
        foreach (DictionaryEntry dictionaryEntry in changedProps)
        {
            message += "\t" + dictionaryEntry.Key + " - " + dictionaryEntry.Value + "\n";            
        }
        message += "}";
        LogVerbose(message);
    }

    /// <summary>
    /// Runs on the creating client, which Photon makes master client, so it starts forwarding level
    /// and versus changes into room properties.
    /// </summary>
    public void OnCreatedRoom()
    {
        LogVerbose("Created room");
        GameManager.CreateGame();
        LinkDelegatesForRoomProperties();
    }

    /// <summary>
    /// Subscribes to GameSettings changes so the master client's selections reach keys C3 and C5;
    /// OnLeftRoom removes them again.
    /// </summary>
    protected void LinkDelegatesForRoomProperties()
    {
        GameSettings.OnChangedSelectedLevel += OnSelectedLevelChanged;
        GameSettings.OnChangedVersusMode += OnVersusModeChanged;
    }

    protected void UnLinkDelegatesForRoomProperties()
    {
        GameSettings.OnChangedSelectedLevel -= OnSelectedLevelChanged;
        GameSettings.OnChangedVersusMode -= OnVersusModeChanged;
    }

    private void OnSelectedLevelChanged()
    {
        // Checked again because these handlers stay subscribed after master status passes to
        // another client.
        if(IsMasterClient)
        {
            SetCustomProperty("C3", GameSettings.SelectedLevel.UniqueID);
        }
    }

    private void OnVersusModeChanged()
    {
        if (IsMasterClient)
        {
            SetCustomProperty("C5", GameSettings.SelectedVersusMode);
        }
    }

    /// <summary>
    /// Clears the loading flag set in TryCreateRoom, which then sees InRoom false and reports
    /// failure.
    /// </summary>
    public void OnCreateRoomFailed(short returnCode, string message)
    {
        LogVerbose("Failed to create room");
        GGWPUNLevelLoadManager.SetLoadingLevel(false);
    }

    public void OnFriendListUpdate(List<FriendInfo> friendList)
    { }

    /// <summary>
    /// Runs on every client that joins, creator included: sets up level loading and the game,
    /// spawns the local player, copies room settings when not master, and only the master clears
    /// the loading flag.
    /// </summary>
    public void OnJoinedRoom()
    {
        LogVerbose("Joined room");

        if (GGWPUNLevelLoadManager.Init() == null)
        {
            LogVerbose("Failed to init level load manager");
        }

        GameManager.CreateGame();
        GameManager.SpawnLocalPlayer(true);

        ProcessCurrentRoomProperties();

        SetCorrectRichPresence();

        if (IsMasterClient)
        {
            GGWPUNLevelLoadManager.SetLoadingLevel(false);
        }
    }

    public void OnJoinRandomFailed(short returnCode, string message)
    {
        GGWPUNLevelLoadManager.SetLoadingLevel(false);
    }

    public void OnJoinRoomFailed(short returnCode, string message)
    {
        // Kept for TryJoinRoom's callers, e.g. ErrorCode.GameFull when the room already holds
        // MAX_PLAYERS.
        LastPhotonErrorCode = returnCode;
        GGWPUNLevelLoadManager.SetLoadingLevel(false);
    }

    /// <summary>
    /// Tears down in order: stops forwarding settings, drops any pending joiner, destroys the game,
    /// ends any hot-join wait with its loading screen, then sets main-menu presence.
    /// </summary>
    public void OnLeftRoom()
    {
        LogVerbose("Left room");

        UnLinkDelegatesForRoomProperties();

        // A request pending in the room just left must not turn away joiners of the next room.
        UnlinkWaitingPlayer();

        GameManager.DestroyGame();

        if (WaitingForHotJoin)
        {
            UnbindHotJoined();
            LoadingScreen.Close();
        }

        GenericRichPresenceImplementation.SetInMainMenu();
    }

    /// <summary>
    /// Offline play reports only the offline state; otherwise the room code is shown and the
    /// status, from statusOverride or the current C6 value, selects lobby presence with the player
    /// count out of MAX_PLAYERS, or playing. OnRoomPropertiesUpdate passes the changed C6 value as
    /// the override.
    /// </summary>
    protected void SetCorrectRichPresence(string statusOverride = null)
    {
        if (GGWPUNConnectionManager.IsInOfflineMode)
        {
            GenericRichPresenceImplementation.SetPlayingOffline();
            return;
        }

        GenericRichPresenceImplementation.SetRoomCode(PhotonNetwork.CurrentRoom.Name);
        string status = statusOverride == null ? GetCustomProperty<string>("C6") : statusOverride;
        if (status == "Lobby")
        {
            GenericRichPresenceImplementation.SetInLobby(PhotonNetwork.CurrentRoom.PlayerCount, MAX_PLAYERS);
        }
        else
        {
            GenericRichPresenceImplementation.SetPlaying();
        }
    }

    /// <summary>
    /// The first character is the current region identifier, which TryJoinRoom reads to switch
    /// region, and the loop starts at 1 so the key totals length characters; e.g. length 5 gives
    /// the region character plus 4 picks, 33^4 = 1,185,921 keys per region.
    /// </summary>
    protected static string GenerateRandomRoomKey(int length)
    {
        string randomRoomKey = "";

        randomRoomKey += GGWPUNConnectionManager.GetRegionCharacterIdentifier();

        for (int i = 1; i < length; i++)
        {
            // The int overload of Range excludes its maximum, so index stays within 0 to 32.
            int index = UnityEngine.Random.Range(0, _validTokens.Length);
            randomRoomKey += _validTokens.Substring(index, 1);
        }
        return randomRoomKey;
    }

    /// <summary>
    /// Mirrors master-client changes into local GameSettings: C5 decides versus and its mode, C3
    /// sets the versus or campaign level by the current IsVersus, and C6 refreshes rich presence.
    /// </summary>
    public void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged)
    {
        foreach (DictionaryEntry kvp in propertiesThatChanged)
        {
            string s = kvp.Key as string;
            if (s == "C5")
            {
                // A value above zero turns versus on and is cast to the mode; zero only turns it
                // off, leaving the earlier mode in place.
                GameSettings.IsVersus = (int)kvp.Value > 0;
                if (GameSettings.IsVersus)
                {
                    GameSettings.SelectedVersusMode = (VersusMode)kvp.Value;
                }
            }
            else if (s == "C3")
            {
                if (GameSettings.IsVersus)
                {
                    GameSettings.SelectedVersusLevel = (LevelDescription)(string)kvp.Value;
                }
                else
                {
                    GameSettings.SelectedCampaignLevel = (LevelDescription)(string)kvp.Value;
                }
            }
            else if (s == "C6")
            {
                SetCorrectRichPresence((string)kvp.Value);
            }
        }        
    }

    /// <summary>
    /// Runs only on non-master clients, reading C5 before C3 so IsVersus is settled before the
    /// level is filed; a missing C5 reads as 0, not versus, and a missing or empty C3 leaves the
    /// selected level unchanged.
    /// </summary>
    protected void ProcessCurrentRoomProperties()
    {
        if (!PhotonNetwork.IsMasterClient)
        {
            int versus = GetCustomProperty<int>("C5");
            GameSettings.IsVersus = versus > 0;
            if (GameSettings.IsVersus)
            {
                GameSettings.SelectedVersusMode = (VersusMode)versus;
            }

            string level = GetCustomProperty<string>("C3");
            if (!string.IsNullOrEmpty(level))
            {
                if (GameSettings.IsVersus)
                {
                    GameSettings.SelectedVersusLevel = (LevelDescription)level;
                }
                else
                {
                    GameSettings.SelectedCampaignLevel = (LevelDescription)level;
                }    
            }
        }        
    }

    #endregion Callbacks

    #region CustomProperties

    /// <summary>
    /// General method for setting any custom property on the current room.
    /// </summary>
    /// <remarks>
    /// This will work as long as the custom property has been defined in the custom properties tab of the application settings in the dashboard.
    /// Sending an empty or null value will cause the custom property to be removed.
    /// </remarks>
    /// <param name="customPropertyName">The name of the custom property to set as will be defined in the dashboard</param>
    /// <param name="value">The value to set the property to.  Set to <c>null</c> to remove the property from the room.</param>
    public static void SetCustomProperty(string customPropertyName, System.Object value)
    {
        // Only the master client's write goes out; a non-master in a room returns silently, while
        // outside a room only a warning is logged.
        if (PhotonNetwork.InRoom)
        {
            if (IsMasterClient)
            {
                Room currentRoom = PhotonNetwork.CurrentRoom;
                Hashtable propertiesToSet = new Hashtable();
                propertiesToSet.Add(customPropertyName, value);
                currentRoom.SetCustomProperties(propertiesToSet);
            }
        }
        else
        {
            Debug.LogWarning("Attempted to set custom property without being in a room");
        }
    }

    /// <summary>
    /// General method for determining if a custom property can be retrieved from the room.
    /// </summary>
    /// <typeparam name="T">the type of value stored by the custom property.  This is typically the value set in the other SetCustomProperties methods.</typeparam>
    /// <param name="customPropertyName">The name of the custom property as it is defined in the dashboard customPropertie tab.</param>
    /// <param name="propertyValue">The value of the custom property, if found, <c>null</c> otherwise.</param>
    /// <returns><c>true</c> if found, <c>false</c> otherwise.</returns>
    public static bool HasCustomProperty<T>(string customPropertyName, out T propertyValue)
    {
        if (PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey(customPropertyName))
        {
            // The cast throws InvalidCastException when the stored value is not a T; for value
            // types it must be the exact boxed type.
            propertyValue = (T)PhotonNetwork.CurrentRoom.CustomProperties[customPropertyName];
            return true;
        }

        propertyValue = default(T);
        return false;
    }

    /// <summary>
    /// General method for retrieving the value of a custom property.
    /// </summary>
    /// <typeparam name="T">the type of value stored by the custom property.  This is typically the value set in the other SetCustomProperties methods.</typeparam>
    /// <param name="customPropertyName">The name of the custom property to retrieve as it is defined in the dashboard customProperties tab.</param>
    /// <returns>The value stored by the custom property or default(T) (<c>null</c> for a class) if the custom property is not found.</returns>
    /// <remarks>This method will always return a value as it uses default(T).  Use the bool HasCustomProperty(playerNetworkID, customPropertyName) to determine if the property exists.</remarks>
    public static T GetCustomProperty<T>(string customPropertyName)
    {
        // Same lookup as HasCustomProperty without the found flag; e.g.
        // GetCustomProperty<int>("C5") outside a room returns 0.
        if (PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey(customPropertyName))
        {
            return (T)PhotonNetwork.CurrentRoom.CustomProperties[customPropertyName];
        }

        return default(T);
    }

    #endregion

    private void LogVerbose(string message)
    {
    }
}
