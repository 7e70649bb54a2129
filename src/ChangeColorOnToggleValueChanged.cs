/*
 * Tints a target Graphic with an on or off colour whenever the Toggle's value changes, and can
 * optionally apply the current state once in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class ChangeColorOnToggleValueChanged : MonoBehaviour
{
	[SerializeField]
	bool _forceOnAwake = true;
	[SerializeField]
	Graphic _targetGraphic;
	[SerializeField]
	Color _offColor = Color.grey;
	[SerializeField]
	Color _onColor = Color.white;

	void Awake()
	{
		var toggle = GetComponent<Toggle>();
		toggle.onValueChanged.AddListener(OnToggleValueChanged);

		if (_forceOnAwake)
		{
			// Without this call, the graphic keeps its authored colour until the toggle first
			// changes.
			OnToggleValueChanged(toggle.isOn);
		}
	}

	void OnToggleValueChanged(bool isOn)
	{
		// When no graphic is assigned, nothing is tinted.
		if (_targetGraphic)
		{
			_targetGraphic.color = isOn ? _onColor : _offColor;
		}
	}
}
