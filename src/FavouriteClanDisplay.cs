/// <summary>
/// Shows the favourite clan's name from the global clan description table.
/// </summary>
public class FavouriteClanDisplay : StatDisplay
{
    protected override string DisplayValue()
    {
        return GlobalReferences.CharacterClanDescriptions[FavouriteTimeTrackerManager.FavouriteClan].ClanName.ToString();
    }
}
