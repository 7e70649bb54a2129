/*
 * Once in Start, writes the text of _xboxText into the TextMeshProUGUI. Only that field is read by
 * this code.
 */
using I2.Loc;
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class PlatformSpecificLocalizedString : MonoBehaviour
{
    [SerializeField]
    LocalizedString _xboxText;
    [SerializeField]
    LocalizedString _switchText;
    [SerializeField]
    LocalizedString _playstationText;

    void Start()
    {
        string text = string.Empty;
        text = _xboxText.ToString();
        GetComponent<TextMeshProUGUI>().text = text;
    }
}
