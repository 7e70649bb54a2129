// Stand-in for the Unity engine's canvas components (UnityEngine.Canvas, CanvasGroup and
// UnityEngine.UI.CanvasScaler, GraphicRaycaster): plain components; nothing is drawn or hit.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
    }

    public sealed class CanvasGroup : Behaviour
    {
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
    }

    public class GraphicRaycaster : UIBehaviour
    {
    }
}
