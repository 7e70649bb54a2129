/*
 * Value type bundling a room's versus flag, hot-join permission and display name, all set together
 * by its constructor.
 */
using UnityEngine;
using ExitGames.Client.Photon;
using Photon.Pun;


    public struct ZENMERENRoomProperties
    {
        public bool IsVersus;
        public bool AllowHotJoin;
        public string DisplayName;
        public ZENMERENRoomProperties(bool versus, bool hotJoin, string name)
        {
            this.IsVersus = versus;
            this.AllowHotJoin = hotJoin;
            this.DisplayName = name;
        }
    }
