/*
 * Moves the event system's selection onto a text input field when this button is pressed.
 */
using UnityEngine.EventSystems;

public class InputFieldNavigationWrapper : UIButton
{
    [UnityEngine.SerializeField] protected TMPro.TMP_InputField _targetInputField;
    [UnityEngine.SerializeField] protected TMPro.TMP_Text _localizedText;

    protected override void Awake()
    {
        base.Awake();

        // attempt to find our text field
        if (_targetInputField == null)
            _targetInputField = this.GetComponentInChildren<TMPro.TMP_InputField>();
    }

    public override void OnButtonPress()
    {
        // Does nothing if no field was found or no event system is current.
        if (_targetInputField && EventSystem.current)
        {
            EventSystem.current.SetSelectedGameObject(_targetInputField.gameObject);
        }
    }

}
