/*
 * Keeps this object visible only to the Photon master client. In Awake a non-master client inside
 * a room hides it, while outside a room it stays active. Each master change then sets it active
 * exactly when this client is master.
 */
using Photon.Pun;
using UnityEngine;

public class ShowOnlyOnMaster : MonoBehaviour
{
    private void Awake() {
        if (PhotonNetwork.InRoom && !PhotonNetwork.IsMasterClient) {
            gameObject.SetActive(false);
        }
        GGWPUNRoomManager.OnMasterClientChanged += UpdateObject;
    }

    private void UpdateObject(Photon.Realtime.Player newMaster) {
        gameObject.SetActive(PhotonNetwork.IsMasterClient);
    }

    private void OnDestroy() {
        GGWPUNRoomManager.OnMasterClientChanged -= UpdateObject;

    }
}
