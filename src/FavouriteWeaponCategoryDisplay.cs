/*
 * Shows the favourite weapon category through a localization term instead of returned text.
 */
using UnityEngine;

using I2.Loc;

[RequireComponent(typeof(Localize))]
public class FavouriteWeaponCategoryDisplay : StatDisplay
{
    protected Localize _localize;

    private void Awake()
    {
        _localize = GetComponent<Localize>();
    }

    protected override string DisplayValue()
    {
        WeaponCategory category = FavouriteTimeTrackerManager.FavouriteWeaponCategory;
        if (category == WeaponCategory.None)
        {
            _localize.SetTerm("/");
            // Returns null because StatDisplay ignores the result when a Localize component
            // exists, which RequireComponent ensures here.
            return null;
        }
        else
        {
            _localize.SetTerm("Game Terms/" + category.ToString().ToUpper());
            return null;

        }
    }
}
