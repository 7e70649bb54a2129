// Stand-in for Photon PUN's ServerSettings (PhotonNetwork.PhotonServerSettings): holds the AppSettings the game fills in.
using Photon.Realtime;

namespace Photon.Pun
{
    public class ServerSettings
    {
        public AppSettings AppSettings = new AppSettings();

        internal ServerSettings()
        {
        }
    }
}
