// Stand-in for spine-unity's example SkeletonRagdoll (plain: only its inspector layer attribute is used).
using UnityEngine;

namespace Spine.Unity.Examples
{
    public static class SkeletonRagdoll
    {
        public class LayerFieldAttribute : PropertyAttribute
        {
        }
    }
}
