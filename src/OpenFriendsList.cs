/*
 * Opens the Galaxy invite overlay carrying "Room:" plus the current Photon room name.
 */
using Galaxy.Api;
using Photon.Pun;
using UnityEngine;

public class OpenFriendsList : UIButton
{
    public override void OnButtonPress()
    {
        GalaxyInstance.Friends().ShowOverlayInviteDialog("Room:" + PhotonNetwork.CurrentRoom.Name);
    }
}
