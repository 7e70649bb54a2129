// Stand-in for the render pipeline's UnityEngine.Rendering.Universal namespace: src imports it
// but uses none of its types, so it holds only this empty internal class, which makes the
// namespace exist.
namespace UnityEngine.Rendering.Universal
{
    internal static class UniversalNamespace
    {
    }
}
