// Stand-in for the Unity engine's Material (plain: keeps the property values it is given, shades nothing).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, Vector2> _textureScales = new Dictionary<string, Vector2>();
        private readonly Dictionary<string, Vector2> _textureOffsets = new Dictionary<string, Vector2>();

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        // No shader tells which properties exist, so a material has those that were given a value.
        public bool HasProperty(string name)
        {
            return _colors.ContainsKey(name) || _textureScales.ContainsKey(name) || _textureOffsets.ContainsKey(name);
        }

        public Color GetColor(string name)
        {
            Color value;
            return _colors.TryGetValue(name, out value) ? value : Color.white;
        }

        public void SetColor(string name, Color value)
        {
            _colors[name] = value;
        }

        public void SetTextureScale(string name, Vector2 value)
        {
            _textureScales[name] = value;
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            _textureOffsets[name] = value;
        }
    }
}
