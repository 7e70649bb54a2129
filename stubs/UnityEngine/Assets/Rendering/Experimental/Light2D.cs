// Stand-in for the render pipeline's 2D Light2D (plain: nothing is lit; keeps the values it is
// given).
namespace UnityEngine.Experimental.Rendering.Universal
{
    public class Light2D : MonoBehaviour
    {
        public enum LightType
        {
            Point
        }

        // Set by name through reflection by the game's ParticleLight2D.
        private int[] m_ApplyToSortingLayers;
        private bool m_UseNormalMap;

        public LightType lightType { get; set; }

        public Color color { get; set; }

        public float intensity { get; set; }

        public float pointLightInnerRadius { get; set; }

        public float pointLightOuterRadius { get; set; }
    }
}
