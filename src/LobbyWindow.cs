/*
 * A lobby window that, when marked offline and not already in a room, creates an offline room
 * before it is allowed to open.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class LobbyWindow : UIWindow
{
    public bool IsOffline;
    public bool IsVersus;

    protected override IEnumerator WaitUntillValidToOpen(UnityAction<bool> canOpenCLBK)
    {
        bool success = false;
        if (IsOffline && !GGWPUNRoomManager.InRoom)
        {
            // The offline room is created as not public, without hot join and with no name.
            yield return GGWPUNRoomManager.TryCreateRoom(IsOffline, false, new ZENMERENRoomProperties(IsVersus, false, ""), (bool createSuccess) => { success = createSuccess; });
        }
        else
        {
            success = true;
        }
        canOpenCLBK?.Invoke(success);
    }

    public override void Back()
    {
        // Leaving the lobby disconnects, except when an attached LobbyManager is in loadout-only
        // mode.
        base.Back();
        if (GetComponent<LobbyManager>() && GetComponent<LobbyManager>().LoadoutOnly)
        {
            return;
        }
        GGWPUNConnectionManager.TryDisconnect();
    }
}
