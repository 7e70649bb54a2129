/*
 * Joins a room by the key typed into the input field. The join button starts a coroutine that
 * waits for the room manager's join attempt and closes the window on success. On failure it shows
 * a room-full message when the last Photon error was GameFull, and a generic connection failure
 * otherwise.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using Photon.Pun;
using Photon.Realtime;

public class EnterRoomKeyWindow : OnlineContextUIWindow
{
    [Header("Prefabs")]
    [SerializeField] private UIWindow _openWindowOnJoinCoop;
    [SerializeField] private UIWindow _openWindowOnJoinVersus;

    [Header("Scene objects")]
    [SerializeField] private TMP_InputField _roomkeyInputField;
    [SerializeField] private Button _joinButton;

    void Awake()
    {
        _joinButton.onClick.AddListener(() =>
        {
            StartCoroutine(WaitUntilValidToClose((bool success) =>
            {
                if (success)
                {
                    Close();
                }
                else
                {
                    // Uses the error code the room manager kept from the failed join to tell a
                    // full room apart from other failures.
                    if (GGWPUNRoomManager.LastPhotonErrorCode == ErrorCode.GameFull)
                    {
                        MessageBox.Create(GlobalReferences.RoomFullErrorMessage, null, null);
                    }
                    else
                    {
                        MessageBox.Create(GlobalReferences.GenericConnectionFailMessage, null, null);
                    }
                }
            }));
        });
    }

    protected IEnumerator WaitUntilValidToClose(UnityAction<bool> canCloseCLBK)
    {
        bool success = false;
        yield return GGWPUNRoomManager.TryJoinRoom(_roomkeyInputField.text, (bool joinSuccess) => { success = joinSuccess; });
        canCloseCLBK?.Invoke(success);
    }
}
