// Stand-in for the Unity engine's AnalyticsResult.
namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok
    }
}
