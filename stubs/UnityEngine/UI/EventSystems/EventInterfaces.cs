// Stand-in for the Unity engine's event handler interfaces (UnityEngine.EventSystems) that the
// game's components implement.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Handler interfaces as in Unity; this MoveDirection lacks Unity's fifth member, None.
    /// </summary>
    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public enum MoveDirection
    {
        Left,
        Up,
        Right,
        Down
    }
}
