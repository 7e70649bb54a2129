using System.Collections;

using UnityEngine;

/// <summary>
/// Drop down to change the region the player connects to. Until the connection is completed the dropdown will be disabled.
/// </summary>
/// 
public class RegionSelectionDropdown : EnumDropDown<AvailableRegions>
{
    /// <summary>
    /// Each selection starts its own coroutine that handles the region change.
    /// </summary>
    protected override void OnSelectedEnum(AvailableRegions selectedValue)
    {
        StartCoroutine(DisableUntillRegionChanged(selectedValue));
    }

    /// <summary>
    /// Locks the dropdown while the region change runs, so a second change cannot start mid-switch.
    /// </summary>
    protected IEnumerator DisableUntillRegionChanged(AvailableRegions selectedValue)
    {
        _dropdown.interactable = false;
        yield return GGWPUNConnectionManager.ChangeRegion(selectedValue);
        _dropdown.interactable = true;
    }

    protected override AvailableRegions GetInitialValue()
    {
        return GGWPUNConnectionManager.CurrentRegion;
    }
}
