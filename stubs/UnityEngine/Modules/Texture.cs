// Stand-in for the Unity engine's textures and sprites (plain: hold no pixels).
namespace UnityEngine
{
    public class Texture2D : Object
    {
    }

    public class Sprite : Object
    {
        // No image is loaded, so a sprite covers no area.
        public Bounds bounds
        {
            get { return new Bounds(); }
        }
    }
}
