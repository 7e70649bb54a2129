// Stand-in for the Unity engine's VideoPlayer (plain: shows nothing; a prepared clip plays on the
// unscaled frame clock, by Time.unscaledDeltaTime each frame, so it plays on while the game is
// paused with Time.timeScale 0, and raises loopPointReached once its length has passed, then stops).
using System;

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        private VideoClip m_Clip;
        [NonSerialized]
        private bool m_Preparing;
        [NonSerialized]
        private bool m_Prepared;
        [NonSerialized]
        private bool m_Playing;
        [NonSerialized]
        private double m_Time;

        [field: NonSerialized]
        public event EventHandler prepareCompleted;
        [field: NonSerialized]
        public event EventHandler loopPointReached;

        public VideoClip clip
        {
            get => m_Clip;
            set
            {
                m_Clip = value;
                Stop();
            }
        }

        public VideoTimeSource timeSource { get; set; }

        public bool isPlaying => m_Playing;

        public bool isPrepared => m_Prepared;

        // Ready on the next frame, when there is a clip.
        public void Prepare()
        {
            if (m_Clip == null || m_Prepared)
            {
                return;
            }
            m_Preparing = true;
            Tick(true);
        }

        public void Play()
        {
            if (m_Clip == null)
            {
                return;
            }
            Prepare();
            m_Playing = true;
            Tick(true);
        }

        public void Stop()
        {
            m_Preparing = false;
            m_Prepared = false;
            m_Playing = false;
            m_Time = 0;
            Tick(false);
        }

        private void Tick(bool on)
        {
            EngineLoop.FrameStarted -= OnFrameStarted;
            if (on)
            {
                EngineLoop.FrameStarted += OnFrameStarted;
            }
        }

        private void OnFrameStarted()
        {
            if (this == null)
            {
                Tick(false);
                return;
            }
            if (m_Preparing)
            {
                m_Preparing = false;
                m_Prepared = true;
                prepareCompleted?.Invoke(this);
                return;
            }
            if (!m_Playing)
            {
                Tick(false);
                return;
            }
            m_Time += Time.unscaledDeltaTime;
            if (m_Time >= m_Clip.length)
            {
                m_Playing = false;
                m_Time = 0;
                Tick(false);
                loopPointReached?.Invoke(this);
            }
        }
    }
}
