/*
 * When it starts, it creates one entry per item in AchievementManager.UnlockedAchievements under
 * this layout and initializes it. Instances that lack an AchievementEntry component stay
 * uninitialized, and nothing happens without a prefab.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(LayoutGroup))]
public class ProfileUnlockedAchievementsTabFiller : MonoBehaviour
{
    [SerializeField]
    private GameObject _unlockedAchievementPrefab = null;

    void Start()
    {
        if (!_unlockedAchievementPrefab)
        {
            return;
        }

        foreach(AchievementItem achievement in AchievementManager.UnlockedAchievements)
        {
            var achievementEntry = Instantiate(_unlockedAchievementPrefab, transform)?.GetComponent<AchievementEntry>();
            if (achievementEntry == null)
            {
                continue;
            }

            achievementEntry.Initialize(achievement);
        }
    }
}
