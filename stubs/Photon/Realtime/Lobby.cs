// Stand-in for Photon Realtime's lobby, region and friend descriptions (plain values).
namespace Photon.Realtime
{
    public class TypedLobby
    {
        internal string Name;
        internal LobbyType Type;

        public TypedLobby(string name, LobbyType type)
        {
            Name = name;
            Type = type;
        }

        internal bool SameAs(TypedLobby other)
        {
            string name = other == null ? "" : other.Name ?? "";
            LobbyType type = other == null ? LobbyType.Default : other.Type;
            return (Name ?? "") == name && Type == type;
        }
    }

    /// <summary>
    /// Photon's TypedLobbyInfo also carries PlayerCount and RoomCount; this stub has neither.
    /// </summary>
    public class TypedLobbyInfo : TypedLobby
    {
        internal TypedLobbyInfo(string name, LobbyType type) : base(name, type)
        {
        }
    }

    public class RegionHandler
    {
        internal RegionHandler()
        {
        }
    }

    public class FriendInfo
    {
        internal FriendInfo()
        {
        }
    }
}
