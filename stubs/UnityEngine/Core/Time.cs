// Stand-in for the Unity engine's Time: a stand-in clock that advances a fixed step each frame.
namespace UnityEngine
{
    public static class Time
    {
        internal const float FrameStep = 1f / 60f;
        private static float scaledTime;
        private static float unscaledClock;
        private static float scaledDelta;
        private static float levelLoadTime;
        private static float scale = 1f;
        internal static bool inFixedStep;

        public static float time
        {
            get { return scaledTime; }
        }

        public static float deltaTime
        {
            get { return inFixedStep ? fixedDeltaTime : scaledDelta; }
        }

        public static float unscaledTime
        {
            get { return unscaledClock; }
        }

        public static float unscaledDeltaTime
        {
            get { return frameCount == 0 ? 0f : FrameStep; }
        }

        public static float realtimeSinceStartup
        {
            // Unlike Unity, where this is wall-clock time that moves within a frame, this is the
            // frame-stepped clock, so it changes only when a frame advances.
            get { return unscaledClock; }
        }

        public static float timeSinceLevelLoad
        {
            get { return scaledTime - levelLoadTime; }
        }

        public static float fixedDeltaTime { get; set; } = FrameStep;

        public static int frameCount { get; private set; }

        public static float timeScale
        {
            get { return scale; }
            set { scale = value < 0f ? 0f : value; }
        }

        internal static void Advance()
        {
            frameCount++;
            unscaledClock += FrameStep;
            scaledDelta = FrameStep * scale;
            scaledTime += scaledDelta;
        }

        internal static void LevelLoaded()
        {
            levelLoadTime = scaledTime;
        }

        internal static void ResetClock()
        {
            scaledTime = 0f;
            unscaledClock = 0f;
            scaledDelta = 0f;
            levelLoadTime = 0f;
            scale = 1f;
            frameCount = 0;
            fixedDeltaTime = FrameStep;
            inFixedStep = false;
        }
    }
}
