// Stand-in for the EOS C# SDK's achievement callback infos (plain: no native library; src/Epic only names the types).
namespace Epic.OnlineServices.Achievements
{
    public struct OnQueryPlayerAchievementsCompleteCallbackInfo
    {
    }

    public struct OnUnlockAchievementsCompleteCallbackInfo
    {
    }

    public struct OnAchievementsUnlockedCallbackInfo
    {
    }

    public struct OnAchievementsUnlockedCallbackV2Info
    {
    }

    public struct OnQueryDefinitionsCompleteCallbackInfo
    {
    }
}
