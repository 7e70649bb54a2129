/*
 * Binds a slider to one integer slider option, writing each move into Options at once while
 * tracking an applied value and a confirmed value for revert. Awake reads the option and
 * subscribes to the Options events, which OnDestroy removes.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// To be added to a slider that sets a "SliderOption" value in connection with Options.cs to store player settings.
/// </summary>
public class SettingsSlider : MonoBehaviour, ISettingsControl
{
	[SerializeField]
	protected SliderOptions _option;

	protected Slider _slider;

	protected int _currentValue;
	protected int _revertableValue;
	protected void Awake() {
		if ( !_slider ) {
			_slider = GetComponent<Slider>();
		}
		// The slider is set before the listener is added, so this read does not write back.
		_slider.value = Options.GetSliderValue( _option );
		_currentValue = Options.GetSliderValue( _option );
		_revertableValue = Options.GetSliderValue( _option );

		Options.OnApply += ApplyValue;
		Options.OnRevert += RevertValue;
		Options.OnRestoreDefault += ResetValue;
		Options.OnAppliedConfirmed += OnAppliedConfirmed;

		_slider.onValueChanged.AddListener( ValueChanged );
	}

	public void ApplyValue() {
		// Slider values are truncated to int, so 3.7 becomes 3.
		_currentValue = (int)_slider.value;
	}

	private void ValueChanged(float value) {
		Options.SetSliderValue( _option, (int)_slider.value );
	}

	public void ResetValue() {
		_slider.value = Options.GetDefault( _option );
		_currentValue = Options.GetSliderValue( _option );
	}

	public void RevertValue() {
		_slider.value = _revertableValue;
		_currentValue = _revertableValue;
	}

	public void OnAppliedConfirmed() {
		_revertableValue = _currentValue;
	}

	void OnDestroy() {
		// Puts the slider back to the last applied value; if that differs, ValueChanged writes it
		// into Options.
		_slider.value = _currentValue;
		Options.OnApply -= ApplyValue;
		Options.OnRevert -= RevertValue;
		Options.OnRestoreDefault -= ResetValue;
		Options.OnAppliedConfirmed -= OnAppliedConfirmed;
	}
}
