/*
 * Routes static achievement calls to one shared platform implementation created on first use.
 * Every static entry point calls Initialize and forwards to the matching abstract member. Loading
 * is an iterator handed to CoroutineAssistant, while reset and unlock run at once.
 */
using System.Collections;
using UnityEngine;

public abstract class PlatformDependentAchievementImplementation
{
    /// <summary>
    /// LogVerbose writes to Debug.Log only while this is true, and it is fixed at true.
    /// </summary>
    readonly bool _verbose = true;

    private static PlatformDependentAchievementImplementation _instance;

    protected abstract IEnumerator LoadAchievements_Internal();
    protected abstract void ResetAchievements_internal();
    protected abstract void UnlockedAchievement_Internal(AchievementItem achievement);

    protected void LogVerbose(string message)
    {
        if(_verbose)
            Debug.Log(message);
    }

    protected static PlatformDependentAchievementImplementation Initialize()
    {
        if (_instance == null)
        {
            // The first call creates a GOGAchievementImplementation, and every later call reuses
            // it.
            _instance = new GOGAchievementImplementation();
            if (_instance == null)
                _instance = new LocalAchievementImplementation();
        }

        return _instance;
    }

    static public void LoadAchievements()
    {
        PlatformDependentAchievementImplementation implementation = Initialize();

        if (implementation != null)
        {
            // Being an iterator, LoadAchievements_Internal does not run any of its body until
            // CoroutineAssistant starts stepping through it.
            CoroutineAssistant.AssistCoroutine(implementation.LoadAchievements_Internal());
        }
    }

    static public void ResetAchievements()
    {
        PlatformDependentAchievementImplementation implementation = Initialize();

        if (implementation != null)
            implementation.ResetAchievements_internal();
    }

    static public void UnlockedAchievement(AchievementItem achievement)
    {
        PlatformDependentAchievementImplementation implementation = Initialize();
        if (implementation != null)
            implementation.UnlockedAchievement_Internal(achievement);
    }
}
