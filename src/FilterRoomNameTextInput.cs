/*
 * When the input field is submitted, stores the text as the lobby's room-name filter and refreshes
 * the room list. The listener is removed on destroy.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(TMP_InputField))]
public class FilterRoomNameTextInput : MonoBehaviour
{
    protected TMP_InputField _inputField;
    void Awake()
    {
        _inputField = GetComponent<TMP_InputField>();
        _inputField.onSubmit.AddListener(ApplyNameFilter);
    }

    private void ApplyNameFilter(string filter)
    {
        Debug.Log("Setting namefilter to " + filter);
        // The filter is set before UpdateRoomList so that the refresh applies it.
        GGWPUNLobbyManager.NameFilter = filter;
        GGWPUNLobbyManager.UpdateRoomList();
    }
    private void OnDestroy()
    {
        _inputField.onSubmit.RemoveListener(ApplyNameFilter);
    }
}
