// Stand-in for the Unity engine's event data (UnityEngine.EventSystems.BaseEventData and
// PointerEventData): plain carriers handed to the handler interfaces.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }
    }
}
