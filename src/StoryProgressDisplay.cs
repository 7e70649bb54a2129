/*
 * Shows completed levels as a rounded percentage of campaign levels, e.g. 3 of 12 gives "25%".
 */
using UnityEngine;

public class StoryProgressDisplay : StatDisplay
{
    [SerializeField]
    private StatItem _levelsCompleted;

    protected override string DisplayValue()
    {
        float value = _levelsCompleted.Value / (float)LevelCollection.CampaignLevels.Count;
        value *= 100;
        return string.Format("{0}%", Mathf.Round(value));
    }
}
