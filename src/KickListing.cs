/*
 * Binds a kick button to a fixed slot in the game's player list, shows that player's name in the
 * player's colour, and on press removes the player by destroying its object offline or closing its
 * connection online.
 */
using UnityEngine;

public class KickListing : UIButton
{
    [SerializeField] protected int _playerIndex = -1;

    protected ZENMERENPlayer _linkedPlayer;

    protected override void Awake()
    {
        base.Awake();

        LinkPlayer();
    }

    public void LinkPlayer()
    {
        // Slot 0 is excluded, as is any index at or beyond the player count; with 3 players only
        // indices 1 and 2 show the button, and the default -1 hides it.
        if (_playerIndex > 0 && _playerIndex < GameManager.PlayerCount)
        {
            _linkedPlayer = GameManager.Players[_playerIndex];
            gameObject.SetActive(true);

            var text = GetComponentInChildren<TMPro.TMP_Text>();
            if (text && _linkedPlayer)
            {
                text.color = ZENMERENGlobalSettings.PlayerColours[_linkedPlayer.PlayerIndex];
                text.text = _linkedPlayer.PlayerName;
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public override void OnButtonPress()
    {
        KickPlayer();
    }

    protected void KickPlayer()
    {
        if (_linkedPlayer)
        {
            if (Photon.Pun.PhotonNetwork.OfflineMode)
                Destroy(_linkedPlayer.gameObject);
            else
                Photon.Pun.PhotonNetwork.CloseConnection(_linkedPlayer.photonView.Owner);
        }
    }
}
