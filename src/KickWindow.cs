/*
 * Keeps a set of kick listings in step with the players in the game. It subscribes to player join
 * and leave events and relinks every listing on each change. It backs out of the window once one
 * player or fewer remains.
 */
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

public class KickWindow : UIWindow
{
    protected KickListing[] _kickListings;

    protected override void Awake()
    {
        base.Awake();
        _kickListings = GetComponentsInChildren<KickListing>();
        GameManager.OnPlayerJoined += PlayerCountChanged;
        GameManager.OnPlayerLeft += PlayerCountChanged;
    }

    protected void PlayerCountChanged(ZENMERENPlayer player)
    {
        if (GameManager.PlayerCount <= 1)
        {
            Back();
        }
        else if (_kickListings != null)
        {
            foreach (var item in _kickListings)
            {
                item.LinkPlayer();
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Unsubscribes from the static events so the destroyed window is not called back.
        GameManager.OnPlayerJoined -= PlayerCountChanged;
        GameManager.OnPlayerLeft -= PlayerCountChanged;
    }
}
