/*
 * Shows a modal message window with a title, body and a row of buttons built from a dictionary of
 * labels and callbacks. The static Create overloads open the window from a shared prefab and, once
 * it exists, pass their text and buttons to SetMessageBoxParameters, which sets the labels and
 * hands the buttons to Link. Each built button runs its own callback, or the close action when it
 * has none, and then closes the window. Back runs the close action too, unless the box was made
 * unclosable.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using I2.Loc;

public class MessageBox : UIWindow
{
    [Header("Message box settings")]
    [SerializeField]
    protected Localize _titleLabel;
    [SerializeField]
    protected Localize _messageBody;
    [SerializeField]
    protected LayoutGroup _buttonLayoutGroup;
    [SerializeField]
    protected Button _buttonPrefab;
    [SerializeField]
    protected TMP_Text _title;
    [SerializeField]
    protected TMP_Text _message;

    /// <summary>
    /// Stored by Link and run when the window is backed out of.
    /// </summary>
    protected UnityEngine.Events.UnityAction _closeAction;

    /// <summary>
    /// When false, Back returns without closing, so only the buttons can dismiss the box.
    /// </summary>
    protected bool _canBeClosed = true;

    public Localize MessageBody { get { return _messageBody; } }


    /// <summary>
    /// Takes localization terms, so the labels show translated text; a missing title or body
    /// component is skipped.
    /// </summary>
    public void SetMessageBoxParameters(LocalizedString title, LocalizedString message, Dictionary<LocalizedString, UnityEngine.Events.UnityAction> buttonCallbacks, UnityEngine.Events.UnityAction closeAction, bool canBeClosed)
    {
        _canBeClosed = canBeClosed;

        if (_titleLabel)
        {
            _titleLabel.Term = title.mTerm;
        }

        if (_messageBody)
        {
            _messageBody.Term = message.mTerm;
        }

        Link(buttonCallbacks, closeAction);
    }

    /// <summary>
    /// Shows raw strings instead: the localizing components are disabled so they do not overwrite
    /// the plain text labels. Unlike the other overload, every label field must be assigned here.
    /// </summary>
    public void SetMessageBoxParameters(string title, string message, Dictionary<LocalizedString, UnityEngine.Events.UnityAction> buttonCallbacks, UnityEngine.Events.UnityAction closeAction, bool canBeClosed = true)
    {
        _canBeClosed = canBeClosed;

        _titleLabel.enabled = false;
        _messageBody.enabled = false;

        _title.text = title;
        _message.text = message;

        Link(buttonCallbacks, closeAction);
    }

    /// <summary>
    /// Builds one button per entry under the layout group, chains neighbours with explicit left and
    /// right navigation, and selects the first one in the local event system. Nothing is built if
    /// the layout group, prefab or dictionary is missing, but the close action is still stored.
    /// </summary>
    private void Link(Dictionary<LocalizedString, UnityEngine.Events.UnityAction> buttonCallbacks, UnityEngine.Events.UnityAction closeAction)
    {
        if (_buttonLayoutGroup && _buttonPrefab && buttonCallbacks != null)
        {
            bool firstSelectedIsSet = false;
            Button prevButton = null;
            var controller = Rewired.ReInput.controllers.GetLastActiveController();
            foreach (var buttondescription in buttonCallbacks)
            {
                // Instantiate
                Button button = Instantiate(_buttonPrefab, _buttonLayoutGroup.transform);

                // Link our text
                button.GetComponentInChildren<Localize>().Term = buttondescription.Key.mTerm;

                // The delegate captures this entry, so each button calls its own callback; a null
                // callback falls back to the close action, and Close runs in both cases.
                button.onClick.AddListener(
                    delegate
                    {
                        if (buttondescription.Value != null)
                        {
                            buttondescription.Value.Invoke();
                        }
                        else
                        {
                            closeAction?.Invoke();
                        }

                        Close();
                    });

                // Navigation is a struct, so it is copied, changed and assigned back for the
                // change to take effect.
                var nav = button.navigation;
                nav.mode = Navigation.Mode.Explicit;
                button.navigation = nav;

                // Each new button is linked both ways with the previous one: for buttons A, B and
                // C, A's right goes to B, B's left to A and right to C, and C's left to B.
                if (prevButton)
                {
                    nav = prevButton.navigation;
                    nav.selectOnRight = button;
                    prevButton.navigation = nav;

                    nav = button.navigation;
                    nav.selectOnLeft = prevButton;
                    button.navigation = nav;
                }

                prevButton = button;

                // Determine which button should be selected initially
                if (!firstSelectedIsSet)
                {
                    if (LocalEventSystem)
                    {
                        LocalEventSystem.SetSelectedGameObject(button.gameObject);

                        // The first button is also recorded as the one to reselect, when that
                        // component is present.
                        if (LocalEventSystem.GetComponent<ReselectLastOnNavigationInput>())
                            LocalEventSystem.GetComponent<ReselectLastOnNavigationInput>().FirstSelected = button.gameObject;
                    }

                    firstSelectedIsSet = true;
                }
            }
        }

        _closeAction = closeAction;
    }

    public override void Back()
    {
        if (!_canBeClosed)
            return;

        _closeAction?.Invoke();

        base.Back();
    }

    /// <summary>
    /// Each overload checks that a window arrived before filling it in.
    /// </summary>
    public static void Create(LocalizedString title, LocalizedString message, Dictionary<LocalizedString, UnityEngine.Events.UnityAction> buttonCallbacks, UnityEngine.Events.UnityAction closeAction, bool canBeClosed = true)
    {
        OpenWindow<MessageBox>(GlobalReferences.DefaultMessageBoxPrefab, messageBox =>
        {
            if (!messageBox)
                return;

            messageBox.SetMessageBoxParameters(title, message, buttonCallbacks, closeAction, canBeClosed);
        });
    }

    public static void Create(string title, string message, Dictionary<LocalizedString, UnityEngine.Events.UnityAction> buttonCallbacks, UnityEngine.Events.UnityAction closeAction, bool canBeClosed = true)
    {
        OpenWindow<MessageBox>(GlobalReferences.DefaultMessageBoxPrefab, messageBox =>
        {
            if (!messageBox)
                return;

            messageBox.SetMessageBoxParameters(title, message, buttonCallbacks, closeAction, canBeClosed);
        });
    }

    public static void Create(MessageBoxDescriptionTwoOptions boxDesc, UnityEngine.Events.UnityAction confirm, UnityEngine.Events.UnityAction cancel, UnityEngine.Events.UnityAction closeAction, bool canBeClosed = true)
    {
        OpenWindow<MessageBox>(GlobalReferences.DefaultMessageBoxPrefab, messageBox =>
        {
            if (!messageBox)
                return;

            // Confirm and cancel become the two buttons, each closing the box after its callback.
            messageBox.SetMessageBoxParameters(boxDesc.Title, boxDesc.Message,
                new Dictionary<LocalizedString, UnityEngine.Events.UnityAction>()
                {
                    { boxDesc.Confirm, confirm },
                    { boxDesc.Cancel , cancel },
                },
                closeAction, canBeClosed);
        });
    }

    public static void Create(MessageBoxDescriptionTwoOptions boxDesc, UnityEngine.Events.UnityAction confirm, UnityEngine.Events.UnityAction cancel, UnityEngine.Events.UnityAction closeAction, UnityEngine.Events.UnityAction<MessageBox> onWindowCreatedClbk, bool canBeClosed = true)
    {
        OpenWindow<MessageBox>(GlobalReferences.DefaultMessageBoxPrefab, messageBox =>
        {
            if (!messageBox)
                return;

            // The creation callback runs before the parameters are set, so it sees the window
            // before its text and buttons are filled in.
            onWindowCreatedClbk?.Invoke(messageBox);

            messageBox.SetMessageBoxParameters(boxDesc.Title, boxDesc.Message,
                new Dictionary<LocalizedString, UnityEngine.Events.UnityAction>()
                {
                    { boxDesc.Confirm, confirm },
                    { boxDesc.Cancel , cancel },
                },
                closeAction, canBeClosed);
        });
    }

    public static void Create(MessageBoxDescriptionOneOption boxDesc, UnityEngine.Events.UnityAction confirm, UnityEngine.Events.UnityAction closeAction, bool canBeClosed = true)
    {
        OpenWindow<MessageBox>(GlobalReferences.DefaultMessageBoxPrefab, messageBox =>
        {
            if (!messageBox)
                return;

            messageBox.SetMessageBoxParameters(boxDesc.Title, boxDesc.Message, new Dictionary<LocalizedString, UnityEngine.Events.UnityAction>() { { boxDesc.Confirm, confirm } }, closeAction, canBeClosed);
        });
    }
}
