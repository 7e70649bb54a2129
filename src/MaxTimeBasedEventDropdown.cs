/*
 * Dropdown for the time-based win limit: Initialize shows the current setting and its label text,
 * and each selection is written back to the settings when they exist.
 */
using TMPro;
using UnityEngine;

public class MaxTimeBasedEventDropdown : VersusDropdown<Versus_MaxTime>
{
    [SerializeField]
    protected TMP_Text _label;
    
    public override void Initialize()
    {
        base.Initialize();
        // Maps the stored enum to its dropdown index, then refreshes the visible caption to match.
        _dropdown.value = GetDropdownValue(_currentSettings.MaxTimeBasedEvent);
        _dropdown.RefreshShownValue();
        _label.text = _currentSettings.MaxTimeBasedEventLabel;
    }

    protected override void DropdownValueChanged(Versus_MaxTime selectedValue)
    {
        base.DropdownValueChanged(selectedValue);
        
        if (_currentSettings)
        {
            _currentSettings.MaxTimeBasedEvent = selectedValue;
        }
    }
}
