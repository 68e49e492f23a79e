// Stand-in for the Unity engine: Application (platform and data folder from the settings TANKS_PLATFORM
// and TANKS_DATA, read at Engine.Start; OpenURL keeps and logs the last URL) and QualitySettings.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16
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

        public static string version
        {
            get { return "1.0"; }
        }

        public static int targetFrameRate
        {
            get { return frameRate; }
            set
            {
                frameRate = value;
                Debug.Log("Application.targetFrameRate = " + value);
            }
        }

        // Stand-in extra: the last URL given to OpenURL, or null.
        public static string lastOpenedURL { get; private set; }

        public static void OpenURL(string url)
        {
            lastOpenedURL = url;
            Debug.Log("Application.OpenURL " + url);
        }

        internal static void Reset()
        {
            read = false;
            frameRate = -1;
            lastOpenedURL = null;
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
            dataPath = Environment.GetEnvironmentVariable("TANKS_DATA");
            if (string.IsNullOrEmpty(dataPath))
            {
                dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "TanksData");
            }
            dataPath = Path.GetFullPath(dataPath);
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

        public static int GetQualityLevel()
        {
            return level;
        }

        internal static void Reset()
        {
            level = 2;
        }
    }
}
