using UnityEngine;

/// <summary>
/// Overall completion as the mean of up to five ratios, each in 0..1.
/// </summary>
public class GameCompletionDisplay : StatDisplay
{
    [SerializeField]
    private StatItem _levelsCompleted;

    protected override string DisplayValue()
    {
        float value = 0;
        // Counts the ratios added so the average stays correct when the levels-completed stat is
        // not assigned.
        int angles = 0;

        //This gives back how many of the pickups have been found in levels.
        value += TeefCachesFound();
        angles++;

        //This check the total amount of levels played vs. number of campain levels.
        if (_levelsCompleted)
        {
            value += (float)_levelsCompleted.Value / (float)LevelCollection.CampaignLevels.Count;
            angles++;
        }

        //Checks the amount of unlocked weapons with max amount.
        value += ((float)ProfileManager.UnlockedWeapons.Count / (float)ZENMERENGlobalSettings.AllWeapons.Count);
        angles++;

        //Checks the amount of unlocked hats with max amount.
        value += ((float)ProfileManager.UnlockedHatCollection.Count / (float)PUNHatReferenceManager.All.Count);
        angles++;

        //Checks the amount count of Achievements unlocked with the max amount.
        value += ((float)AchievementManager.AmountOfUnlockedAchievements / (float)AchievementManager.AmountOfAchievements);
        angles++;

        //Calculate full percentage value.
        value = (value * 100) / angles;

        //Round up value
        value = Mathf.Round(value);
        return string.Format("{0}%", value);
    }

    /// <summary>
    /// Fraction of campaign pickups collected across all campaign levels.
    /// </summary>
    private float TeefCachesFound()
    {
        int totalPickupCount = 0;
        int pickedupPickups = 0;
        foreach (var item in LevelCollection.CampaignLevels)
        {
            totalPickupCount += item.TotalPickupCount;
            pickedupPickups += ProfileManager.CollectedPickupCount(item);
        }

        return pickedupPickups / (float)totalPickupCount;
    }
}
