// Stand-in for the Unity engine's TextAsset (holds its text; a blank one holds none).
namespace UnityEngine
{
    public class TextAsset : Object
    {
        internal string m_Text = "";

        public TextAsset()
        {
        }

        // The stand-in's own (not the engine's): a text asset holding the given text, for a test.
        public TextAsset(string text)
        {
            m_Text = text ?? "";
        }

        public string text
        {
            get { return m_Text; }
        }
    }
}
