// Stand-in only (not part of Photon): lets a test stand for the other clients of the current room. One process has
// one client, so another player is only a Player the stand-in's "server" puts in the room or takes out of it; the
// in-room callbacks hear of it on a later dispatch, as they would from the server. What is sent reaches such a player
// only through the copies it holds of this client's objects (InstantiateOnRemoteClient).
using System;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public static class PhotonNetworkStandIn
    {
        // Another client joins the named room (the current one when no name is given) with the next actor number, as
        // the server lets it: not into a closed or full room.
        public static Player AddRemotePlayer(string nickName, string roomName = null)
        {
            Room room = roomName == null ? PhotonNetwork.CurrentRoom : PhotonNetwork.FindServerRoom(roomName);
            if (room == null)
            {
                throw new InvalidOperationException("AddRemotePlayer: no such room.");
            }
            if (!room.IsOpen || (room.MaxPlayers > 0 && room.PlayerCount >= room.MaxPlayers))
            {
                return null;
            }

            Player player = new Player();
            player.NickName = nickName;
            room.AddPlayer(player);
            PhotonNetwork.Deliver(() =>
            {
                if (PhotonNetwork.CurrentRoom == room)
                {
                    PhotonNetwork.Raise<IInRoomCallbacks>(target => target.OnPlayerEnteredRoom(player));
                }
            });
            return player;
        }

        // The copy that another client in the room (holder) makes of this client's network-instantiated object. It is the
        // holder's: the holder's view of it (IsMine only if the holder controls it). It reads what the original's
        // observed components write each serialization tick and runs the RPCs that reach the holder.
        public static GameObject InstantiateOnRemoteClient(Player holder, PhotonView original)
        {
            return PhotonNetwork.InstantiateCopy(holder, original);
        }

        // This client's connection times out: it leaves its room and is disconnected with DisconnectCause.ClientTimeout.
        public static void TimeOut()
        {
            if (PhotonNetwork.IsConnected && !PhotonNetwork.OfflineMode)
            {
                PhotonNetwork.LoseConnection(DisconnectCause.ClientTimeout);
            }
        }

        // Another client leaves its room; if it was the master client, the lowest remaining actor takes over.
        public static void RemoveRemotePlayer(Player player)
        {
            Room room = player == null ? null : player.Room;
            if (room == null || player == PhotonNetwork.LocalPlayer)
            {
                return;
            }

            bool wasMaster = room.MasterClientId == player.ActorNumber;
            room.RemovePlayer(player);
            player.Room = null;
            PhotonNetwork.Deliver(() =>
            {
                if (PhotonNetwork.CurrentRoom != room)
                {
                    return;
                }
                PhotonNetwork.Raise<IInRoomCallbacks>(target => target.OnPlayerLeftRoom(player));
                if (wasMaster)
                {
                    Player newMaster = PhotonNetwork.MasterClient;
                    PhotonNetwork.Raise<IInRoomCallbacks>(target => target.OnMasterClientSwitched(newMaster));
                }
            });
        }
    }
}
