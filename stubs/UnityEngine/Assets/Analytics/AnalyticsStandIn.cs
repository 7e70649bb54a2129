// The stand-in's own (not the engine's): the custom events that Analytics.CustomEvent was given,
// in order, for a test to read (or Clear).
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public static class AnalyticsStandIn
    {
        public static readonly List<RecordedEvent> CustomEvents = new List<RecordedEvent>();

        public sealed class RecordedEvent
        {
            public readonly string Name;
            // A copy of the parameters as they were when the event was sent.
            public readonly Dictionary<string, object> Parameters;

            internal RecordedEvent(string name, IDictionary<string, object> parameters)
            {
                Name = name;
                Parameters = parameters != null ? new Dictionary<string, object>(parameters) : new Dictionary<string, object>();
            }
        }
    }
}
