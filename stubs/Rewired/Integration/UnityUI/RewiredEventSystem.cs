// Stand-in for the Rewired input library's UnityUI integration RewiredEventSystem, the event system
// that goes with RewiredStandaloneInputModule (plain: an EventSystem, nothing more).
using UnityEngine.EventSystems;

namespace Rewired.Integration.UnityUI
{
    public class RewiredEventSystem : EventSystem
    {
    }
}
