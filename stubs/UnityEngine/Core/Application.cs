// Stand-in for the engine's Application: fixed player facts, quit request, URL opening and the log callback.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static bool isPlaying => true;

        public static bool isEditor => false;

        public static bool isConsolePlatform => false;

        public static string version => "0.0.0";

        public static RuntimePlatform platform =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer
            : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer
            : RuntimePlatform.LinuxPlayer;

        public static int targetFrameRate { get; set; } = -1;

        public static bool runInBackground { get; set; } = true;

        public static bool isFocused => true;

        public static string dataPath => AppContext.BaseDirectory;

        // Under XDG_CONFIG_HOME when it is set, as the engine's Linux player keeps it.
        public static string persistentDataPath
        {
            get
            {
                string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
                // When XDG_CONFIG_HOME is unset this stub falls back to the temp folder; the
                // engine's Linux player uses the .config folder in the user's home directory
                // instead.
                string path = string.IsNullOrEmpty(config)
                    ? Path.Combine(Path.GetTempPath(), "GameClient", "PersistentData")
                    : Path.Combine(config, "unity3d", "GameClient");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        // Set by Quit; the host decides when to stop running frames.
        public static bool QuitRequested { get; set; }

        // Behaviours get OnApplicationQuit once, as before the engine shuts down.
        public static void Quit()
        {
            if (QuitRequested)
            {
                return;
            }
            QuitRequested = true;
            Lifecycle.BroadcastAll("OnApplicationQuit");
        }

        public static void OpenURL(string url)
        {
            // Only logs the URL here; the engine opens it with the system's browser or handler.
            Debug.Log("OpenURL: " + url);
        }

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            LogCallback handlers = logMessageReceived;
            if (handlers == null)
            {
                return;
            }
            try
            {
                handlers(condition, stackTrace, type);
            }
            catch (Exception exception)
            {
                Console.Out.WriteLine("Error: " + exception.GetType().Name + ": " + exception.Message);
            }
        }
    }
}
