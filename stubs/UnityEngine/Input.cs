// Stand-in for the Unity engine: Input, fed by the host. Axes and touches hold until changed; a mouse
// click sets the mouse position and makes GetMouseButtonDown(0) true during the next frame only.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private static Touch[] currentTouches = new Touch[0];
        private static int clickFrame = -1;

        public static Vector3 mousePosition { get; private set; }

        public static Touch[] touches => (Touch[])currentTouches.Clone();

        public static float GetAxis(string axisName) => axes.GetValueOrDefault(axisName);

        public static bool GetMouseButtonDown(int button) => button == 0 && Time.frameCount == clickFrame;

        // ---- host side ----

        public static void SetAxis(string axis, float value) => axes[axis] = value;

        public static void SetTouches(params Touch[] touches) => currentTouches = touches == null ? new Touch[0] : (Touch[])touches.Clone();

        public static void ClickMouse(Vector3 screenPos)
        {
            mousePosition = screenPos;
            clickFrame = Time.frameCount + 1;
        }

        internal static void Reset()
        {
            axes.Clear();
            currentTouches = new Touch[0];
            clickFrame = -1;
            mousePosition = Vector3.zero;
        }
    }
}
