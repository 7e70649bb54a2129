/*
 * Closes the room to joiners while this level-selection window is open, and disconnects when the
 * player backs out or the connection drops.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(UIWindow))]
public class OnlinePreLobbyLevelSelector : MonoBehaviour
{
    [SerializeField]
    protected Button _backButton;

    protected UIWindow _window;
    protected bool _backedOut;

    protected void Awake()
    {
        GGWPUNRoomManager.SetRoomOpen(false);

        _backButton.onClick.AddListener(BackOut);

        _window = GetComponent<UIWindow>();
        _window.OnBacked += BackOut;
    }

    protected void BackOut()
    {
        _backedOut = true;
        PhotonNetwork.Disconnect();
    }

    protected void Update()
    {
        // check connection manager if we're connected
        if (!GGWPUNConnectionManager.IsConnected)
        {
            // Invoking the back button's click runs BackOut through its listener.
            _backButton.onClick.Invoke();
        }
    }

    protected void OnDestroy()
    {
        // The room is reopened only if the window closed without backing out.
        if (!_backedOut)
            GGWPUNRoomManager.SetRoomOpen(true);
    }
}
