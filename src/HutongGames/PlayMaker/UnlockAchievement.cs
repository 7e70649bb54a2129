/*
 * Unlocks an achievement by asking AchievementManager for the instance made from the given
 * template and calling Unlock on it. Failures are logged only when Verbose is true, and the action
 * always finishes in OnEnter.
 */
using UnityEngine;
namespace HutongGames.PlayMaker
{
    [ActionCategory(ActionCategory.GameLogic)]
    public class UnlockAchievement : FsmStateAction
    {
        public FsmObject Achievement;
        public FsmBool Verbose;

        public override void OnEnter()
        {
            base.OnEnter();
            // A value of any other type becomes null through the as cast and takes the
            // not-an-AchievementItem branch.
            var achievement = Achievement.Value as AchievementItem;
            if (achievement)
            {
                // The template itself is never unlocked; only the matching instance from the
                // manager is.
                var instantiatedAchievement= AchievementManager.GetInstantiatedAchievementFromTemplate(achievement);

                if (instantiatedAchievement != null)
                {
                    instantiatedAchievement.Unlock();
                }
                else
                {
                    LogVerbose("template is not in achievementList");
                }
            }
            else
            {
                LogVerbose("passed object is not an AchievementItem");
            }
            
            Finish();
        }

        private void LogVerbose(string message)
        {
            if (Verbose.Value)
            {
                Debug.Log(message);
            }
        }
    }
}
