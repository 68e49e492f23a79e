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
        private static Dictionary<string, float> axes = new Dictionary<string, float>();
        private static Touch[] currentTouches = new Touch[0];
        private static bool clickPending;
        private static bool clickThisFrame;

        public static Vector3 mousePosition { get; private set; }

        public static Touch[] touches
        {
            get { return (Touch[])currentTouches.Clone(); }
        }

        public static int touchCount
        {
            get { return currentTouches.Length; }
        }

        public static float GetAxis(string axisName)
        {
            float value;
            axes.TryGetValue(axisName, out value);
            return value;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && clickThisFrame;
        }

        // ---- host side ----

        public static void SetAxis(string axis, float value)
        {
            axes[axis] = value;
        }

        public static void SetTouches(params Touch[] touches)
        {
            currentTouches = touches == null ? new Touch[0] : (Touch[])touches.Clone();
        }

        public static void ClickMouse(Vector3 screenPos)
        {
            mousePosition = screenPos;
            clickPending = true;
        }

        internal static void Reset()
        {
            axes = new Dictionary<string, float>();
            currentTouches = new Touch[0];
            clickPending = false;
            clickThisFrame = false;
            mousePosition = Vector3.zero;
        }

        internal static void BeginFrame()
        {
            clickThisFrame = clickPending;
            clickPending = false;
        }

        internal static void EndFrame()
        {
            clickThisFrame = false;
        }
    }
}
