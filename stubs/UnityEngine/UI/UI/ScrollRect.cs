// Stand-in for the Unity engine's UnityEngine.UI.ScrollRect: keeps the normalized scroll position
// (0..1 on each axis) and fires onValueChanged when it moves. No content layout or scrolling motion.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public enum CanvasUpdate
    {
    }

    public class ScrollRect : UIBehaviour
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        private Vector2 _normalizedPosition;
        [NonSerialized]
        private readonly ScrollRectEvent _onValueChanged = new ScrollRectEvent();

        public RectTransform content { get; set; }

        public Scrollbar horizontalScrollbar { get; set; }

        public Scrollbar verticalScrollbar { get; set; }

        public ScrollRectEvent onValueChanged
        {
            get { return _onValueChanged; }
        }

        public Vector2 normalizedPosition
        {
            get { return _normalizedPosition; }
            set
            {
                // This stub clamps each axis to 0..1 and fires onValueChanged at once, only on
                // change; Unity's ScrollRect does not clamp and fires the event from LateUpdate.
                Vector2 clamped = new Vector2(Math.Clamp(value.x, 0f, 1f), Math.Clamp(value.y, 0f, 1f));
                if (clamped == _normalizedPosition)
                {
                    return;
                }
                _normalizedPosition = clamped;
                _onValueChanged.Invoke(clamped);
            }
        }

        public virtual void Rebuild(CanvasUpdate executing)
        {
        }

        protected virtual void LateUpdate()
        {
        }
    }
}
