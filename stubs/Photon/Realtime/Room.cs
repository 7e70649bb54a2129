// Stand-in for Photon Realtime's RoomInfo, Room and RoomOptions: rooms live in this process only.
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;

namespace Photon.Realtime
{
    public class RoomOptions
    {
        public byte MaxPlayers;
        public bool IsVisible = true;
        public Hashtable CustomRoomProperties;
        public string[] CustomRoomPropertiesForLobby;
    }

    public class RoomInfo
    {
        internal string name;
        internal byte maxPlayers;
        internal bool isOpen = true;
        /// <summary>
        /// Photon's RoomInfo also exposes this value as a public IsVisible property; here it can be
        /// read only inside the stub.
        /// </summary>
        internal bool isVisible = true;
        internal int playerCount;

        internal RoomInfo()
        {
            CustomProperties = new Hashtable();
        }

        public string Name
        {
            get { return name; }
        }

        public byte MaxPlayers
        {
            get { return maxPlayers; }
        }

        public bool IsOpen
        {
            get { return isOpen; }
        }

        public virtual int PlayerCount
        {
            get { return playerCount; }
        }

        public Hashtable CustomProperties { get; private set; }
    }

    public class Room : RoomInfo
    {
        public int MasterClientId { get; internal set; }
        internal int LastActorNumber;
        internal TypedLobby Lobby;
        internal string[] LobbyKeys;

        internal Room(string roomName, RoomOptions options, TypedLobby lobby, bool offline)
        {
            name = roomName;
            IsOffline = offline;
            Lobby = lobby;
            Players = new Dictionary<int, Player>();
            if (options != null)
            {
                maxPlayers = options.MaxPlayers;
                isVisible = options.IsVisible;
                LobbyKeys = options.CustomRoomPropertiesForLobby;
                if (options.CustomRoomProperties != null)
                {
                    Player.Merge(CustomProperties, (Hashtable)PhotonPeer.Transfer(options.CustomRoomProperties));
                }
            }
        }

        public new bool IsOpen
        {
            get { return isOpen; }
            // Only the local value changes. Photon's Room, when online, also sends the new value
            // to the server; this setter sends nothing.
            set { isOpen = value; }
        }

        public bool IsOffline { get; private set; }

        public Dictionary<int, Player> Players { get; private set; }

        public override int PlayerCount
        {
            get { return Players.Count; }
        }

        // Sent, then stored and reported to the in-room callbacks when it arrives (at once in offline mode).
        // A null value removes the property.
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            if (propertiesToSet == null || propertiesToSet.Count == 0)
            {
                return false;
            }

            // Photon's Room keeps only the string keys before sending, and takes optional expected
            // properties and web flags. This stub keeps every key and has no such parameters.
            Hashtable sent = (Hashtable)PhotonPeer.Transfer(propertiesToSet);
            PhotonNetwork.Deliver(() =>
            {
                if (PhotonNetwork.CurrentRoom != this)
                {
                    return;
                }
                Player.Merge(CustomProperties, sent);
                PhotonNetwork.Raise<IInRoomCallbacks>(target => target.OnRoomPropertiesUpdate(sent));
            });
            return true;
        }

        internal Player AddPlayer(Player player)
        {
            player.ActorNumber = ++LastActorNumber;
            player.Room = this;
            Players[player.ActorNumber] = player;
            if (MasterClientId == 0)
            {
                MasterClientId = player.ActorNumber;
            }
            return player;
        }

        // A master client who leaves hands over to the lowest remaining actor; an empty room gets the next one who joins.
        internal void RemovePlayer(Player player)
        {
            Players.Remove(player.ActorNumber);
            if (MasterClientId == player.ActorNumber)
            {
                MasterClientId = 0;
                foreach (int actorNumber in Players.Keys)
                {
                    if (MasterClientId == 0 || actorNumber < MasterClientId)
                    {
                        MasterClientId = actorNumber;
                    }
                }
            }
        }

        internal Player GetPlayer(int actorNumber)
        {
            Player player;
            Players.TryGetValue(actorNumber, out player);
            return player;
        }

        // What the lobby sees of this room: counts and the properties listed for the lobby.
        internal RoomInfo ToRoomInfo()
        {
            RoomInfo info = new RoomInfo();
            info.name = name;
            info.maxPlayers = maxPlayers;
            info.isOpen = isOpen;
            info.isVisible = isVisible;
            info.playerCount = Players.Count;
            if (LobbyKeys != null)
            {
                foreach (string key in LobbyKeys)
                {
                    if (key != null && CustomProperties.ContainsKey(key))
                    {
                        info.CustomProperties[key] = PhotonPeer.Transfer(CustomProperties[key]);
                    }
                }
            }
            return info;
        }
    }
}
