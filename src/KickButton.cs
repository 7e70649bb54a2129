/*
 * Shows a kick button only to the master client and, on press, removes the player linked through
 * the parent lobby player: offline by destroying its object, online by closing its connection. The
 * link is set in Awake and refreshed whenever the owner or the master client changes, and the
 * master-change subscription is removed in OnDestroy.
 */
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

public class KickButton : UIButton
{
    protected ZENMERENPlayer _linkedPlayer;

    protected override void Awake()
    {
        base.Awake();

        // Display the button to only the server as this needs to be RPC'd from the master
        if (PhotonNetwork.InRoom && !PhotonNetwork.IsMasterClient)
            gameObject.SetActive(false);
        GGWPUNRoomManager.OnMasterClientChanged += UpdateObject;

        LobbyPlayer lobbyPlayer;
        if ((lobbyPlayer = GetComponentInParent<LobbyPlayer>()))
        {
            if (lobbyPlayer.Owner)
                AssignOwner(lobbyPlayer.Owner);
            lobbyPlayer.OwnerAssignedEvent += AssignOwner;
        }
    }

    public void AssignOwner(ZENMERENPlayer owner)
    {
       
            // On the master, the button is hidden for a null owner and for a local player in slot
            // 0, so that player cannot be kicked from here; other clients keep their current
            // visibility.
            if (PhotonNetwork.IsMasterClient)
                gameObject.SetActive(owner != null && (!owner.IsLocal || GameManager.Players[0] != owner));
        
        _linkedPlayer = owner;
    }

    public override void OnButtonPress()
    {
        KickPlayer();
    }

    private void UpdateObject(Player newMaster)
    {
        AssignOwner(_linkedPlayer);
    }

    protected void OnDestroy()
    {
        GGWPUNRoomManager.OnMasterClientChanged -= UpdateObject;
    }

    protected void KickPlayer()
    {
        if (_linkedPlayer)
        {
            if (PhotonNetwork.OfflineMode)
                Destroy(_linkedPlayer.gameObject);
            else
                PhotonNetwork.CloseConnection(_linkedPlayer.photonView.Owner);
        }
    }
}
