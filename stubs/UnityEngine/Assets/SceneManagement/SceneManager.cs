// Stand-in for the Unity engine's SceneManager (plain: no scene files; loading a scene by name
// makes it the active scene on the next frame, after destroying the objects that are not under
// DontDestroyOnLoad, and raises activeSceneChanged and sceneLoaded).
using UnityEngine.Events;
using UnityEngine.ResourceManagement;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        private static Scene s_ActiveScene = new Scene("", 0);

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static Scene GetActiveScene()
        {
            return s_ActiveScene;
        }

        internal static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation operation = new AsyncOperation();
            NextFrame.Run(() =>
            {
                SwitchTo(sceneName, mode);
                operation.Complete();
            });
            return operation;
        }

        // The scene a GameObject is in: objects under DontDestroyOnLoad are in a scene of that name.
        internal static Scene SceneOf(GameObject go)
        {
            if (go.transform.root.gameObject.dontDestroyOnLoad)
            {
                return new Scene("DontDestroyOnLoad", -1);
            }
            return s_ActiveScene;
        }

        internal static void NameActiveScene(string sceneName)
        {
            s_ActiveScene = new Scene(sceneName, 0);
        }

        internal static void SwitchTo(string sceneName, LoadSceneMode mode)
        {
            EngineLoop.UnloadScene();
            Scene previous = s_ActiveScene;
            s_ActiveScene = new Scene(sceneName, 0);
            activeSceneChanged?.Invoke(previous, s_ActiveScene);
            sceneLoaded?.Invoke(s_ActiveScene, mode);
        }
    }
}
