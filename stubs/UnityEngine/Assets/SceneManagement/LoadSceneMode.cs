// Stand-in for the Unity engine's LoadSceneMode.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single
    }
}
