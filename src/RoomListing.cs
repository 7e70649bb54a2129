using System.Collections;

using UnityEngine;
using UnityEngine.Events;

using I2.Loc;
using TMPro;
using Photon.Realtime;

/// <summary>
/// Is com a component that represents a single room in the list with the correct information.
/// </summary>
[RequireComponent(typeof(SelectConfirmButton))]
public class RoomListing : MonoBehaviour
{
    /// <summary>
    /// Represents one online room in the list, filled from the room's custom properties.
    /// </summary>
    private RoomInfo _thisRoom;

    [Header("Scene objects")]
    [SerializeField]
    private TMP_Text _roomName;
    [SerializeField]
    private Localize _typeTextLocTarget;
    [SerializeField]
    private Localize _mapLocTarget;
    [SerializeField]
    private TMP_Text _amtPlayers;
    [SerializeField]
    private Localize _privateLocTarget;
    [SerializeField]
    private Localize _statusLocTarget;

    [SerializeField]
    private TooltipLink _nameTooltipLink;
    [SerializeField]
    private TooltipLink _thumbnailTooltipLink;
    [SerializeField]
    private TooltipLink _descriptionTooltipLink;

    [Header("Prefabs")]
    [SerializeField]
    private UIWindow _openWindowOnJoinVersus;
    [SerializeField]
    private UIWindow _openWindowOnJoinCoop;

    [Header("Terms")]
    [SerializeField]
    private LocalizedString _versus;
    [SerializeField]
    private LocalizedString _coop;
    [SerializeField]
    private LocalizedString _public;
    [SerializeField]
    private LocalizedString _private;
    [SerializeField]
    private LocalizedString _statusPlaying;
    [SerializeField]
    private LocalizedString _statusLobby;

    /// <summary>
    /// Should be called after instantiating a listing. Sets all variables to the corresponding values by access the custom properties and adds the JoinRoom() functions to the OnConfirm event.
    /// </summary>
    public void SetInfo(RoomInfo room)
    {
        // Custom properties are read by key with direct casts, so a missing key or wrong type
        // throws here.
        _thisRoom = room;

        // Fill all the text fields and with the corresponding value when they are linked.
        if (_roomName)
        {
            _roomName.text = ProfanityFilter.FilterText((string)_thisRoom.CustomProperties["C0"]);
        }

        if (_typeTextLocTarget)
        {
            // A positive "C5" value marks a versus room; zero or less is shown as co-op.
            _typeTextLocTarget.SetTerm((int)_thisRoom.CustomProperties["C5"] > 0 ? _versus.mTerm : _coop.mTerm);
        }

        // Map details appear only when "C3" matches a known level; otherwise those fields keep
        // their old content.
        LevelDescription linkedLevel = LevelCollection.GetLevelFromUniqueID((string)_thisRoom.CustomProperties["C3"]);
        
        if (linkedLevel != null)
        {
            if (_mapLocTarget)
            {
                _mapLocTarget.SetTerm(linkedLevel.LevelName.mTerm);
            }
            if (_nameTooltipLink)
            {
                _nameTooltipLink.Term = linkedLevel.LevelName;
            }
            if (_descriptionTooltipLink)
            {
                _descriptionTooltipLink.Term = linkedLevel.LevelDesc;

            }
            if (_thumbnailTooltipLink)
            {
                _thumbnailTooltipLink.Sprite = linkedLevel.LevelThumbnail;
            }
        }

        if (_amtPlayers)
        {
            _amtPlayers.text = _thisRoom.PlayerCount.ToString() + "/" + _thisRoom.MaxPlayers.ToString();
        }

        if (_privateLocTarget)
        {
            // IsOpen drives the public/private label, so a closed room shows as private.
            _privateLocTarget.SetTerm(_thisRoom.IsOpen ? _public.mTerm : _private.mTerm);
        }
        if (_statusLocTarget)
        {
            // Only an exact "Lobby" status reads as in-lobby; any other value shows as playing.
            _statusLocTarget.SetTerm((string)_thisRoom.CustomProperties["C6"] == "Lobby" ? _statusLobby.mTerm : _statusPlaying.mTerm);
        }

        // Add join room function
        GetComponent<SelectConfirmButton>().OnConfirm += () =>
        {
            JoinRoom();
        };
    }
    /// <summary>
    /// If this function is called the player will connect to the room with this component values.
    /// </summary>
    public void JoinRoom()
    {
        StartCoroutine(WaitUntilValidToClose((bool success) =>
        {
            if (!success)
            {
                // A full room gets its own message; every other failure shows the generic
                // connection error.
                MessageBox.Create(GGWPUNRoomManager.LastPhotonErrorCode == ErrorCode.GameFull ? GlobalReferences.RoomFullErrorMessage : GlobalReferences.GenericConnectionFailMessage, null, null);
            }
        }));
    }

    protected IEnumerator WaitUntilValidToClose(UnityAction<bool> canCloseCLBK)
    {

        bool success = false;

        // Disconnect is attempted before joining the room.
        GGWPUNConnectionManager.TryDisconnect();

        yield return GGWPUNRoomManager.TryJoinRoom(_thisRoom.Name, (bool joinSuccess) =>
        {
            success = joinSuccess;
        });

        // Reports the join result once the join coroutine has finished.
        canCloseCLBK?.Invoke(success);
    }
}
