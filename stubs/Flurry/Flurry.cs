// Stand-in for the Flurry analytics SDK: nothing is sent; each call Debug.Logs what it would send.
using UnityEngine;

namespace Analytics
{
    public enum LogLevel
    {
        All
    }

    public interface IAnalytics
    {
        void SetLogLevel(LogLevel level);
        void StartSession(string iosApiKey, string androidApiKey);
        void LogUserID(string userId);
        void LogEvent(string eventName);
    }

    public class Flurry : MonoBehaviour, IAnalytics
    {
        static Flurry instance;

        // Made on first access on its own persistent object.
        public static Flurry Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject go = new GameObject("Flurry");
                    instance = go.AddComponent<Flurry>();
                    DontDestroyOnLoad(go);
                }
                return instance;
            }
        }

        public void SetLogLevel(LogLevel level)
        {
            Debug.Log("Flurry: log level " + level);
        }

        /// <summary>
        /// Both API keys are ignored and no session is opened, where the Flurry SDK starts one with
        /// the key for the running platform.
        /// </summary>
        public void StartSession(string iosApiKey, string androidApiKey)
        {
            Debug.Log("Flurry: session started");
        }

        public void LogUserID(string id)
        {
            Debug.Log("Flurry: user ID " + id);
        }

        public void LogEvent(string eventName)
        {
            Debug.Log("Flurry: event " + eventName);
        }
    }
}
