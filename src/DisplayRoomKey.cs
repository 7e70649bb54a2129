/*
 * In Awake, shows the current Photon room name while in an online room. Otherwise it deactivates
 * its GameObject.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TMP_Text))]
public class DisplayRoomKey : MonoBehaviour
{
    private TMP_Text _text;
    void Awake()
    {
        _text = GetComponent<TMP_Text>();
        if (!_text)
        {
            return;
        }

        if (GGWPUNRoomManager.InRoom && !PhotonNetwork.CurrentRoom.IsOffline)
        {
            _text.text = PhotonNetwork.CurrentRoom.Name;
        }
        else
        {
            gameObject.SetActive(false);
        }
        
    }
}
