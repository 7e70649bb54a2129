// Stand-in for the Unity engine's built-in audio (plain: keeps its settings, sounds nothing).
namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Linear = 1
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public float spatialBlend;
        public AudioRolloffMode rolloffMode;
        public float spread;
        public float minDistance = 1f;
        public float maxDistance = 500f;

        // Nothing is ever heard, so a source is always virtual.
        public bool isVirtual
        {
            get { return true; }
        }
    }
}
