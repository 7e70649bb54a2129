// Stand-in for Photon PUN's MonoBehaviourPun (a behaviour with quick access to its PhotonView).
using UnityEngine;

namespace Photon.Pun
{
    public class MonoBehaviourPun : MonoBehaviour
    {
        private PhotonView _photonView;

        public PhotonView photonView
        {
            get
            {
                if (_photonView == null)
                {
                    _photonView = GetComponent<PhotonView>();
                }
                return _photonView;
            }
        }
    }
}
