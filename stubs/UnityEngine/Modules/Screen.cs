// Stand-in for the Unity engine's Screen, Cursor and QualitySettings (plain: no display; they keep the values given).
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3
    }

    public static class Screen
    {
        private static readonly Resolution[] _resolutions =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 }
        };

        private static int _width;
        private static int _height;
        internal static FullScreenMode fullScreenMode;

        // EngineLoop.Reset (for tests) brings back the desktop's size.
        static Screen()
        {
            Restore();
            EngineLoop.ResetDone += Restore;
        }

        private static void Restore()
        {
            _width = currentResolution.width;
            _height = currentResolution.height;
            fullScreenMode = FullScreenMode.ExclusiveFullScreen;
        }

        public static int width { get { return _width; } }
        public static int height { get { return _height; } }

        // The desktop's resolution: the largest one listed.
        public static Resolution currentResolution
        {
            get { return _resolutions[_resolutions.Length - 1]; }
        }

        public static Resolution[] resolutions
        {
            get { return (Resolution[])_resolutions.Clone(); }
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate)
        {
            // Width and height change at once and the refresh rate is ignored. The engine applies
            // a resolution switch only after the current frame ends.
            _width = width;
            _height = height;
            fullScreenMode = fullscreenMode;
        }
    }

    public enum CursorMode
    {
        Auto = 0
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }

    public static class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState = CursorLockMode.None;

        static Cursor()
        {
            EngineLoop.ResetDone += () =>
            {
                visible = true;
                lockState = CursorLockMode.None;
            };
        }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount = 1;

        static QualitySettings()
        {
            EngineLoop.ResetDone += () => vSyncCount = 1;
        }
    }
}
