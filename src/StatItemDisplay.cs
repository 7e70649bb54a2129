/*
 * Shows the current value of the serialized stat item.
 */
using UnityEngine;

public class StatItemDisplay : StatDisplay
{
    [SerializeField]
    private StatItem _statItemToDisplay;

    protected override string DisplayValue()
    {
        if (!_statItemToDisplay)
        {
            // No stat assigned shows an empty label.
            return string.Empty;
        }

        return StatManager.GetInstantiatedStatValueFromTemplate(_statItemToDisplay).ToString();
    }
}
