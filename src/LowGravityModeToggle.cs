/*
 * Mirrors the LowGravityMode versus setting: it is read after the base Start and written back
 * after each change.
 */
using UnityEngine;

public class LowGravityModeToggle : VersusToggle
{
    protected override void Start()
    {
        base.Start();
        _toggle.isOn = _currentSettings.LowGravityMode;
    }

    protected override void ToggleSettingChanged(bool value)
    {
        base.ToggleSettingChanged(value);
        _currentSettings.LowGravityMode = value;
    }
}
