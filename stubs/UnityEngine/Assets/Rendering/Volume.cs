// Stand-in for the render pipeline's Volume (plain: no post-processing, a component that does
// nothing).
namespace UnityEngine.Rendering
{
    public class Volume : MonoBehaviour
    {
    }
}
