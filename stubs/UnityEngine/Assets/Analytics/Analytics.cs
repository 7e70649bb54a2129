// Stand-in for the Unity engine's Analytics service (plain: sends nothing; each custom event is
// recorded in AnalyticsStandIn.CustomEvents and accepted).
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            AnalyticsStandIn.CustomEvents.Add(new AnalyticsStandIn.RecordedEvent(customEventName, eventData));
            return AnalyticsResult.Ok;
        }
    }
}
