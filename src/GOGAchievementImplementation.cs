/*
 * Loads, resets and unlocks achievements through the GOG Galaxy SDK when the user is signed in,
 * and reads achievements saved as JSON in SaveData when not. Loading runs as a coroutine. When
 * signed in it only sends the request, and the nested listener later copies each achievement's
 * unlocked flag from Galaxy into AchievementManager.Achievements. Unlock and reset write to Galaxy
 * and then call StoreStatsAndAchievements to commit the change; when signed out they do nothing.
 */
using System.Collections;
using Galaxy.Api;
using UnityEngine;

public class GOGAchievementImplementation : PlatformDependentAchievementImplementation
{
    protected override IEnumerator LoadAchievements_Internal()
    {
        if (GalaxyInstance.User().SignedIn())
        {
            // The listener reads the achievement states once Galaxy has retrieved them, so they
            // are not updated when this returns.
            GalaxyInstance.Stats().RequestUserStatsAndAchievements(GalaxyInstance.User().GetGalaxyID(), _achievementListener);
        }
        else
        {
            // Only ids present both in the save and in AchievementManager.Achievements are
            // changed; achievements missing from the save keep their current value.
            StringBoolDictionary loadedAchievements = JsonUtility.FromJson<StringBoolDictionary>(SaveData.GetString(SaveDataDefines.SavedAchievements));

            // A null result leaves every achievement untouched.
            if (loadedAchievements == null)
                yield break;

            foreach (var achievement in AchievementManager.Achievements)
            {
                if (loadedAchievements.ContainsKey(achievement.Id))
                {
                    achievement.Achieved = loadedAchievements[achievement.Id];
                }
            }
        }
    }

    protected class UserStatsAndAchievementListener : IUserStatsAndAchievementsRetrieveListener
    {
        public override void OnUserStatsAndAchievementsRetrieveFailure(GalaxyID userID, FailureReason failureReason)
        {
            Debug.LogError("[GOG] Failed to retrieve achievements from online");
        }

        public override void OnUserStatsAndAchievementsRetrieveSuccess(GalaxyID userID)
        {
            foreach (var achievement in AchievementManager.Achievements)
            {
                bool unlocked = false;
                uint unlockTime = 0;
                // The flag from Galaxy replaces Achieved outright, so an achievement marked true
                // only locally becomes false after a successful retrieve.
                GalaxyInstance.Stats().GetAchievement(achievement.Id, ref unlocked, ref unlockTime);
                achievement.Achieved = unlocked;
            }
        }
    }

    /// <summary>
    /// One listener instance is handed to every retrieve request this object sends.
    /// </summary>
    protected UserStatsAndAchievementListener _achievementListener = new UserStatsAndAchievementListener();

    protected override void ResetAchievements_internal()
    {
        if (GalaxyInstance.User().SignedIn())
        {
            GalaxyInstance.Stats().ResetStatsAndAchievements();
            // The reset is committed to Galaxy only by this store call.
            GalaxyInstance.Stats().StoreStatsAndAchievements();
        }
    }

    protected override void UnlockedAchievement_Internal(AchievementItem achievement)
    {
        if (GalaxyInstance.User().SignedIn())
        {
            GalaxyInstance.Stats().SetAchievement(achievement.Id);
            // The unlock is committed to Galaxy only by this store call.
            GalaxyInstance.Stats().StoreStatsAndAchievements();
        }
    }
}
