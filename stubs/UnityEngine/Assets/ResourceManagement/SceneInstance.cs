// Stand-in for the Addressables library's SceneInstance (a scene loaded through a reference;
// there are no scene files: activating it makes a scene of that name the active one).
using UnityEngine.SceneManagement;

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance
    {
        private string m_SceneName;
        private LoadSceneMode m_Mode;

        internal SceneInstance(string sceneName, LoadSceneMode mode)
        {
            m_SceneName = sceneName;
            m_Mode = mode;
        }

        internal void Activate()
        {
            SceneManager.SwitchTo(m_SceneName, m_Mode);
        }

        public AsyncOperation ActivateAsync()
        {
            return SceneManager.LoadSceneAsync(m_SceneName, m_Mode);
        }
    }
}
