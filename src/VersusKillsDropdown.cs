/*
 * Binds the kill limit: a selection writes AmountOfKills, and the initial value comes from the
 * settings, or Unlimited when none are found.
 */
using UnityEngine;

public class VersusKillsDropdown : VersusDropdown<Versus_Kills>
{
    protected override void DropdownValueChanged(Versus_Kills selectedValue)
    {
        base.DropdownValueChanged(selectedValue);
        
        if (_currentSettings)
        {
            _currentSettings.AmountOfKills = selectedValue;
        }
    }

    protected override Versus_Kills GetInitialValue()
    {
        if (!_currentSettings)
        {
            FindSettings();
            if (!_currentSettings)
            {
                return Versus_Kills.Unlimited;
            }
        }
    
        return _currentSettings.AmountOfKills;
    }
}
