/*
 * When it starts, it creates one entry per item in AchievementManager.LockedAchievements under
 * this vertical layout and initializes it. Instances that lack a ProfileLockedAchievementEntry
 * component stay uninitialized, and nothing happens without a prefab.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(VerticalLayoutGroup))]
public class ProfileLockedAchievementsTabFiller : MonoBehaviour
{
    [SerializeField]
    private GameObject _lockedAchievementPrefab = null;

    void Start()
    {
        if (!_lockedAchievementPrefab)
        {
            return;
        }

        foreach (AchievementItem achievement in AchievementManager.LockedAchievements)
        {
            var achievementEntry = Instantiate(_lockedAchievementPrefab, transform)?.GetComponent<ProfileLockedAchievementEntry>();
            if (achievementEntry == null)
            {
                continue;
            }

            achievementEntry.Initialize(achievement);
        }
    }
}
