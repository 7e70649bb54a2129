// Stand-in for the Unity engine's UnityEngine.UI.Scrollbar: keeps its position and handle size as
// 0..1 fractions; draws nothing.
using System;

namespace UnityEngine.UI
{
    public class Scrollbar : Selectable
    {
        private float _value;
        private float _size = 0.2f;

        public float value
        {
            get { return _value; }
            set { _value = Math.Clamp(value, 0f, 1f); }
        }

        public float size
        {
            get { return _size; }
            set { _size = Math.Clamp(value, 0f, 1f); }
        }
    }
}
