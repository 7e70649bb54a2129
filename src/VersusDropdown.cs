/*
 * Generic enum dropdown bound to the current VersusSettings. Subclasses write the chosen value in
 * DropdownValueChanged, then OnSelectedEnum calls SyncValues. The settings are fetched again when
 * missing, and the base initial value is default(T), the enum's zero value.
 */
using System;
using UnityEngine;

public class VersusDropdown<T> : EnumDropDown<T>
    where T : Enum
{
    protected VersusSettings _currentSettings;
    
    public override void Initialize()
    {
        base.Initialize();
        FindSettings();
        _dropdown.RefreshShownValue();
    }

    protected override void OnSelectedEnum(T selectedValue)
    {
        // Settings may be absent at first use, so they are fetched before the subclass writes.
        if (!_currentSettings)
        {
            FindSettings();
        }
        DropdownValueChanged(selectedValue);
        
        if (_currentSettings)
        {
            _currentSettings.SyncValues();
        }
    }

    protected virtual void DropdownValueChanged(T selectedValue)
    {
    }

    protected void FindSettings()
    {
        _currentSettings = VersusSettingsLibrary.GetCurrentSettings();
    }

    protected override T GetInitialValue()
    {
        return default;
    }
}
