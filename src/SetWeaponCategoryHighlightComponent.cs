using UnityEngine;

/// <summary> Highlight component for the skin select screen </summary>
public class SetWeaponCategoryHighlightComponent : AbstractHighlightComponent
{
    /// <summary> The weapon category this component should be highlighting for </summary>
    public WeaponCategory WeaponCategory;

    /// <summary> The target object this highlight component should be working on </summary>
    public SkinSlotController SkinSlotTarget;

    /// <summary> Switching the target object on highlight </summary>
    protected override void UpdateHighlight()
    {
        if (ShouldShowHighlight())
        {
            // Only gaining the highlight acts; losing it leaves the category as it was.
            SkinSlotTarget.SetWeaponCategory(WeaponCategory);
        }
    }
}
