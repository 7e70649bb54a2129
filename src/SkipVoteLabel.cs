/*
 * Shows how many players in the room have voted to skip the cutscene as votes over players, for
 * example '2/3'; with one player or no room the text keeps its last value, which starts empty.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;

public class SkipVoteLabel : MonoBehaviour
{
    [SerializeField] protected TMP_Text _text;

    protected void Start()
    {
        if (!_text)
        {
            _text = GetComponentInChildren<TMP_Text>();
        }

        _text.text = "";
    }

    protected void Update()
    {
        if (PhotonNetwork.CurrentRoom != null && PhotonNetwork.CurrentRoom.PlayerCount > 1 && _text != null)
        {
            var amt = GGWPUNCustomPlayerProperties.GetPropertyCount(CustomPlayerProperty.SKIP_CUTSCENE_VOTE, true);
            _text.text = amt + "/" + PhotonNetwork.CurrentRoom.PlayerCount;
        }
    }
}
