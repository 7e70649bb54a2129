/*
 * Shows collected pickups over total pickups, summed across all campaign levels.
 */
using UnityEngine;

public class TeefCachesFoundDisplay : StatDisplay
{
    protected override string DisplayValue()
    {
        int totalPickupCount = 0;
        int pickedupPickups = 0;
        foreach (var item in LevelCollection.CampaignLevels)
        {
            totalPickupCount += item.TotalPickupCount;
            pickedupPickups += ProfileManager.CollectedPickupCount(item);
        }

        // Collected is capped at the total, so 12 collected of 10 shows "10/10".
        pickedupPickups = Mathf.Min(totalPickupCount, pickedupPickups);

        return string.Format("{0}/{1}", pickedupPickups, totalPickupCount);
    }
}
