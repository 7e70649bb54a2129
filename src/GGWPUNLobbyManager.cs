/*
 * Keeps a static, filtered cache of Photon rooms for a room browser. A static constructor
 * registers one instance with PhotonNetwork, so the lobby callbacks start arriving once any static
 * member is first used. After the SQL lobby is joined, OnRoomListUpdate replaces the cache with
 * the rooms that pass the shared filter and raises RoomListUpdateEvent. Leaving the lobby empties
 * the cache.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Photon.Pun;
using Photon.Realtime;




public class GGWPUNLobbyManager : ILobbyCallbacks
    {
        /// <summary>
        /// Replaced rather than merged on each update, so it holds only rooms from the latest
        /// callback that passed the filter.
        /// </summary>
        public static List<RoomInfo> CachedRooms { get; private set; } = new List<RoomInfo>();
        public static TypedLobby DefaultLobby { get; protected set; } = new TypedLobby("SQLLobby", LobbyType.SqlLobby);
        //event needs to be passed onward since UI holds autolist
        public delegate void OnLobbyEvent();
        public static OnLobbyEvent RoomListUpdateEvent;

        /// <summary>
        /// One mutable filter used both by the local Filter check and by the query text in
        /// UpdateRoomList.
        /// </summary>
        static private RoomFilter _activeRoomFilter = new RoomFilter()
        {
            GameMode = GameModeFilterSetting.All,
            Name = "",
            ShowFull = true,
            ShowPrivate = true,
        };

        private static GGWPUNLobbyManager _instance = null;
        /// <summary>
        /// The null check keeps the instance from being registered as a callback target more than
        /// once.
        /// </summary>
        static GGWPUNLobbyManager()
        {
            if (_instance == null)
            {
                _instance = new GGWPUNLobbyManager();
                PhotonNetwork.AddCallbackTarget(_instance);
            }
        }
        
        public static bool InLobby { get { return PhotonNetwork.InLobby; } }
        

        /// <summary>
        /// Requests to join the default lobby
        /// </summary>
        /// <returns> Whether we were able to launch or not</returns>
        static public bool TryJoinLobby()
        {
            LogVerbose("Try to join the default lobby to retrieve a list of rooms");
            return PhotonNetwork.JoinLobby(GGWPUNLobbyManager.DefaultLobby);
            
        }

        /// <summary>
        /// Ignores JoinLobby's return value and waits until the client is no longer in
        /// JoiningLobby. It then passes InLobby to the callback, so a failed join reports false.
        /// </summary>
        static public IEnumerator TryJoinLobby(UnityAction<bool> onCompleteCLBK)
        {
            LogVerbose("Joining lobby");
            PhotonNetwork.JoinLobby(DefaultLobby);

            yield return new WaitWhile(() => PhotonNetwork.NetworkClientState == Photon.Realtime.ClientState.JoiningLobby);
            onCompleteCLBK?.Invoke(InLobby);
        }

        public void OnJoinedLobby()
        {
            LogVerbose("Joined Lobby");
        }

        public void OnLeftLobby()
        {
            LogVerbose("Left Lobby");
            // Clearing here stops a stale list from lingering after leaving, but subscribers are
            // not notified of it.
            CachedRooms.Clear();
        }

        public void OnLobbyStatisticsUpdate(List<TypedLobbyInfo> lobbyStatistics)
        {
            LogVerbose("Updated Lobbystatistics");

        }

        public void OnRoomListUpdate(List<RoomInfo> roomList)
        {
            // Just assumptions, but makes sense if you inspect the roomlist more closely.
            // Seems to contain all the rooms that were updated or added since the last callback.
            // Also seems to always contain all known or "rediscovered" but not ones that are removed from master.


            CachedRooms = roomList.Where(roominfo => (roominfo != null && _activeRoomFilter.Filter(roominfo))).ToList();
            // Null entries and failing rooms are dropped first. For example, 5 rooms with 2
            // failing leave 3 cached before listeners run.
            RoomListUpdateEvent?.Invoke();
        }

        public static void UpdateRoomList()
        {
            // Sends the filter's string form as the query for the current lobby, and results come
            // back through OnRoomListUpdate.
            PhotonNetwork.GetCustomRoomList(PhotonNetwork.CurrentLobby, _activeRoomFilter.ToString());
        }

        #region RoomFilter


        /// <summary>
        /// These setters only change the filter; nothing is refetched until UpdateRoomList runs.
        /// </summary>
        static public GameModeFilterSetting GameModeFilter
        {
            get
            {
                return _activeRoomFilter.GameMode;
            }
            set
            {
                _activeRoomFilter.GameMode = value;
            }
        }

        static public string NameFilter
        {
            get
            {
                return _activeRoomFilter.Name;
            }
            set
            {
                _activeRoomFilter.Name = value;
            }
        }

        static public bool ShowFull
        {
            get
            {
                return _activeRoomFilter.ShowFull;
            }
            set
            {
                _activeRoomFilter.ShowFull = value;
            }
        }

        static public bool ShowPrivate
        {
            get
            {
                return _activeRoomFilter.ShowPrivate;
            }
            set
            {
                _activeRoomFilter.ShowPrivate = value;
            }
        }

        #endregion

        private static void LogVerbose(string message)
        {
        }
    }
