/*
 * Moves the EventSystem selection from a TMP input field back to its parent
 * InputFieldNavigationWrapper when the field is submitted or cancelled.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

[RequireComponent(typeof(TMP_InputField))]
public class InputFieldCancelHandler : MonoBehaviour
{
    protected InputFieldNavigationWrapper _navWrapper;
    protected TMP_InputField _inputField;

    private void Awake()
    {
        _inputField = GetComponent<TMP_InputField>();
        _navWrapper = GetComponentInParent<InputFieldNavigationWrapper>();
        _inputField.onSubmit.AddListener(OnSubmit);
    }

    private void OnSubmit(string inputFieldString)
    {
        SelectParent();
    }

    public void OnCancel(BaseEventData eventData)
    {
        SelectParent();
    }

    private void SelectParent()
    {
        // With no wrapper, both submit and cancel do nothing and the field stays active.
        if (_navWrapper)
        {
            // Selection is released and editing stopped before moving the selection, so the field
            // no longer takes typed input.
            _inputField.ReleaseSelection();
            _inputField.DeactivateInputField();
            EventSystem.current.SetSelectedGameObject(_navWrapper.gameObject);
        }
    }
}
