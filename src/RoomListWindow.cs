/*
 * Shows the room list. Before opening it connects to the master server and then joins the lobby,
 * moving the loading screen forward between steps and showing a message box on failure. Once
 * created, it subscribes to room-list updates and rebuilds one listing per cached room each time.
 * It tracks the listing the player last selected so the join button can join it, and going back
 * disconnects first.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class RoomListWindow : UIWindow
{
    [Header("Prefabs")]
    [Tooltip("The way a room is portrayed in the room list window (this)")]
    [SerializeField] private GameObject _roomListing;

    [Header("Scene objects")]
    [Tooltip("The parent of all the roomlistings")]
    [SerializeField] private Transform _content;
    private RoomListing _lastSelectedRoom;

    /// <summary>
    /// Loading-screen progress shown before connecting and before joining the lobby.
    /// </summary>
    private const float LOADING_SCREEN_PROGRESS_BASE = 0.25f;
    private const float LOADING_SCREEN_PROGRESS_JOININGLOBBY = 0.55f;

    protected override IEnumerator WaitUntillValidToOpen(UnityAction<bool> canOpenCLBK)
    {
        bool success = false;
        LoadingScreen.Open();
        LoadingScreen.SetLoadingProgress(LOADING_SCREEN_PROGRESS_BASE);
        yield return GGWPUNConnectionManager.TryConnectToMasterServer(false, (bool connected) => { success = connected; });
        if(!success)
        {
            // Reports failure straight away, and the lobby join is not attempted.
            canOpenCLBK?.Invoke(false);
            LoadingScreen.Close();
            MessageBox.Create(GlobalReferences.GenericConnectionFailMessage, null, null);
            yield break;
        }

        LoadingScreen.SetLoadingProgress(LOADING_SCREEN_PROGRESS_JOININGLOBBY);
        yield return GGWPUNLobbyManager.TryJoinLobby((bool joined) => { success = joined; });
        LoadingScreen.Close();
        if (!success)
        {
            MessageBox.Create(GlobalReferences.GenericConnectionFailMessage, null, null);
        }
        canOpenCLBK?.Invoke(success);
    }

    protected void Awake()
    {
        GGWPUNLobbyManager.RoomListUpdateEvent += OnRoomListUpdate;
        GGWPUNLobbyManager.UpdateRoomList();
    }

    protected void ReloadRooms()
    {
        GGWPUNLobbyManager.UpdateRoomList();
    }

    public void OnRoomListUpdate()
    {
        foreach (Transform item in _content)
        {
            // Inactive children under the content are kept. New copies are activated explicitly
            // below, so they are removed on the next rebuild.
            if (item.gameObject.activeSelf)
            {
                Destroy(item.gameObject);
            }
        }
        // The previous selection pointed at destroyed listings, so it is cleared and joining needs
        // a fresh selection.
        _lastSelectedRoom = null;

        foreach (var match in GGWPUNLobbyManager.CachedRooms)
        {
            var gameObject = Instantiate(_roomListing, _content);
            gameObject.GetComponent<RoomListing>().SetInfo(match);
            gameObject.gameObject.SetActive(true);
            gameObject.GetComponent<SelectConfirmButton>().OnSelected += OnListingSelected;
        }
    }

    private void OnListingSelected(SelectConfirmButton button)
    {
        _lastSelectedRoom = button.GetComponent<RoomListing>();
    }

    public void JoinGameClicked()
    {
        // Does nothing when no listing has been selected since the last rebuild.
        if(_lastSelectedRoom)
        {
            _lastSelectedRoom.JoinRoom();
        }
    }

    public override void Back()
    {
        // Disconnects before the base back behaviour runs.
        GGWPUNConnectionManager.TryDisconnect();
        base.Back();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        GGWPUNLobbyManager.RoomListUpdateEvent -= OnRoomListUpdate;
    }
}
