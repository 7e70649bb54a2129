// Stand-in for the Unity engine's TextAsset (holds its text; a blank one holds none).
namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly string _text;

        internal TextAsset()
            : this("")
        {
        }

        public TextAsset(string text)
        {
            _text = text ?? "";
        }

        public string text
        {
            get { return _text; }
        }
    }
}
