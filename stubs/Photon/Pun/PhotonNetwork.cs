// Stand-in for Photon PUN's PhotonNetwork: runs the game's network code in this one process. There is no address, no
// socket and no server: the "server" is the list of rooms this process made, kept (and listed when visible) for the run.
// What a real client gets back from the server (state changes, callbacks, events, properties) is queued and handed out on
// a later frame (EngineLoop.FrameStarted) or by NetworkingClient.Service(); in offline mode it happens at once, as PUN
// does offline.
// The other clients' copies of this client's objects (PhotonNetworkStandIn.InstantiateOnRemoteClient) are kept aside:
// each serialization tick the observed components of the views this client controls write one stream, which those
// copies read on a later dispatch, and RPCs reach the copies of the clients they target.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        internal const int MaxViewIds = 1000;

        private static readonly List<object> _callbackTargets = new List<object>();
        private static readonly Queue<Action> _incoming = new Queue<Action>();
        private static readonly Dictionary<int, PhotonView> _views = new Dictionary<int, PhotonView>();
        private static readonly List<Room> _serverRooms = new List<Room>();
        private static readonly List<PhotonView> _remoteCopies = new List<PhotonView>();
        private static float _nextSerializationTime;

        private static ClientState _state = ClientState.PeerCreated;
        private static bool _offlineMode;
        private static IPunPrefabPool _prefabPool;

        static PhotonNetwork()
        {
            PhotonServerSettings = new ServerSettings();
            NetworkingClient = new LoadBalancingClient();
            LocalPlayer = new Player();
            IsMessageQueueRunning = true;
            rpcShortcuts = new Dictionary<string, int>();
            EngineLoop.FrameStarted += OnFrameStarted;
            EngineLoop.ResetDone += OnEngineReset;
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        public static ServerSettings PhotonServerSettings { get; private set; }

        public static LoadBalancingClient NetworkingClient { get; private set; }

        public static Player LocalPlayer { get; private set; }

        public static Room CurrentRoom { get; private set; }

        public static TypedLobby CurrentLobby { get; private set; }

        public static string CloudRegion { get; private set; }

        /// <summary>
        /// This stub starts SendRate at 0 and nothing in this class reads it. In PUN it starts at
        /// 30 per second and sets how often outgoing commands are sent.
        /// </summary>
        public static int SendRate { get; set; }

        /// <summary>
        /// This stub starts SerializationRate at 0, unlike PUN's 10 per second. SerializeViews
        /// turns a rate of 0 or less into no wait at all, so the views are written on every frame;
        /// a rate of 20 gives one tick per 0.05 s.
        /// </summary>
        public static int SerializationRate { get; set; }

        /// <summary>
        /// These three settings are only stored in this stub, which has no peer; in PUN they
        /// configure the connection.
        /// </summary>
        public static bool UseAlternativeUdpPorts { get; set; }

        public static int QuickResends { get; set; }

        public static bool CrcCheckEnabled { get; set; }

        public static bool AutomaticallySyncScene { get; set; }

        // While false, nothing queued is handed out on a frame (NetworkingClient.Service() still does).
        public static bool IsMessageQueueRunning { get; set; }

        public static bool loadingLevelAndPausedNetwork;

        // Method name to index, for RPCs sent by index; empty: every RPC goes by name.
        public static Dictionary<string, int> rpcShortcuts;

        public static string NickName
        {
            get { return LocalPlayer.NickName; }
            set { LocalPlayer.NickName = value; }
        }

        public static ClientState NetworkClientState
        {
            get { return _state; }
        }

        public static bool IsConnected
        {
            get
            {
                return _offlineMode || (_state != ClientState.PeerCreated && _state != ClientState.Disconnected && _state != ClientState.Disconnecting && _state != ClientState.ConnectingToMasterServer);
            }
        }

        public static bool IsConnectedAndReady
        {
            get
            {
                return _offlineMode || _state == ClientState.ConnectedToMasterServer || _state == ClientState.JoinedLobby || _state == ClientState.Joined;
            }
        }

        public static bool InRoom
        {
            get { return CurrentRoom != null && _state == ClientState.Joined; }
        }

        public static bool InLobby
        {
            get { return _state == ClientState.JoinedLobby; }
        }

        public static bool IsMasterClient
        {
            get { return _offlineMode || LocalPlayer.IsMasterClient; }
        }

        public static Player MasterClient
        {
            get { return CurrentRoom == null ? null : CurrentRoom.GetPlayer(CurrentRoom.MasterClientId); }
        }

        // Milliseconds on the stand-in clock.
        public static int ServerTimestamp
        {
            get { return (int)(Time.realtimeSinceStartup * 1000f); }
        }

        /// <summary>
        /// This stub gives 0 while a level load has paused the network and 1 otherwise; PUN reports
        /// the scene load's actual progress.
        /// </summary>
        public static float LevelLoadingProgress
        {
            get { return loadingLevelAndPausedNetwork ? 0f : 1f; }
        }

        public static IPunPrefabPool PrefabPool
        {
            get
            {
                if (_prefabPool == null)
                {
                    _prefabPool = new DefaultPool();
                }
                return _prefabPool;
            }
            set { _prefabPool = value; }
        }

        public static PhotonView[] PhotonViews
        {
            get
            {
                PhotonView[] views = new PhotonView[_views.Count];
                _views.Values.CopyTo(views, 0);
                return views;
            }
        }

        // Offline mode "connects" at once and enters rooms at once; turning it off leaves the offline room.
        public static bool OfflineMode
        {
            get { return _offlineMode; }
            set
            {
                if (value == _offlineMode)
                {
                    return;
                }
                if (value && IsConnected)
                {
                    Debug.LogError("Can't start OFFLINE mode while connected!");
                    return;
                }

                _offlineMode = value;
                if (value)
                {
                    _state = ClientState.ConnectedToMasterServer;
                    Raise<IConnectionCallbacks>(target => target.OnConnectedToMaster());
                }
                else
                {
                    bool wasInRoom = CurrentRoom != null;
                    LeaveCurrentRoom();
                    _state = ClientState.Disconnected;
                    if (wasInRoom)
                    {
                        Raise<IMatchmakingCallbacks>(target => target.OnLeftRoom());
                    }
                }
            }
        }

        // A level loaded while the network was paused for it: messages flow again.
        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (loadingLevelAndPausedNetwork)
            {
                loadingLevelAndPausedNetwork = false;
                IsMessageQueueRunning = true;
            }
        }

        // Back to the first state when the engine is reset (tests): not connected, no rooms, nothing queued. The callback
        // targets, the prefab pool and the settings the game set once stay.
        private static void OnEngineReset()
        {
            _incoming.Clear();
            _views.Clear();
            _serverRooms.Clear();
            _remoteCopies.Clear();
            _nextSerializationTime = 0f;
            _offlineMode = false;
            _state = ClientState.PeerCreated;
            string nickName = LocalPlayer.NickName;
            LocalPlayer = new Player();
            LocalPlayer.NickName = nickName;
            CurrentRoom = null;
            CurrentLobby = null;
            CloudRegion = null;
            IsMessageQueueRunning = true;
            loadingLevelAndPausedNetwork = false;
        }

        #region Callback targets

        public static void AddCallbackTarget(object target)
        {
            if (target != null && !_callbackTargets.Contains(target))
            {
                _callbackTargets.Add(target);
            }
        }

        internal static void Raise<T>(Action<T> call) where T : class
        {
            foreach (object target in _callbackTargets.ToArray())
            {
                T typed = target as T;
                if (typed != null)
                {
                    call(typed);
                }
            }
        }

        #endregion

        #region Incoming queue

        // What comes back from the server: at once when offline, else on a later frame.
        internal static void Deliver(Action incoming)
        {
            if (_offlineMode)
            {
                incoming();
            }
            else
            {
                _incoming.Enqueue(incoming);
            }
        }

        private static void OnFrameStarted()
        {
            if (IsMessageQueueRunning)
            {
                DispatchIncoming();
                SerializeViews();
            }
        }

        // Once a serialization tick, in an online room: each view this client controls that other clients hold copies of
        // writes its observed components into one stream; the copies read it on a later dispatch.
        private static void SerializeViews()
        {
            _remoteCopies.RemoveAll(copy => copy == null);
            if (!InRoom || _offlineMode || Time.realtimeSinceStartup < _nextSerializationTime)
            {
                return;
            }
            _nextSerializationTime = Time.realtimeSinceStartup + (SerializationRate > 0 ? 1f / SerializationRate : 0f);

            foreach (PhotonView view in PhotonViews)
            {
                if (view == null || !view.IsMine || !view.isActiveAndEnabled)
                {
                    continue;
                }
                List<PhotonView> copies = _remoteCopies.FindAll(copy => copy.ViewID == view.ViewID && copy.Holder.Room == CurrentRoom);
                if (copies.Count == 0)
                {
                    continue;
                }
                PhotonMessageInfo info = new PhotonMessageInfo(ServerTimestamp);
                PhotonStream written = new PhotonStream(true, null);
                view.Serialize(written, info);
                object[] values = written.Values.ToArray();
                foreach (PhotonView copy in copies)
                {
                    Deliver(() =>
                    {
                        if (copy != null)
                        {
                            copy.Serialize(new PhotonStream(false, new List<object>((object[])PhotonPeer.Transfer(values))), info);
                        }
                    });
                }
            }
        }

        // An RPC of a view of this client reaches the copies other clients hold of it (of the target player only, when one
        // is given). What a copy sends is its holder's, whose client does not run here.
        internal static void SendToCopies(PhotonView view, Player targetPlayer, string methodName, object[] parameters)
        {
            if (view.Holder != null)
            {
                return;
            }
            int timestamp = ServerTimestamp;
            foreach (PhotonView copy in _remoteCopies.ToArray())
            {
                if (copy != null && copy.ViewID == view.ViewID && copy.Holder.Room == CurrentRoom && (targetPlayer == null || targetPlayer.ActorNumber == copy.Holder.ActorNumber))
                {
                    object[] arguments = (object[])PhotonPeer.Transfer(parameters);
                    Deliver(() =>
                    {
                        if (copy != null)
                        {
                            copy.ExecuteRpc(methodName, arguments, timestamp);
                        }
                    });
                }
            }
        }

        // The object as another client's PhotonNetwork.Instantiate makes it there: through the prefab pool, its views
        // taking the IDs, owner and data of the original's.
        internal static GameObject InstantiateCopy(Player holder, PhotonView original)
        {
            GameObject go = PrefabPool.Instantiate(original.AssetReferenceGuid, original.transform.position, original.transform.rotation);
            PhotonView[] originals = original.GetComponentsInChildren<PhotonView>(true);
            PhotonView[] views = go.GetComponentsInChildren<PhotonView>(true);
            for (int i = 0; i < views.Length && i < originals.Length; i++)
            {
                views[i].SetUpCopy(originals[i], holder);
                _remoteCopies.Add(views[i]);
            }
            if (!go.activeSelf)
            {
                go.SetActive(true);
            }
            return go;
        }

        // Hands out what was queued before this call; what the handlers send arrives on a later dispatch.
        internal static void DispatchIncoming()
        {
            int count = _incoming.Count;
            for (int i = 0; i < count && _incoming.Count > 0; i++)
            {
                Action incoming = _incoming.Dequeue();
                try
                {
                    incoming();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        #endregion

        #region Connection

        public static bool ConnectUsingSettings()
        {
            if (_offlineMode)
            {
                Debug.LogWarning("ConnectUsingSettings() disabled the offline mode. No longer offline.");
                OfflineMode = false;
            }
            if (_state != ClientState.PeerCreated && _state != ClientState.Disconnected && _state != ClientState.Disconnecting)
            {
                Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + _state);
                return false;
            }

            _state = ClientState.ConnectingToMasterServer;
            Deliver(() =>
            {
                if (_state != ClientState.ConnectingToMasterServer)
                {
                    return;
                }
                string fixedRegion = PhotonServerSettings.AppSettings.FixedRegion;
                // With no fixed region Photon connects to the best region it finds; with nothing to ping, that is "eu" here.
                CloudRegion = string.IsNullOrEmpty(fixedRegion) ? "eu" : fixedRegion + "/*";
                _state = ClientState.ConnectedToMasterServer;
                Raise<IConnectionCallbacks>(target => target.OnConnected());
                Raise<IConnectionCallbacks>(target => target.OnConnectedToMaster());
            });
            return true;
        }

        public static void Disconnect()
        {
            if (_offlineMode)
            {
                OfflineMode = false;
                Raise<IConnectionCallbacks>(target => target.OnDisconnected(DisconnectCause.DisconnectByClientLogic));
                return;
            }
            if (_state == ClientState.PeerCreated || _state == ClientState.Disconnected || _state == ClientState.Disconnecting)
            {
                return;
            }

            // The connection is closed at once (a new one may be started right away); the callbacks come later.
            _state = ClientState.Disconnecting;
            Deliver(() =>
            {
                bool wasInRoom = CurrentRoom != null;
                LeaveCurrentRoom();
                if (_state == ClientState.Disconnecting)
                {
                    CloudRegion = null;
                    _state = ClientState.Disconnected;
                }
                if (wasInRoom)
                {
                    Raise<IMatchmakingCallbacks>(target => target.OnLeftRoom());
                }
                Raise<IConnectionCallbacks>(target => target.OnDisconnected(DisconnectCause.DisconnectByClientLogic));
            });
        }

        // The connection is lost without being asked for (PhotonNetworkStandIn.TimeOut); the callbacks come later.
        internal static void LoseConnection(DisconnectCause cause)
        {
            _state = ClientState.Disconnecting;
            Deliver(() =>
            {
                bool wasInRoom = CurrentRoom != null;
                LeaveCurrentRoom();
                CloudRegion = null;
                _state = ClientState.Disconnected;
                if (wasInRoom)
                {
                    Raise<IMatchmakingCallbacks>(target => target.OnLeftRoom());
                }
                Raise<IConnectionCallbacks>(target => target.OnDisconnected(cause));
            });
        }

        #endregion

        #region Lobby and rooms

        public static bool JoinLobby(TypedLobby typedLobby)
        {
            if (_offlineMode || (_state != ClientState.ConnectedToMasterServer && _state != ClientState.JoinedLobby))
            {
                Debug.LogError("JoinLobby() failed. Can only join a lobby when connected to the Master Server. Current state: " + _state);
                return false;
            }

            TypedLobby lobby = typedLobby ?? new TypedLobby("", LobbyType.Default);
            _state = ClientState.JoiningLobby;
            Deliver(() =>
            {
                if (_state != ClientState.JoiningLobby)
                {
                    return;
                }
                CurrentLobby = lobby;
                _state = ClientState.JoinedLobby;
                Raise<ILobbyCallbacks>(target => target.OnJoinedLobby());
                if (lobby.Type == LobbyType.Default)
                {
                    List<RoomInfo> rooms = ListRooms(lobby, null);
                    Raise<ILobbyCallbacks>(target => target.OnRoomListUpdate(rooms));
                }
            });
            return true;
        }

        public static bool GetCustomRoomList(TypedLobby typedLobby, string sqlLobbyFilter)
        {
            if (_offlineMode || (_state != ClientState.ConnectedToMasterServer && _state != ClientState.JoinedLobby))
            {
                Debug.LogError("GetCustomRoomList() failed. Can only be called when connected to the Master Server. Current state: " + _state);
                return false;
            }
            if (typedLobby == null || typedLobby.Type != LobbyType.SqlLobby)
            {
                Debug.LogError("GetCustomRoomList() failed. Needs a TypedLobby of type SqlLobby.");
                return false;
            }

            SqlFilter filter;
            try
            {
                filter = SqlFilter.Parse(sqlLobbyFilter);
            }
            catch (FormatException e)
            {
                Debug.LogError("GetCustomRoomList() failed. " + e.Message);
                return false;
            }
            Deliver(() =>
            {
                List<RoomInfo> rooms = ListRooms(typedLobby, filter);
                Raise<ILobbyCallbacks>(target => target.OnRoomListUpdate(rooms));
            });
            return true;
        }

        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null, TypedLobby typedLobby = null)
        {
            if (_offlineMode)
            {
                return EnterOfflineRoom(roomName, roomOptions);
            }
            if (!CanEnterRoom("CreateRoom"))
            {
                return false;
            }

            string name = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
            TypedLobby lobby = typedLobby ?? CurrentLobby;
            if (typedLobby != null)
            {
                CurrentLobby = typedLobby;
            }

            _state = ClientState.Joining;
            Deliver(() =>
            {
                if (_state != ClientState.Joining)
                {
                    return;
                }
                if (FindServerRoom(name) != null)
                {
                    _state = ClientState.ConnectedToMasterServer;
                    Raise<IMatchmakingCallbacks>(target => target.OnCreateRoomFailed(ErrorCode.GameIdAlreadyExists, "A game with the specified id already exist."));
                    return;
                }
                Room room = new Room(name, roomOptions, lobby, false);
                _serverRooms.Add(room);
                EnterRoom(room);
                Raise<IMatchmakingCallbacks>(target => target.OnCreatedRoom());
                Raise<IMatchmakingCallbacks>(target => target.OnJoinedRoom());
            });
            return true;
        }

        public static bool JoinRoom(string roomName)
        {
            if (_offlineMode)
            {
                return EnterOfflineRoom(roomName, null);
            }
            if (string.IsNullOrEmpty(roomName))
            {
                Debug.LogError("JoinRoom() failed. A room name is required.");
                return false;
            }
            if (!CanEnterRoom("JoinRoom"))
            {
                return false;
            }

            _state = ClientState.Joining;
            Deliver(() =>
            {
                if (_state != ClientState.Joining)
                {
                    return;
                }
                Room room = FindServerRoom(roomName);
                if (room == null || !room.IsOpen || (room.MaxPlayers > 0 && room.PlayerCount >= room.MaxPlayers))
                {
                    short code = room == null ? ErrorCode.GameDoesNotExist : !room.IsOpen ? ErrorCode.GameClosed : ErrorCode.GameFull;
                    string message = room == null ? "Game does not exist" : !room.IsOpen ? "Game closed" : "Game full";
                    _state = ClientState.ConnectedToMasterServer;
                    Raise<IMatchmakingCallbacks>(target => target.OnJoinRoomFailed(code, message));
                    return;
                }
                EnterRoom(room);
                Raise<IMatchmakingCallbacks>(target => target.OnJoinedRoom());
            });
            return true;
        }

        public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
        {
            if (_offlineMode)
            {
                return EnterOfflineRoom(null, null);
            }
            if (!CanEnterRoom("JoinRandomRoom"))
            {
                return false;
            }

            Hashtable expected = expectedCustomRoomProperties == null ? null : (Hashtable)PhotonPeer.Transfer(expectedCustomRoomProperties);
            TypedLobby lobby = CurrentLobby;
            _state = ClientState.Joining;
            Deliver(() =>
            {
                if (_state != ClientState.Joining)
                {
                    return;
                }
                Room found = null;
                foreach (Room room in _serverRooms)
                {
                    if (room.isVisible && room.IsOpen && SameLobby(room.Lobby, lobby)
                        && (room.MaxPlayers == 0 || room.PlayerCount < room.MaxPlayers)
                        && (expectedMaxPlayers == 0 || room.MaxPlayers == expectedMaxPlayers)
                        && MatchesLobbyProperties(room, expected))
                    {
                        found = room;
                        break;
                    }
                }
                if (found == null)
                {
                    _state = ClientState.ConnectedToMasterServer;
                    Raise<IMatchmakingCallbacks>(target => target.OnJoinRandomFailed(ErrorCode.NoRandomMatchFound, "No match found"));
                    return;
                }
                EnterRoom(found);
                Raise<IMatchmakingCallbacks>(target => target.OnJoinedRoom());
            });
            return true;
        }

        public static bool LeaveRoom(bool becomeInactive = true)
        {
            if (CurrentRoom == null)
            {
                Debug.LogWarning("PhotonNetwork.CurrentRoom is null. You don't have to call LeaveRoom() when you're not in one.");
                return false;
            }
            if (_offlineMode)
            {
                LeaveCurrentRoom();
                _state = ClientState.ConnectedToMasterServer;
                Raise<IMatchmakingCallbacks>(target => target.OnLeftRoom());
                return true;
            }

            _state = ClientState.Leaving;
            Deliver(() =>
            {
                if (_state != ClientState.Leaving)
                {
                    return;
                }
                LeaveCurrentRoom();
                _state = ClientState.ConnectedToMasterServer;
                Raise<IMatchmakingCallbacks>(target => target.OnLeftRoom());
                Raise<IConnectionCallbacks>(target => target.OnConnectedToMaster());
            });
            return true;
        }

        // Only the master client may; the player is sent the close-connection event.
        public static bool CloseConnection(Player kickPlayer)
        {
            if (!IsMasterClient)
            {
                Debug.LogError("CloseConnection: Only the masterclient can kick another player.");
                return false;
            }
            if (kickPlayer == null)
            {
                Debug.LogError("CloseConnection: No such player connected!");
                return false;
            }
            bool sent = RaiseEvent(PunEvent.CloseConnection, null, new RaiseEventOptions { TargetActors = new int[] { kickPlayer.ActorNumber } }, new SendOptions { Reliability = true });
            // Another client (PhotonNetworkStandIn) closes its connection on the event, so it leaves the room.
            if (sent && kickPlayer != LocalPlayer)
            {
                PhotonNetworkStandIn.RemoveRemotePlayer(kickPlayer);
            }
            return sent;
        }

        public static void SetLevelInPropsIfSynced(object levelId)
        {
            if (AutomaticallySyncScene && IsMasterClient && CurrentRoom != null && levelId != null)
            {
                Hashtable properties = new Hashtable();
                properties["curScn"] = levelId;
                CurrentRoom.SetCustomProperties(properties);
            }
        }

        private static bool CanEnterRoom(string operation)
        {
            if (_state != ClientState.ConnectedToMasterServer && _state != ClientState.JoinedLobby)
            {
                Debug.LogError(operation + "() failed. Client is not on Master Server or not yet ready to call operations. Current state: " + _state);
                return false;
            }
            return true;
        }

        private static bool EnterOfflineRoom(string roomName, RoomOptions roomOptions)
        {
            if (CurrentRoom != null)
            {
                Debug.LogError("Offline mode: already in a room.");
                return false;
            }
            EnterRoom(new Room(roomName ?? "offline room", roomOptions, null, true));
            Raise<IMatchmakingCallbacks>(target => target.OnCreatedRoom());
            Raise<IMatchmakingCallbacks>(target => target.OnJoinedRoom());
            return true;
        }

        private static void EnterRoom(Room room)
        {
            room.AddPlayer(LocalPlayer);
            CurrentRoom = room;
            _state = ClientState.Joined;
        }

        // Leaving cleans up: this client's network-instantiated objects are destroyed. The room stays listed (for this process).
        private static void LeaveCurrentRoom()
        {
            Room room = CurrentRoom;
            if (room == null)
            {
                return;
            }

            foreach (PhotonView view in PhotonViews)
            {
                if (view != null && view.ViewID != 0 && view.isRuntimeInstantiated)
                {
                    RemoveInstantiated(view.gameObject);
                }
            }

            room.RemovePlayer(LocalPlayer);
            LocalPlayer.Room = null;
            LocalPlayer.ActorNumber = -1;
            CurrentRoom = null;
        }

        internal static Room FindServerRoom(string roomName)
        {
            foreach (Room room in _serverRooms)
            {
                if (room.Name == roomName)
                {
                    return room;
                }
            }
            return null;
        }

        private static bool SameLobby(TypedLobby a, TypedLobby b)
        {
            return a == null ? (b == null || b.SameAs(null)) : a.SameAs(b);
        }

        private static List<RoomInfo> ListRooms(TypedLobby lobby, SqlFilter filter)
        {
            List<RoomInfo> rooms = new List<RoomInfo>();
            foreach (Room room in _serverRooms)
            {
                if (room.isVisible && SameLobby(room.Lobby, lobby))
                {
                    RoomInfo info = room.ToRoomInfo();
                    if (filter == null || filter.Matches(info.CustomProperties))
                    {
                        rooms.Add(info);
                    }
                }
            }
            return rooms;
        }

        private static bool MatchesLobbyProperties(Room room, Hashtable expected)
        {
            if (expected == null)
            {
                return true;
            }
            Hashtable listed = room.ToRoomInfo().CustomProperties;
            foreach (KeyValuePair<object, object> pair in (Dictionary<object, object>)expected)
            {
                if (!listed.ContainsKey(pair.Key) || !Equals(listed[pair.Key], pair.Value))
                {
                    return false;
                }
            }
            return true;
        }

        #endregion

        #region Events and RPCs

        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            if (!InRoom)
            {
                Debug.LogWarning("RaiseEvent(" + eventCode + ") failed. Your event is not being sent! Check if your are in a Room.");
                return false;
            }

            RaiseEventOptions options = raiseEventOptions ?? new RaiseEventOptions();
            // A ReceiverGroup.Others or ReceiverGroup.MasterClient event with no TargetActors
            // reaches nobody here, since Reaches only accepts All. The call still returns true. In
            // PUN, Others goes to the other players, and MasterClient goes to the master client
            // even when that is this client.
            if (!Reaches(options.Receivers, options.TargetActors))
            {
                return true;
            }

            EventData eventData = new EventData { Code = eventCode, CustomData = PhotonPeer.Transfer(eventContent), Sender = LocalPlayer.ActorNumber };
            Deliver(() => OnEvent(eventData));
            return true;
        }

        // Nothing is held back for sending.
        public static void SendAllOutgoingCommands()
        {
        }

        // Buffered RPCs only matter to players who join later; in one process nobody else joins, so none are kept.
        public static void OpCleanRpcBuffer(PhotonView view, string methodName)
        {
        }

        // Whether the local player is among the receivers.
        private static bool Reaches(ReceiverGroup receivers, int[] targetActors)
        {
            if (targetActors != null)
            {
                return Array.IndexOf(targetActors, LocalPlayer.ActorNumber) >= 0;
            }
            return receivers == ReceiverGroup.All;
        }

        private static void OnEvent(EventData eventData)
        {
            if (eventData.Code == PunEvent.RPC)
            {
                ExecuteRpcEvent(eventData.CustomData as Hashtable);
            }
            Raise<IOnEventCallback>(target => target.OnEvent(eventData));
        }

        // An RPC sent as an event: key 0 view id, 2 timestamp, 3 method name or 5 shortcut index, 4 arguments.
        private static void ExecuteRpcEvent(Hashtable rpcEvent)
        {
            if (rpcEvent == null || !(rpcEvent[(byte)0] is int))
            {
                return;
            }
            PhotonView view = PhotonView.Find((int)rpcEvent[(byte)0]);
            if (view == null)
            {
                Debug.LogWarning("Received RPC for view ID " + rpcEvent[(byte)0] + " but this PhotonView does not exist.");
                return;
            }

            string methodName = rpcEvent[(byte)3] as string;
            if (methodName == null && rpcEvent[(byte)5] is byte)
            {
                int index = (byte)rpcEvent[(byte)5];
                foreach (KeyValuePair<string, int> shortcut in rpcShortcuts)
                {
                    if (shortcut.Value == index)
                    {
                        methodName = shortcut.Key;
                    }
                }
            }
            if (methodName == null)
            {
                return;
            }

            int timestamp = rpcEvent[(byte)2] is int ? (int)rpcEvent[(byte)2] : ServerTimestamp;
            view.ExecuteRpc(methodName, rpcEvent[(byte)4] as object[], timestamp);
        }

        #endregion

        #region Instantiation and views

        /// <summary>
        /// The group argument is ignored by this stub; in PUN it becomes the instantiated views'
        /// interest group.
        /// </summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            if (CurrentRoom == null)
            {
                Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. Current connectionStateDetailed: " + _state);
                return null;
            }
            return NetworkInstantiate(prefabName, position, rotation, data, LocalPlayer.ActorNumber, null);
        }

        // Instantiates an object of the room, owned by no player and controlled by the master client; view IDs in
        // excludedViewIds (placed in the scene) are not handed out.
        public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data, HashSet<int> excludedViewIds)
        {
            if (CurrentRoom == null)
            {
                Debug.LogError("Failed to InstantiateSceneObject prefab: " + prefabName + ". Client should be in a room. Current connectionStateDetailed: " + _state);
                return null;
            }
            if (!IsMasterClient)
            {
                Debug.LogError("Failed to InstantiateSceneObject prefab: " + prefabName + ". Client is not the MasterClient in this room.");
                return null;
            }
            return NetworkInstantiate(prefabName, position, rotation, data, 0, excludedViewIds);
        }

        public static void Destroy(PhotonView targetView)
        {
            if (targetView == null)
            {
                Debug.LogError("Destroy(targetPhotonView) failed, cause targetPhotonView is null.");
                return;
            }
            Destroy(targetView.gameObject);
        }

        public static void Destroy(GameObject targetGo)
        {
            if (targetGo == null)
            {
                return;
            }
            PhotonView view = targetGo.GetComponent<PhotonView>();
            if (view == null)
            {
                Debug.LogError("Failed to 'network-remove' GameObject because has no PhotonView components: " + targetGo);
                return;
            }
            if (!view.IsMine && !IsMasterClient)
            {
                Debug.LogError("Failed to 'network-remove' GameObject. Client is neither owner nor MasterClient taking over for owner who left: " + view);
                return;
            }
            RemoveInstantiated(targetGo);
        }

        /// <summary>
        /// In this stub nothing is sent to other clients, so their copies are only made through
        /// InstantiateCopy. In PUN the instantiation is also sent as an event to the other players.
        /// </summary>
        private static GameObject NetworkInstantiate(string prefabName, Vector3 position, Quaternion rotation, object[] data, int ownerActorNr, HashSet<int> excludedViewIds)
        {
            GameObject go = PrefabPool.Instantiate(prefabName, position, rotation);
            if (go == null)
            {
                Debug.LogError("Failed to network-Instantiate: " + prefabName);
                return null;
            }
            PhotonView[] views = go.GetComponentsInChildren<PhotonView>(true);
            if (views.Length == 0)
            {
                Debug.LogError("PhotonNetwork.Instantiate() can only instantiate objects with a PhotonView component. This prefab does not have one: " + prefabName);
                PrefabPool.Destroy(go);
                return null;
            }

            int instantiationId = 0;
            foreach (PhotonView view in views)
            {
                int viewId = AllocateViewID(ownerActorNr, excludedViewIds);
                if (instantiationId == 0)
                {
                    instantiationId = viewId;
                }
                view.SetUpInstance(viewId, ownerActorNr, instantiationId, data, prefabName);
            }

            if (!go.activeSelf)
            {
                go.SetActive(true);
            }
            return go;
        }

        // Removes the whole instantiated object the view belongs to: back to the prefab pool, or destroyed if it was placed in the scene.
        private static void RemoveInstantiated(GameObject go)
        {
            PhotonView first = go.GetComponent<PhotonView>();
            PhotonView root = first == null ? null : GetView(first.InstantiationId);
            if (root != null)
            {
                go = root.gameObject;
            }
            bool runtimeInstantiated = root != null && root.isRuntimeInstantiated;
            foreach (PhotonView view in go.GetComponentsInChildren<PhotonView>(true))
            {
                view.ViewID = 0;
            }
            if (runtimeInstantiated)
            {
                PrefabPool.Destroy(go);
            }
            else
            {
                UnityEngine.Object.Destroy(go);
            }
        }

        // View IDs are actor * 1000 + n; the room's own objects use actor 0.
        private static int AllocateViewID(int ownerActorNr, HashSet<int> excludedViewIds)
        {
            for (int n = 1; n < MaxViewIds; n++)
            {
                int viewId = ownerActorNr * MaxViewIds + n;
                if (GetView(viewId) == null && (excludedViewIds == null || !excludedViewIds.Contains(viewId)))
                {
                    return viewId;
                }
            }
            throw new Exception("AllocateViewID() failed. The client has no more view IDs available.");
        }

        internal static void RegisterView(PhotonView view)
        {
            _views[view.ViewID] = view;
        }

        internal static void UnregisterView(PhotonView view, int viewId)
        {
            PhotonView registered;
            if (_views.TryGetValue(viewId, out registered) && ReferenceEquals(registered, view))
            {
                _views.Remove(viewId);
            }
        }

        internal static PhotonView GetView(int viewId)
        {
            PhotonView view;
            _views.TryGetValue(viewId, out view);
            return view;
        }

        #endregion
    }
}
