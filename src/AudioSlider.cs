/*
 * Binds a UI slider to one audio volume in Options, writing each slider move straight into Options
 * while tracking an applied value and a confirmed value for revert. Awake reads the volume and
 * subscribes to the Options apply, revert, default and confirm events, and OnDestroy removes those
 * subscriptions.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(UnityEngine.UI.Slider))]
public class AudioSlider : MonoBehaviour, ISettingsControl
{
	[SerializeField]
	protected AudioTypes _type;

	[SerializeField]
	protected Slider _slider;

	protected float _currentValue;
	protected float _revertableValue;
	protected void Awake() {
		if ( !_slider ) {
			_slider = GetComponent<Slider>();
		}
		// The slider is set before the listener is added, so this first read does not write back
		// to Options.
		_slider.value = Options.GetAudioVolume( _type );
		_currentValue = Options.GetAudioVolume( _type );
		_revertableValue = Options.GetAudioVolume( _type );

		Options.OnApply += ApplyValue;
		Options.OnRevert += RevertValue;
		Options.OnRestoreDefault += ResetValue;
		Options.OnAppliedConfirmed += OnAppliedConfirmed;
		_slider.onValueChanged.AddListener( ValueChanged );
	}

	private void ValueChanged( float value ) {
		Options.SetAudioVolume( _type, _slider.value );
	}

	public virtual void ResetValue() {
		// When the slider actually moves, ValueChanged writes the default into Options, so the
		// next read returns it.
		_slider.value = Options.GetDefault( _type );
		_currentValue = Options.GetAudioVolume( _type );
	}

	public virtual void RevertValue() {
		_slider.value = _revertableValue;
		_currentValue = _revertableValue;
	}

	public virtual void ApplyValue() {
		_currentValue = _slider.value;
	}

	public virtual void OnAppliedConfirmed() {
		_revertableValue = _currentValue;
	}

	void OnDestroy() {
		_currentValue = _slider.value;
		Options.OnApply -= ApplyValue;
		Options.OnRevert -= RevertValue;
		Options.OnRestoreDefault -= ResetValue;
		Options.OnAppliedConfirmed -= OnAppliedConfirmed;
	}
}
