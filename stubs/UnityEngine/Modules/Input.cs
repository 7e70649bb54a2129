// Stand-in for the Unity engine's Input (plain: no keyboard, mouse or touch screen; nothing is ever pressed).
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
            return false;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return false;
        }

        public static Touch GetTouch(int index)
        {
            throw new System.ArgumentException("Index out of bounds.");
        }
    }
}
