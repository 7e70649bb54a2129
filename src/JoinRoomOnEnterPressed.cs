/*
 * Clicks a join button when the required input field is submitted with the Return key held and the
 * button is interactable.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(TMPro.TMP_InputField))]
public class JoinRoomOnEnterPressed : MonoBehaviour
{
    [SerializeField] private Button _joinGameButton;

    private void Start()
    {
        var inputField = GetComponent<TMPro.TMP_InputField>();
        inputField.onSubmit.AddListener(OnSubmit);
    }

    private void OnSubmit(string inputFieldString)
    {
        // Submissions made without Return held down are ignored.
        if ((UnityEngine.Input.GetKey(KeyCode.Return)) && _joinGameButton.interactable)
        {
            _joinGameButton.onClick.Invoke();
        }
    }
}
