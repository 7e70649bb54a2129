/*
 * Lets the player set up and create an online room. Each toggle and the name field are loaded from
 * saved data in Awake, and every change is written straight back, so the last choices come back
 * next time. Pressing create runs a coroutine that asks the room manager to create a room from the
 * current fields and reports the result through a callback. On success the versus or coop
 * follow-up window opens and this one closes; otherwise a connection-failure message box appears.
 * Hot join only applies to coop, so it is forced off and locked while versus is selected.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class CreateRoomWindow : OnlineContextUIWindow
{
    [SerializeField] private string _defaultRoomName = "Unnamed Room";

    [Header("Prefabs")] 
    [SerializeField] private UIWindow _openWindowOnCreateVersus;
    [SerializeField] private UIWindow _openWindowOnCreateCoop;

    [Header("Scene objects")]
    [SerializeField] private Toggle _publicGameSetting;
    [SerializeField] private Toggle _versusSetting;
    [SerializeField] private Toggle _allowHotJoinToggle;
    [SerializeField] private TMP_InputField _roomNameInputField;
    [SerializeField] private Button _createButton;

    /// <summary>
    /// These start true, but Awake overwrites them from saved data before any listener is attached.
    /// </summary>
    private bool _isPublic = true;
    private bool _isVersus = true;
    private bool _allowHotJoin = true;
    private string _roomName = "";

    private void Awake()
    {
        _isPublic = SaveData.GetBool(SaveDataDefines.RoomCreation_Public);
        _publicGameSetting.isOn = _isPublic;
        _publicGameSetting.onValueChanged.AddListener(PublicPrivateSettingChanged);

        _isVersus = SaveData.GetBool(SaveDataDefines.RoomCreation_Versus);
        _versusSetting.isOn = _isVersus;
        _versusSetting.onValueChanged.AddListener(VersusCoopSettingChanged);

        _allowHotJoin = SaveData.GetBool(SaveDataDefines.RoomCreation_Hotjoin);
        // The toggle shows hot join only for coop, while the saved preference stays in
        // _allowHotJoin so switching back to coop restores it.
        _allowHotJoinToggle.isOn = _allowHotJoin && !_isVersus;
        _allowHotJoinToggle.interactable = !_isVersus;
        _allowHotJoinToggle.onValueChanged.AddListener(AllowHotJoinSettingChanged);

        _roomName = SaveData.GetString(SaveDataDefines.RoomCreation_RoomName);
        // A missing or empty saved name falls back to the account name.
        if (string.IsNullOrEmpty(_roomName))
        {
            _roomName = AccountManager.AccountName;
        }
        _roomNameInputField.text = _roomName;
        _roomNameInputField.onValueChanged.AddListener(RoomNameChanged);

        _createButton.onClick.AddListener(() =>
        {
            StartCoroutine(WaitUntilValidToClose((bool success) =>
            {
                if (success)
                {
                    if (_isVersus)
                    {
                        OpenWindow(_openWindowOnCreateVersus);
                    }
                    else
                    {
                        OpenWindow(_openWindowOnCreateCoop);
                    }
                    Close();
                }
                else
                {
                    MessageBox.Create(GlobalReferences.GenericConnectionFailMessage, null, null);
                }
            }));
        });
    }

    protected IEnumerator WaitUntilValidToClose(UnityAction<bool> canCloseCLBK)
    {
        bool success = false;
        yield return GGWPUNRoomManager.TryCreateRoom(false,
            _isPublic,
            new ZENMERENRoomProperties(_isVersus, _allowHotJoin && !_isVersus, _roomName),
            (bool succeeded) => { success = succeeded; });
        canCloseCLBK?.Invoke(success);
    }

    protected void PublicPrivateSettingChanged(bool value)
    {
        _isPublic = value;
        SaveData.SetBool(SaveDataDefines.RoomCreation_Public, _isPublic);
    }

    protected void VersusCoopSettingChanged(bool value)
    {
        _isVersus = value;
        // Setting isOn fires AllowHotJoinSettingChanged. That handler ignores the forced false
        // while versus is on, so the stored preference is not overwritten.
        _allowHotJoinToggle.isOn = _allowHotJoin && !_isVersus;
        _allowHotJoinToggle.interactable = !_isVersus;
        SaveData.SetBool(SaveDataDefines.RoomCreation_Versus, _isVersus);
    }

    protected void AllowHotJoinSettingChanged(bool value)
    {
        // Changes made while versus is selected are ignored, which keeps the coop preference
        // intact when the versus switch forces the toggle off.
        if (!_isVersus)
        {
            _allowHotJoin = value;
            SaveData.SetBool(SaveDataDefines.RoomCreation_Hotjoin, _allowHotJoin);
        }
        
    }

    protected void RoomNameChanged(string value)
    {
        // The filtered text is what gets saved and sent with the room, but the input field keeps
        // showing what was typed.
        _roomName = ProfanityFilter.FilterText(value);
        SaveData.SetString(SaveDataDefines.RoomCreation_RoomName, _roomName);
    }
}
