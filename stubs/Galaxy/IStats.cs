// Stand-in for GOG Galaxy's stats and achievements interface (plain: keeps the achievements and stats
// the game sets; a stat the game never set is unknown, and reading it throws as for a stat the
// service does not define; an achievement never set reads locked). As the service keeps a user's
// achievements and stats between starts, storing writes them to GalaxyStats.json in
// Application.persistentDataPath, and a process's first stats interface reads them back; the one
// an engine reset (tests) makes starts empty.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Galaxy.Api
{
    public class IStats
    {
        private const string FileName = "GalaxyStats.json";

        [JsonProperty]
        private readonly Dictionary<string, bool> _achievements = new Dictionary<string, bool>();
        [JsonProperty]
        private readonly Dictionary<string, int> _stats = new Dictionary<string, int>();

        internal IStats()
        {
        }

        internal static IStats Load()
        {
            IStats stats = new IStats();
            string path = Path.Combine(Application.persistentDataPath, FileName);
            if (File.Exists(path))
            {
                JsonConvert.PopulateObject(File.ReadAllText(path), stats);
            }
            return stats;
        }

        public void RequestUserStatsAndAchievements(GalaxyID userID, IUserStatsAndAchievementsRetrieveListener listener)
        {
            bool signedIn = GalaxyInstance.User().SignedIn();
            GalaxyCallbacks.Queue(() =>
            {
                if (signedIn)
                {
                    listener.OnUserStatsAndAchievementsRetrieveSuccess(userID);
                }
                else
                {
                    listener.OnUserStatsAndAchievementsRetrieveFailure(userID, IUserStatsAndAchievementsRetrieveListener.FailureReason.FAILURE_REASON_UNDEFINED);
                }
            });
        }

        public void SetAchievement(string name)
        {
            _achievements[name] = true;
        }

        public void GetAchievement(string name, ref bool unlocked, ref uint unlockTime)
        {
            bool achieved;
            unlocked = _achievements.TryGetValue(name, out achieved) && achieved;
        }

        public int GetStatInt(string name)
        {
            int value;
            if (!_stats.TryGetValue(name, out value))
            {
                throw new InvalidOperationException("Unknown stat: " + name);
            }
            return value;
        }

        public void SetStatInt(string name, int value)
        {
            _stats[name] = value;
        }

        public void StoreStatsAndAchievements()
        {
            File.WriteAllText(Path.Combine(Application.persistentDataPath, FileName), JsonConvert.SerializeObject(this));
        }

        public void ResetStatsAndAchievements()
        {
            foreach (string name in new List<string>(_stats.Keys))
            {
                _stats[name] = 0;
            }
            foreach (string name in new List<string>(_achievements.Keys))
            {
                _achievements[name] = false;
            }
        }
    }
}
