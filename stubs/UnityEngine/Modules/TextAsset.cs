// Stand-in for the Unity engine's TextAsset (holds its text; a blank one holds none).
namespace UnityEngine
{
    public class TextAsset : Object
    {
        internal string m_Text = "";

        public string text
        {
            get { return m_Text; }
        }
    }
}
