using UnityEngine;
using UnityEngine.UI;

[RequireComponent( typeof(Toggle) )]
public class SaveOptionsToggle : MonoBehaviour
{
	private Toggle _toggle;
	// Start is called before the first frame update
	void Start()
	{
		_toggle = GetComponent<Toggle>();
		_toggle.onValueChanged.AddListener( ToggleChanged );
	}

	/// <summary>
	/// Only switching on saves; switching off writes nothing.
	/// </summary>
	public void ToggleChanged(bool value) {
		if ( value ) {
			Options.SaveAllOptions();
		}
	}
}
