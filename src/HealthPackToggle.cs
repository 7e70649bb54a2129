/*
 * Mirrors the SpawnHealthSquigs versus setting: it is read after the base Start and written back
 * after each base change handler.
 */
using UnityEngine;

public class HealthPackToggle : VersusToggle
{
    protected override void Start()
    {
        base.Start();
        _toggle.isOn = _currentSettings.SpawnHealthSquigs;
    }

    protected override void ToggleSettingChanged(bool value)
    {
        base.ToggleSettingChanged(value);
        _currentSettings.SpawnHealthSquigs = value;
    }
}
