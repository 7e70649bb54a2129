// Stand-in for the Unity engine's Input (plain: no keyboard, mouse or touch screen; a key is down only when
// a test holds it through InputStandIn).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Return = 13,
        A = 97,
        D = 100
    }

    public enum TouchPhase
    {
        Began = 0
    }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        public static int touchCount
        {
            get { return 0; }
        }

        public static bool GetKey(KeyCode key)
        {
            return InputStandIn.IsHeld(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return InputStandIn.WentDown(key);
        }

        public static Touch GetTouch(int index)
        {
            throw new System.ArgumentException("Index out of bounds.");
        }
    }

    // Stand-in only (not an engine type): lets tests hold a key down. A held key reads true in Input.GetKey;
    // Input.GetKeyDown reads true from the moment it goes down through the next frame that runs.
    // EngineLoop.Reset lets every key go.
    public static class InputStandIn
    {
        private static readonly Dictionary<KeyCode, int> _heldSince = new Dictionary<KeyCode, int>();

        static InputStandIn()
        {
            EngineLoop.ResetDone += () => _heldSince.Clear();
        }

        public static void SetKey(KeyCode key, bool down)
        {
            if (!down)
            {
                _heldSince.Remove(key);
            }
            else if (!_heldSince.ContainsKey(key))
            {
                _heldSince[key] = Time.frameCount + 1;
            }
        }

        internal static bool IsHeld(KeyCode key)
        {
            return _heldSince.ContainsKey(key);
        }

        internal static bool WentDown(KeyCode key)
        {
            int frame;
            return _heldSince.TryGetValue(key, out frame) && Time.frameCount <= frame;
        }
    }
}
