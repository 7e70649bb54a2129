// Stand-in for GOG Galaxy's stats and achievements interface (plain: keeps the achievements and stats
// the game sets; a stat the game never set is unknown, and reading it throws as for a stat the
// service does not define).
using System;
using System.Collections.Generic;

namespace Galaxy.Api
{
    public class IStats
    {
        private readonly Dictionary<string, bool> _achievements = new Dictionary<string, bool>();
        private readonly Dictionary<string, int> _stats = new Dictionary<string, int>();

        internal IStats()
        {
        }

        // Results go to the global retrieve listeners; the game registers none.
        public void RequestUserStatsAndAchievements()
        {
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

        // What is set is kept at once; storing has nothing further to do.
        public void StoreStatsAndAchievements()
        {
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
