/*
 * Dropdown for the framerate setting that holds a pending choice and writes it to Options only on
 * apply, keeping a confirmed copy for revert. Each frame it also enables the linked framerate
 * slider only while Unlimited is chosen and the dropdown is interactable.
 */
using UnityEngine;
using UnityEngine.UI;

public class FramerateDropdown : EnumDropDown<FramerateSetting>, ISettingsControl
{
	protected override void Awake() {
		base.Awake();
		_currentValue = Options.FramerateSetting;
		_revertableValue = Options.FramerateSetting;

		SetDropDownValue( Options.FramerateSetting );

		Options.OnApply += ApplyValue;
		Options.OnRevert += RevertValue;
		Options.OnRestoreDefault += ResetValue;
		Options.OnAppliedConfirmed += OnAppliedConfirmed;
	}

	public void ApplyValue() {
		Options.FramerateSetting = _currentValue;
	}

	public void ResetValue() {
		// Restoring defaults always picks Unlimited here instead of reading a default from
		// Options.
		_currentValue = FramerateSetting.Unlimited;
		SetDropDownValue( FramerateSetting.Unlimited );
		// RefreshShownValue updates the caption text to match the new selection.
		_dropdown.RefreshShownValue();
	}

	public void RevertValue() {
		_currentValue = _revertableValue;
		SetDropDownValue( _revertableValue );
		_dropdown.RefreshShownValue();
	}

	public void OnAppliedConfirmed() {
		_revertableValue = _currentValue;
	}

	protected override void OnSelectedEnum( FramerateSetting selectedValue ) {
		_currentValue = selectedValue;
	}

	void OnDestroy() {
		Options.OnApply -= ApplyValue;
		Options.OnRevert -= RevertValue;
		Options.OnRestoreDefault -= ResetValue;
		Options.OnAppliedConfirmed -= OnAppliedConfirmed;

	}

	[SerializeField]
	protected Slider _framerateSlider;

	private void Update() {
		bool desiredState = GetCurrentValue() == FramerateSetting.Unlimited && _dropdown.interactable;
		// Writing only on a change leaves the slider untouched on most frames.
		if ( _framerateSlider.interactable != desiredState ) {
			_framerateSlider.interactable = desiredState;
		}
	}
	protected override FramerateSetting GetInitialValue() {
		return Options.FramerateSetting;
	}
}
