// Stand-in for the Unity engine's Gizmos and GUILayout (plain: editor and debug drawing draws nothing).
namespace UnityEngine
{
    /// <summary>
    /// These calls draw nothing here, where Unity draws them in the editor.
    /// </summary>
    public static class Gizmos
    {
        public static Color color;
        public static Matrix4x4 matrix;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawRay(Vector3 from, Vector3 direction)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawIcon(Vector3 center, string name, bool allowScaling, Color tint)
        {
        }
    }

    public static class GUILayout
    {
        public static void Label(string text)
        {
        }
    }
}
