// Stand-in for the Unity engine's renderers (plain: keep what they are given, draw nothing).
namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] _materials = new Material[0];

        public bool enabled = true;
        public int sortingLayerID;
        public int sortingOrder;

        public string sortingLayerName
        {
            get { return SortingLayer.IDToName(sortingLayerID); }
            set { sortingLayerID = SortingLayer.NameToID(value); }
        }

        // Nothing is drawn, so the renderer's own material and the shared one are the same kept object.
        public Material sharedMaterial
        {
            get { return _materials.Length > 0 ? _materials[0] : null; }
            set { _materials = new Material[] { value }; }
        }

        public Material material
        {
            get { return sharedMaterial; }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            // Unlike the engine, this getter makes no per-renderer material copies, so the array
            // holds the same kept objects as sharedMaterial. The stub also has no setter, so only
            // material or sharedMaterial can fill the list, and only with one entry.
            get { return (Material[])_materials.Clone(); }
        }
    }

    public enum SpriteMaskInteraction
    {
        VisibleInsideMask = 1
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public SpriteMaskInteraction maskInteraction;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[0];

        public float startWidth = 1f;
        public float endWidth = 1f;
        public Gradient colorGradient = new Gradient();

        public int positionCount
        {
            get { return _positions.Length; }
            set { System.Array.Resize(ref _positions, value); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            _positions[index] = position;
        }

        public void SetPositions(Vector3[] positions)
        {
            System.Array.Copy(positions, _positions, System.Math.Min(positions.Length, _positions.Length));
        }
    }

    public class TrailRenderer : Renderer
    {
        public float time = 5f;
    }

    public struct SortingLayer
    {
        private static readonly SortingLayer[] _layers = { new SortingLayer(0, "Default") };

        private readonly int _id;
        private readonly string _name;

        private SortingLayer(int id, string name)
        {
            _id = id;
            _name = name;
        }

        public int id { get { return _id; } }

        public static SortingLayer[] layers
        {
            get { return (SortingLayer[])_layers.Clone(); }
        }

        // Only the default layer exists; an unknown name gives the default layer's id, as the engine does.
        public static int NameToID(string name)
        {
            foreach (SortingLayer layer in _layers)
            {
                if (layer._name == name)
                {
                    return layer._id;
                }
            }
            return 0;
        }

        internal static string IDToName(int id)
        {
            foreach (SortingLayer layer in _layers)
            {
                if (layer._id == id)
                {
                    return layer._name;
                }
            }
            return "<unknown layer>";
        }
    }
}
