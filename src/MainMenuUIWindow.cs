/*
 * Disconnects from the network whenever the main menu is about to open, then runs the base open
 * check.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class MainMenuUIWindow : UIWindow
{
    protected override IEnumerator WaitUntillValidToOpen(UnityAction<bool> canOpenCLBK)
    {
        GGWPUNConnectionManager.TryDisconnect();
        yield return base.WaitUntillValidToOpen(canOpenCLBK);
    }
}
