/*
 * Cleans the text of the sibling TMP_InputField in place: SanitizeInput optionally uppercases it,
 * removes every character not found in _allowedCharacters, cuts it to _maxInputLength and writes
 * the result back. The field reference is fetched in Start, so SanitizeInput relies on Start
 * having run first.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TMP_InputField))]
public class SanitizeKeyInput : MonoBehaviour
{
    [SerializeField]
    private string _allowedCharacters = "ABCDEFGHJKLMNPQRSTUVWXYZ123456789";
    [SerializeField]
    private byte _maxInputLength = 5;
    [SerializeField]
    private bool _forceCaps = true;
    private TMP_InputField _linkedInputField;

    private void Start() {
        _linkedInputField = GetComponent<TMP_InputField>();
    }

    public void SanitizeInput() {
        string sanitizedString = _linkedInputField.text;
        if (_forceCaps) {
            sanitizedString = sanitizedString.ToUpper();
        }
        
        // Walking from the end keeps the indices still to visit valid after a removal; e.g.
        // "ab-c12345" is uppercased to "AB-C12345", then becomes "ABC12345".
        for (int i = sanitizedString.Length-1; i >= 0; i--) {
            if (!_allowedCharacters.Contains(sanitizedString[i].ToString())) {
                sanitizedString = sanitizedString.Remove(i, 1);
            }
        }
        // A limit of 0 turns truncation off; with 5, "ABC12345" is cut to "ABC12".
        if (_maxInputLength > 0 && sanitizedString.Length > _maxInputLength) {
            sanitizedString = sanitizedString.Remove(_maxInputLength, sanitizedString.Length - _maxInputLength);
        }
        
        _linkedInputField.text = sanitizedString;
    }
}
