// Stand-in for the Unity engine's Application: a player on this machine, with its data folder taken from
// GAME_PERSISTENT_DATA_PATH (default: a folder under the user's home) and its data folder next to the program.
// Quit calls OnApplicationQuit and raises EngineLoop.QuitRequested for the start program.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static bool isPlaying
        {
            // Always true here; in the Unity editor it is false outside Play mode.
            get { return true; }
        }

        public static string version
        {
            // Fixed here; Unity returns the version set in the Player settings.
            get { return "1.0"; }
        }

        public static int targetFrameRate { get; set; } = -1;

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "game-standin");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string dataPath
        {
            get
            {
                string path = Path.Combine(AppContext.BaseDirectory, "Data");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string streamingAssetsPath
        {
            get { return Path.Combine(dataPath, "StreamingAssets"); }
        }

        public static void Quit()
        {
            EngineLoop.RequestQuit();
        }

        /// <summary>
        /// Does nothing here; Unity opens the URL in the default browser.
        /// </summary>
        public static void OpenURL(string url)
        {
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (logMessageReceived == null)
            {
                return;
            }
            foreach (LogCallback handler in logMessageReceived.GetInvocationList())
            {
                try
                {
                    handler(condition, stackTrace, type);
                }
                catch (Exception e)
                {
                    Console.Out.WriteLine("Exception in a log handler: " + e);
                }
            }
        }
    }
}
