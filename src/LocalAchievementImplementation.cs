/*
 * Reads achievements only from the JSON save in SaveData. Reset and unlock have no effect here, so
 * unlocks are not kept by this class.
 */
using System.Collections;
using UnityEngine;


public class LocalAchievementImplementation : PlatformDependentAchievementImplementation
{
    protected override IEnumerator LoadAchievements_Internal()
    {
        StringBoolDictionary loadedAchievements = JsonUtility.FromJson<StringBoolDictionary>(SaveData.GetString(SaveDataDefines.SavedAchievements));
        if (loadedAchievements == null)
            yield break;

        foreach (var achievement in AchievementManager.Achievements)
        {
            if (loadedAchievements.ContainsKey(achievement.Id))
            {
                // Only ids found in the save are changed; the rest keep their current value.
                achievement.Achieved = loadedAchievements[achievement.Id];
            }
        }
    }

    protected override void ResetAchievements_internal()
    {
    }

    protected override void UnlockedAchievement_Internal(AchievementItem achievement)
    {
    }
}
