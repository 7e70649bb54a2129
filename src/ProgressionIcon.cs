/*
 * Picks a progress sprite once, on Awake, from combined completion across weapons, achievements,
 * hats and campaign pickups. All four are summed into one ratio, so each item counts equally
 * whatever its category.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ProgressionIcon : MonoBehaviour
{
    [SerializeField]
    protected List<Sprite> _orderedProgressImages = new List<Sprite>();
    /// <summary>
    /// The thresholds index into _orderedProgressImages, so that list needs at least as many
    /// sprites as there are thresholds.
    /// </summary>
    protected readonly List<float> _progressNeededToReachImage = new List<float>() { 0f, 0.5f, 0.99999f }; //Because reaching a 100% completion rate is impossible as old versions of the game are still being played, we count a game completion rate of 99.999% the same as 100%.
    protected Image _image;

    protected void Awake()
    {
        _image = GetComponent<Image>();

        int totalPickupCount = 0;
        int pickedupPickups = 0;
        foreach (var item in LevelCollection.CampaignLevels)
        {
            totalPickupCount += item.TotalPickupCount;
            pickedupPickups += ProfileManager.CollectedPickupCount(item);
        }

        int currentTotal = ProfileManager.UnlockedWeapons.Count + AchievementManager.AmountOfUnlockedAchievements + ProfileManager.UnlockedHatCollection.Count + pickedupPickups;
        int totalCount = ZENMERENGlobalSettings.AllWeapons.Count + AchievementManager.AmountOfAchievements + PUNHatReferenceManager.All.Count + totalPickupCount;

        float progress = (float)currentTotal / (float)totalCount;

        // Searches from the highest threshold down. Progress 0.6 fails 0.99999 and passes 0.5,
        // which selects sprite 1. Progress of exactly 0 passes no threshold, so the sprite is left
        // as it was.
        for (int i = _progressNeededToReachImage.Count - 1; i >= 0; i--)
        {
            if (progress > _progressNeededToReachImage[i])
            {
                _image.sprite = _orderedProgressImages[i];
                return;
            }
        }
    }
}
