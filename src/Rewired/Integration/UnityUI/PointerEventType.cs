/*
 * Tells apart pointer events that come from a mouse and from touch.
 */
namespace Rewired.Integration.UnityUI {
    public enum PointerEventType {
        Mouse,
        Touch
    }
}
