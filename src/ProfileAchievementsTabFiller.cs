/*
 * When it starts, it creates one entry per achievement under this layout, using the unlocked
 * prefab for achieved items and the locked prefab for the rest, and initializes each entry.
 * Nothing is built unless both prefabs are assigned.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(LayoutGroup))]
public class ProfileAchievementsTabFiller : MonoBehaviour
{
    [SerializeField]
    private GameObject _unlockedAchievementPrefab = null;

    [SerializeField]
    private GameObject _lockedAchievementPrefab = null;

    [SerializeField]
    private bool _sortHiddenAchievementsLast = true;

    void Start()
    {
        if (!_unlockedAchievementPrefab || !_lockedAchievementPrefab)
        {
            return;
        }

        List<AchievementItem> sortedAchievements = null;
        if (_sortHiddenAchievementsLast)
        {
            // OrderBy on this bool puts false first, so locked hidden achievements move to the end
            // while the others keep their order.
            sortedAchievements = AchievementManager.Achievements.OrderBy(achievement =>
            {
                return !achievement.Achieved && achievement.HiddenWhenLocked;
            }).ToList();
        }
        else
        {
            sortedAchievements = AchievementManager.Achievements;
        }

        foreach (AchievementItem achievement in sortedAchievements)
        {
            // An instance without an AchievementEntry component stays in the layout but is not
            // initialized.
            var achievementEntry = Instantiate(achievement.Achieved ? _unlockedAchievementPrefab : _lockedAchievementPrefab, transform)?.GetComponent<AchievementEntry>();
            if (achievementEntry == null)
            {
                continue;
            }

            achievementEntry.Initialize(achievement);
        }
    }
}
