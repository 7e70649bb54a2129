// Stand-in for PlayMaker's PUN 2 add-on component PlayMakerPhotonGameObjectProxy (plain: the game only
// requires it to be present next to its synced FSMs).
using Photon.Pun;

namespace HutongGames.PlayMaker.Pun2
{
    public class PlayMakerPhotonGameObjectProxy : MonoBehaviourPun
    {
    }
}
