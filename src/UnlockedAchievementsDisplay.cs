/// <summary>
/// Shows unlocked achievements over total achievements as "unlocked/total".
/// </summary>
public class UnlockedAchievementsDisplay : StatDisplay
{
    protected override string DisplayValue()
    {
        return string.Format("{0}/{1}", AchievementManager.AmountOfUnlockedAchievements, AchievementManager.AmountOfAchievements);
    }
}
