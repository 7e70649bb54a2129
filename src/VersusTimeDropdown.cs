/*
 * Binds a dropdown of match time options to AmountOfTime on the current settings, writing each
 * selection back and reading the initial value from it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VersusTimeDropdown : VersusDropdown<Versus_Time>
{
    protected override void DropdownValueChanged(Versus_Time selectedValue)
    {
        base.DropdownValueChanged(selectedValue);

        if (_currentSettings)
        {
            _currentSettings.AmountOfTime = selectedValue;
        }
    }

    protected override Versus_Time GetInitialValue()
    {
        if (_currentSettings == false)
        {
            FindSettings();
        }

        return _currentSettings.AmountOfTime;
    }
}
