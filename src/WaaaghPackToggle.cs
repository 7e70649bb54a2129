/*
 * Toggle bound to SpawnWaaaghPacks; it reads the value only after base.Start has fetched the
 * settings, and changes write it back.
 */
using UnityEngine;
using UnityEngine.UI;

public class WaaaghPackToggle : VersusToggle
{
    protected override void Start()
    {
        base.Start();

        _toggle.isOn = _currentSettings.SpawnWaaaghPacks;
    }

    protected override void ToggleSettingChanged(bool value)
    {
        base.ToggleSettingChanged(value);

        _currentSettings.SpawnWaaaghPacks = value;
    }
}
