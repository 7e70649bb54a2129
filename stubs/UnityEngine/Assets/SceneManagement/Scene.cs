// Stand-in for the Unity engine's Scene (plain: there are no scene files, a scene is its name;
// every named scene counts as build index 0, the DontDestroyOnLoad scene as -1).
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private string m_Name;
        private int m_BuildIndex;

        internal Scene(string name, int buildIndex)
        {
            m_Name = name;
            m_BuildIndex = buildIndex;
        }

        public string name => m_Name ?? "";

        // No scene file exists, so the path is the name.
        public string path => name;

        public int buildIndex => m_BuildIndex;
    }
}
