// Stand-in for the Unity engine's VideoClip (plain: no video data, only a length in seconds).
namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
        private double m_Length;

        public VideoClip()
        {
        }

        // The stand-in's own (not the engine's): a clip of the given length, for the start
        // program or a test.
        public VideoClip(double length)
        {
            m_Length = length;
        }

        public double length => m_Length;
    }
}
