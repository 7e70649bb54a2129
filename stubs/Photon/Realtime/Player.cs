// Stand-in for Photon Realtime's Player: one process has one player, the local one; its properties are kept and reported as sent.
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;

namespace Photon.Realtime
{
    public class Player
    {
        internal Room Room;

        internal Player()
        {
            ActorNumber = -1;
            CustomProperties = new Hashtable();
        }

        public int ActorNumber { get; internal set; }

        public string NickName { get; set; }

        public Hashtable CustomProperties { get; private set; }

        internal bool IsMasterClient
        {
            get { return Room != null && Room.MasterClientId == ActorNumber; }
        }

        // Outside a room the values are only kept; in a room they are sent, then stored and reported to the
        // in-room callbacks when they arrive.
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            if (propertiesToSet == null || propertiesToSet.Count == 0)
            {
                return false;
            }

            Hashtable sent = (Hashtable)PhotonPeer.Transfer(propertiesToSet);
            Room room = Room;
            if (room == null)
            {
                Merge(CustomProperties, sent);
                return true;
            }

            PhotonNetwork.Deliver(() =>
            {
                if (Room != room)
                {
                    return;
                }
                Merge(CustomProperties, sent);
                PhotonNetwork.Raise<IInRoomCallbacks>(target => target.OnPlayerPropertiesUpdate(this, sent));
            });
            return true;
        }

        internal static void Merge(Hashtable into, Hashtable changes)
        {
            foreach (KeyValuePair<object, object> pair in (Dictionary<object, object>)changes)
            {
                if (pair.Value == null)
                {
                    into.Remove(pair.Key);
                }
                else
                {
                    into[pair.Key] = pair.Value;
                }
            }
        }
    }
}
