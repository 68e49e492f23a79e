// Stand-in for the Unity engine: Application (platform and data folder from the settings TANKS_PLATFORM
// and TANKS_DATA, read at Engine.Start) and QualitySettings.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsEditor = 7,
        Android = 11
    }

    public static class Application
    {
        private static bool read;
        private static RuntimePlatform platformValue;
        private static string dataPath;
        private static int frameRate = -1;

        public static RuntimePlatform platform
        {
            get
            {
                ReadSettings();
                return platformValue;
            }
        }

        // The folder of setting TANKS_DATA, default "TanksData" in the user's home; made if missing.
        public static string persistentDataPath
        {
            get
            {
                ReadSettings();
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
        }

        /// <summary>
        /// This stub gives a fixed value, while Unity gives the version set in the player settings.
        /// </summary>
        public static string version => "1.0";

        public static int targetFrameRate
        {
            get => frameRate;
            set
            {
                frameRate = value;
                Debug.Log("Application.targetFrameRate = " + value);
            }
        }

        /// <summary>
        /// This stub only logs the link, while Unity opens it with the system's handler for it.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL " + url);

        internal static void Reset()
        {
            read = false;
            frameRate = -1;
            ReadSettings();
        }

        private static void ReadSettings()
        {
            if (read)
            {
                return;
            }
            read = true;
            string platformSetting = Environment.GetEnvironmentVariable("TANKS_PLATFORM");
            platformValue = RuntimePlatform.Android;
            if (!string.IsNullOrEmpty(platformSetting) && !Enum.TryParse(platformSetting.Trim(), true, out platformValue))
            {
                platformValue = RuntimePlatform.Android;
                Debug.LogWarning("TANKS_PLATFORM: unknown platform " + platformSetting + ", using Android");
            }
            dataPath = Path.GetFullPath(Environment.GetEnvironmentVariable("TANKS_DATA") is string setting && setting != ""
                ? setting
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "TanksData"));
        }
    }

    public static class QualitySettings
    {
        private static int level = 2;

        public static void SetQualityLevel(int index)
        {
            level = index;
            Debug.Log("QualitySettings level " + index);
        }

        public static int GetQualityLevel() => level;

        internal static void Reset() => level = 2;
    }
}
