/*
 * A dropdown for the window mode that follows the options apply and revert cycle. A selection only
 * changes the pending value. Apply writes it to Options, and a confirmation makes it the new
 * revert point. Revert goes back to that point, and Restore Default picks exclusive fullscreen.
 */
using UnityEngine;

[RequireComponent(typeof(TMPro.TMP_Dropdown))]
public class WindowModeDropdown : EnumDropDown<FullScreenMode>, ISettingsControl
{
    protected override void Awake()
    {
        base.Awake();
        // Both the pending value and the revert point start from the stored setting.
        _currentValue = Options.WindowModeSetting;
        _revertableValue = Options.WindowModeSetting;
        SetDropDownValue(Options.WindowModeSetting);
        Options.OnApply += ApplyValue;
        Options.OnRevert += RevertValue;
        Options.OnRestoreDefault += ResetValue;
        Options.OnAppliedConfirmed += OnAppliedConfirmed;
    }

    public void ApplyValue()
    {
        Options.WindowModeSetting = _currentValue;
    }

    public void ResetValue()
    {
        // The default is exclusive fullscreen, and it stays pending until Apply.
        _currentValue = FullScreenMode.ExclusiveFullScreen;
        SetDropDownValue(FullScreenMode.ExclusiveFullScreen);
        _dropdown.RefreshShownValue();
    }

    public void RevertValue()
    {
        _currentValue = _revertableValue;
        SetDropDownValue(_revertableValue);
        _dropdown.RefreshShownValue();
    }

    public void OnAppliedConfirmed()
    {
        // The confirmed value becomes the point Revert returns to.
        _revertableValue = _currentValue;
    }

    protected override void OnSelectedEnum(FullScreenMode selectedValue)
    {
        _currentValue = selectedValue;
    }

    private void OnDestroy()
    {
        Options.OnApply -= ApplyValue;
        Options.OnRevert -= RevertValue;
        Options.OnRestoreDefault -= ResetValue;
        Options.OnAppliedConfirmed -= OnAppliedConfirmed;
    }

    protected override FullScreenMode GetInitialValue()
    {
        return Options.WindowModeSetting;
    }
}
