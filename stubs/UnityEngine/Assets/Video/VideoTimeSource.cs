// Stand-in for the Unity engine's VideoTimeSource.
namespace UnityEngine.Video
{
    public enum VideoTimeSource
    {
        GameTimeSource
    }
}
