// Stand-in for Photon Realtime's AppSettings (keeps the values the game sets; nothing is checked against a service).
namespace Photon.Realtime
{
    public class AppSettings
    {
        public string AppIdRealtime;
        public string AppIdChat;
        public string AppVersion;
        public string FixedRegion;
    }
}
