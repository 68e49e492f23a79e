// Stand-in for the Unity engine: Debug, printing to standard output (Console.Out, so tests can read it).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);

        public static void LogError(object message) => Console.WriteLine("Error: " + message);

        public static void LogError(object message, Object context) => LogError(message);
    }
}
