/*
 * Shows this object only while the linked player is ready.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;

[RequireComponent(typeof(Image))]
public class ReadyImage : PlayerLoadoutComponent
{
    protected override void LinkPlayer(ZENMERENPlayer player)
    {
        // A remote player's ready image does not catch pointer clicks.
        if (!player.IsLocal)
        {
            Image image = GetComponent<Image>();
            if (image != null)
            {
                image.raycastTarget = false;
            }
        }

        // Ready is reset on link, then applied once so the image starts hidden.
        player.Ready = false;
        player.OnReady += OnReady;

        OnReady(player.Ready);
    }

    private void OnReady(bool ready)
    {
        gameObject.SetActive(ready);
    }

    private void OnDestroy()
    {
        if (Owner)
        {
            Owner.OnReady -= OnReady;
        }
    }
}
