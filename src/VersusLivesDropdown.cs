/*
 * Binds the lives limit: a selection writes AmountOfLives, and the initial value comes from the
 * settings, or Unlimited when none are found.
 */
using UnityEngine;

public class VersusLivesDropdown : VersusDropdown<Versus_Lives>
{
    protected override void DropdownValueChanged(Versus_Lives selectedValue)
    {
        base.DropdownValueChanged(selectedValue);
        
        if (_currentSettings)
        {
            _currentSettings.AmountOfLives = selectedValue;
        }
    }
    
    protected override Versus_Lives GetInitialValue()
    {
        if (!_currentSettings)
        {
            FindSettings();
        }
    
        if (_currentSettings)
        {
            return _currentSettings.AmountOfLives;
        }

        return Versus_Lives.Unlimited;
    }
}
