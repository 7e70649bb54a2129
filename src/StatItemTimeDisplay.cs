/*
 * Shows a stat item's value, as seconds, in hh:mm:ss form.
 */
using UnityEngine;

public class StatItemTimeDisplay : StatDisplay
{
    [SerializeField]
    private StatItem _statItemToDisplay;

    protected override string DisplayValue()
    {
        // A missing stat gives 0, shown as "00:00:00". Hours do not wrap, so 360000 shows
        // "100:00:00".
        var value = _statItemToDisplay ? StatManager.GetInstantiatedStatValueFromTemplate(_statItemToDisplay) : 0;
        return string.Format("{0:00}:{1:00}:{2:00}", value / 3600, (value / 60) % 60, value % 60);
    }
}
