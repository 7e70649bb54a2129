/*
 * Each frame, makes the button interactable only while the linked input field holds the required
 * number of characters.
 */
using UnityEngine;
using UnityEngine.UI;

    [RequireComponent(typeof(Button))]
public class DisableButtonWhileTextInvalid : MonoBehaviour
{
    [SerializeField]
    int _requiredCharacterCount = 5;

    [SerializeField]
    private TMPro.TMP_InputField _linkedInputField;
    private Button _linkedButton;

    protected void Awake()
    {
        _linkedButton = GetComponent<Button>();
        // Without a linked field the component disables itself, so Update never runs.
        if (_linkedInputField == null)
        {
            enabled = false;
            Debug.LogWarning("DisableButtonWhileTextInvalid::Awake - Linked input field was not filled in!");
        }
    }

    protected void Update()
    {
        // The count must match exactly: with 5 required, both 4 and 6 characters leave the button
        // disabled.
        _linkedButton.interactable = _linkedInputField.text.Length == _requiredCharacterCount;
    }
}
