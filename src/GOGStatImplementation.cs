/*
 * Loads stats from the JSON save and, when signed in, also requests the online values. The nested
 * listener writes those values back through SetValue. When signed in, stats marked LoadedFromAPI
 * skip the saved value, so they keep their current value until the request succeeds. Updates send
 * only LoadedFromAPI stats to Galaxy, using SetStatInt followed by one store. Reset clears Galaxy
 * when signed in and always resets local stats through StatManager.ResetStats.
 */
using Galaxy.Api;
using UnityEngine;

public class GOGStatImplementation : PlatformDependentStatImplementation
{
    protected override void LoadStats_Internal()
    {
        // A null result skips every saved value, but the online request below is still sent when
        // signed in.
        StringIntDictionary loadedStats = JsonUtility.FromJson<StringIntDictionary>(SaveData.GetString(SaveDataDefines.SavedStats));
        bool signedIn = GalaxyInstance.User().SignedIn();
        foreach(var _stat in StatManager.Stats)
        {
            //Don't load stats that are connected to the GalaxyAPI
            if (loadedStats != null && (!_stat.LoadedFromAPI || !signedIn))
            {
                // The lookup tries the stat's Id first and falls back to its name. Value is
                // assigned directly here, not through SetValue.
                if(loadedStats.ContainsKey(_stat.Id))
                {
                    _stat.Value = loadedStats[_stat.Id];
                }
                else if(loadedStats.ContainsKey(_stat.name))
                {
                    _stat.Value = loadedStats[_stat.name];
                }
            }
        }

        if(signedIn)
        {
            //Request stats
            GalaxyInstance.Stats().RequestUserStatsAndAchievements(GalaxyInstance.User().GetGalaxyID(), _statListener);
        }
    }

    protected class UserStatsAndAchievementListener : IUserStatsAndAchievementsRetrieveListener
    {
        public override void OnUserStatsAndAchievementsRetrieveFailure(GalaxyID userID, FailureReason failureReason)
        {
            Debug.LogError("[GOG] Failed to retrieve stats from online");
        }

        public override void OnUserStatsAndAchievementsRetrieveSuccess(GalaxyID userID)
        {
            foreach (StatItem _stat in StatManager.Stats)
            {
                try
                {
                    // Any exception from reading or setting one stat is caught and logged, so the
                    // loop goes on with the remaining stats.
                    int value = GalaxyInstance.Stats().GetStatInt(_stat.Id);
                    _stat.SetValue(value, true);
                }
                catch
                {
                    Debug.Log("Galaxy instance does not have a registered stat with ID: " + _stat.Id);
                }
            }
        }
    }

    protected UserStatsAndAchievementListener _statListener = new UserStatsAndAchievementListener();

    protected override void ResetStats_internal()
    {
        if (GalaxyInstance.User().SignedIn())
        {
            GalaxyInstance.Stats().ResetStatsAndAchievements();
            GalaxyInstance.Stats().StoreStatsAndAchievements();
        }

        // This runs whether or not the user is signed in.
        StatManager.ResetStats();
    }

    protected override void UpdateStats_Internal()
    {
        if (GalaxyInstance.User().SignedIn())
        {
            foreach (var stat in StatManager.Stats)
            {
                if (stat.LoadedFromAPI)
                {
                    // Stats not marked LoadedFromAPI stay local and are never sent.
                    GalaxyInstance.Stats().SetStatInt(stat.Id, stat.Value);
                }
            }
            // One store commits all the stats set in the loop.
            GalaxyInstance.Stats().StoreStatsAndAchievements();
        }
    }

    protected override void UpdateStat_Internal(StatItem stat)
    {
        // A single stat is sent and stored only if it is API-backed and the user is signed in.
        if (stat.LoadedFromAPI && GalaxyInstance.User().SignedIn())
        {
            GalaxyInstance.Stats().SetStatInt(stat.Id, stat.Value);
            GalaxyInstance.Stats().StoreStatsAndAchievements();
        }
    }
}
