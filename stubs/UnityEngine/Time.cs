// Stand-in for the Unity engine: Time. Engine.Frame advances it; timeScale 0 stops scaled time
// (deltaTime, time, fixed steps) while the unscaled values go on.
namespace UnityEngine
{
    public static class Time
    {
        private static double scaledTime;

        public static float timeScale { get; set; } = 1f;

        // Inside FixedUpdate this is the fixed step, as in the engine.
        public static float deltaTime { get; internal set; }

        public static float unscaledDeltaTime { get; private set; }

        public static float fixedDeltaTime => 0.02f;

        public static float time => (float)scaledTime;

        internal static int frameCount { get; private set; }

        internal static void Reset()
        {
            scaledTime = 0;
            timeScale = 1f;
            deltaTime = 0f;
            unscaledDeltaTime = 0f;
            frameCount = 0;
        }

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            deltaTime = dt * (timeScale < 0f ? 0f : timeScale);
            scaledTime += deltaTime;
        }
    }
}
