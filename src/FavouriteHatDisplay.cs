/*
 * Shows the favourite hat's name as a stat text.
 */
using UnityEngine;

public class FavouriteHatDisplay : StatDisplay
{
    [SerializeField]
    private HatDescription _fallBackHat;

    protected override string DisplayValue()
    {
        HatDescription hat = FavouriteTimeTrackerManager.FavouriteHat;
        // With no favourite hat recorded, the serialized fallback hat's name is shown instead.
        if (!hat)
        {
            hat = _fallBackHat;
        }

        return hat.Name.ToString();
    }
}
