/*
 * Binds a toggle to one boolean option; clicks change only the pending value, which Options
 * receives on apply, with a confirmed copy kept for revert. Awake reads the option and subscribes
 * to the Options events; OnDestroy removes them.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent( typeof(Toggle) )]
public class SettingsToggle : MonoBehaviour, ISettingsControl
{
	[SerializeField]
	protected ToggleOptions _option = ToggleOptions.Gore;

	protected Toggle _toggle;

	protected bool _currentValue;
	protected bool _revertableValue;

	protected virtual void Awake() {
		_toggle = GetComponent<Toggle>();
		// The toggle is set before ValueChanged is attached, so this does not count as a change.
		_toggle.isOn = Options.GetToggleValue( _option );
		_currentValue = Options.GetToggleValue( _option );
		_revertableValue = Options.GetToggleValue( _option );
		Options.OnApply += ApplyValue;
		Options.OnRevert += RevertValue;
		Options.OnRestoreDefault += ResetValue;
		Options.OnAppliedConfirmed += OnAppliedConfirmed;

		_toggle.onValueChanged.AddListener( ValueChanged );
	}

	public virtual void ValueChanged( bool value ) {
		_currentValue = value;
	}

	public virtual void ApplyValue() {
		Options.SetToggleValue( _option, _currentValue );
	}

	public virtual void ResetValue() {
		// If isOn changes here, ValueChanged also stores the same default.
		_toggle.isOn = Options.GetDefault( _option );
		_currentValue = Options.GetDefault( _option );
	}

	public virtual void RevertValue() {
		_toggle.isOn = _revertableValue;
		_currentValue = _revertableValue;
	}

	public virtual void OnAppliedConfirmed() {
		_revertableValue = _currentValue;
	}

	void OnDestroy() {
		Options.OnApply -= ApplyValue;
		Options.OnRevert -= RevertValue;
		Options.OnRestoreDefault -= ResetValue;
		Options.OnAppliedConfirmed -= OnAppliedConfirmed;
	}
}
