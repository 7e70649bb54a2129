// The stand-in's own API (not the engine's): lets the start program or a test name the scene the
// game starts in, since there are no scene files.
namespace UnityEngine.SceneManagement
{
    public static class SceneManagerStandIn
    {
        // Names the active scene at once, without destroying anything or raising events.
        public static void NameActiveScene(string sceneName)
        {
            SceneManager.NameActiveScene(sceneName);
        }
    }
}
