// Stand-in for Photon Realtime's LoadBalancingClient (PhotonNetwork.NetworkingClient): Service() hands out what has arrived.
using ExitGames.Client.Photon;
using Photon.Pun;

namespace Photon.Realtime
{
    public class LoadBalancingClient
    {
        internal LoadBalancingClient()
        {
            LoadBalancingPeer = new PhotonPeer();
        }

        public PhotonPeer LoadBalancingPeer { get; private set; }

        public void Service()
        {
            PhotonNetwork.DispatchIncoming();
        }
    }
}
