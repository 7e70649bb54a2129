/*
 * Once in Start, copies _xboxText into the TextMeshProUGUI. Only that field is read by this code.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TextMeshProUGUI))]
public class PlatformSpecificString : MonoBehaviour
{
	[SerializeField]
	string _xboxText = string.Empty;
	[SerializeField]
	string _switchText = string.Empty;
	[SerializeField]
	string _playstationText = string.Empty;

	void Start()
	{
		string text = string.Empty;
		text = _xboxText;
		GetComponent<TextMeshProUGUI>().text = text;
	}
}
