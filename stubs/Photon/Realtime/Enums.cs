// Stand-in for Photon Realtime's enums and codes: client states, disconnect causes, error codes, lobby types and event receiver groups.
namespace Photon.Realtime
{
    public enum ClientState
    {
        PeerCreated,
        ConnectingToMasterServer,
        ConnectedToMasterServer,
        JoiningLobby,
        JoinedLobby,
        Joining,
        Joined,
        Leaving,
        DisconnectingFromMasterServer,
        ConnectingToGameServer,
        Disconnecting,
        Disconnected
    }

    public enum DisconnectCause
    {
        None,
        DisconnectByServerLogic,
        DisconnectByClientLogic,
        // Only PhotonNetworkStandIn.TimeOut gives this cause.
        ClientTimeout
    }

    public class ErrorCode
    {
        public const short GameIdAlreadyExists = 32766;
        public const short GameFull = 32765;
        public const short GameClosed = 32764;
        public const short NoRandomMatchFound = 32760;
        public const short GameDoesNotExist = 32758;
    }

    public enum LobbyType : byte
    {
        Default = 0,
        SqlLobby = 2
    }

    public enum ReceiverGroup : byte
    {
        Others = 0,
        All = 1
    }
}
