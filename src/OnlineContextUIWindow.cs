/*
 * A base for windows that need an authenticated online session before they open.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class OnlineContextUIWindow : UIWindow
{

    protected override IEnumerator WaitUntillValidToOpen(UnityAction<bool> canOpenCLBK)
    {
        // When another online window is already on top, the session is treated as valid and the
        // check is skipped.
        if((UIWindow.GetTopLevelWindow() is OnlineContextUIWindow))
        {
            canOpenCLBK?.Invoke(true);
            yield break;
        }
        yield return GGWPUNConnectionManager.AuthenticationCheck((bool success) => {
            if (!success)
            {
                // A failed check sends the player back to the main menu with a connection-failure
                // message.
                GGWPUNLevelLoadManager.ReturnToMainMenu(null, GlobalReferences.GenericConnectionFailMessage);
            }
            canOpenCLBK?.Invoke(success);

        } );
    }
}
