/*
 * A button that switches between the keyboard/mouse and controller keybinding panels. The starting
 * panel comes from the last active Rewired controller type, and the label follows whichever panel
 * is shown.
 */
using UnityEngine;
using TMPro;
using I2.Loc;

public class ShowCorrectKeybindTab : UIButton
{
    [SerializeField]
    protected GameObject _keyBoardMouseDisplay = null;
    [SerializeField]
    protected GameObject _controllerDisplay = null;
    [SerializeField]
    protected TMP_Text _buttonText = null;
    [SerializeField]
    protected LocalizedString _stringWhenKeyboardIsActive = null;
    [SerializeField]
    protected LocalizedString _stringWhenControllerIsActive = null;

    protected void Start()
    {
        // Controller types other than keyboard, mouse or joystick leave both panels as they are in
        // the scene.
        switch (Rewired.ReInput.controllers.GetLastActiveControllerType())
        {
            case Rewired.ControllerType.Keyboard:
            case Rewired.ControllerType.Mouse:
                _keyBoardMouseDisplay.SetActive(true);
                _controllerDisplay.SetActive(false);
                break;

            case Rewired.ControllerType.Joystick:
                _controllerDisplay.SetActive(true);
                _keyBoardMouseDisplay.SetActive(false);
                break;
        }

        UpdateButtonText();
    }

    public override void OnButtonPress()
    {
        // Each panel is flipped on its own, so they stay opposite only if exactly one was active
        // before.
        _controllerDisplay.SetActive(!_controllerDisplay.activeSelf);
        _keyBoardMouseDisplay.SetActive(!_keyBoardMouseDisplay.activeSelf);

        UpdateButtonText();
    }

    private void UpdateButtonText()
    {
        // The label depends only on the keyboard panel: the keyboard string while it is shown, the
        // controller string otherwise.
        _buttonText.text = _keyBoardMouseDisplay.activeSelf ? _stringWhenKeyboardIsActive : _stringWhenControllerIsActive;
    }
}
