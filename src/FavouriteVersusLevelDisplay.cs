/// <summary>
/// Shows the favourite versus level's name, or the placeholder "/" when no favourite versus level
/// is recorded.
/// </summary>
public class FavouriteVersusLevelDisplay : StatDisplay
{
    protected override string DisplayValue()
    {
        LevelDescription description = FavouriteTimeTrackerManager.FavouriteVersusLevel;
        if (description == null)
        {
            return "/";
        }
        return description.LevelName.ToString();
    }
}
