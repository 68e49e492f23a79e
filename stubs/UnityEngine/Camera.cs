// Stand-in for the Unity engine: the screen size (setting TANKS_SCREEN "WIDTHxHEIGHT", default 1280x720)
// and perspective cameras that cover the whole screen.
using System;

namespace UnityEngine
{
    public static class Screen
    {
        // Read at each access, so a new value of the setting applies from the next call on.
        public static int width { get { return Size().Item1; } }
        public static int height { get { return Size().Item2; } }

        static (int, int) Size()
        {
            string setting = Environment.GetEnvironmentVariable("TANKS_SCREEN");
            if (!string.IsNullOrEmpty(setting))
            {
                string[] parts = setting.ToLowerInvariant().Split('x');
                int w, h;
                if (parts.Length == 2 && int.TryParse(parts[0].Trim(), out w) && int.TryParse(parts[1].Trim(), out h)
                    && w > 0 && h > 0)
                {
                    return (w, h);
                }
            }
            return (1280, 720);
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;     // vertical, in degrees
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;

        // The first active and enabled camera whose object is tagged "MainCamera", or null.
        public static Camera main
        {
            get
            {
                foreach (Camera camera in Object.FindObjectsOfType<Camera>())
                {
                    if (camera != null && camera.enabled && camera.gameObject.activeInHierarchy && camera.gameObject.tag == "MainCamera")
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public float aspect { get { return pixelWidth / (float)pixelHeight; } }

        float TanHalfFov()
        {
            return (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
        }

        // Screen pixels from the bottom-left corner; z is the distance in front of the camera in world units.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float tan = TanHalfFov();
            float x = local.x / (local.z * tan * aspect);
            float y = local.y / (local.z * tan);
            return new Vector3((x + 1f) * 0.5f * pixelWidth, (y + 1f) * 0.5f * pixelHeight, local.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        }

        // Ray from the near plane through the screen point.
        public Ray ScreenPointToRay(Vector3 position)
        {
            float tan = TanHalfFov();
            float x = (position.x / pixelWidth * 2f - 1f) * tan * aspect;
            float y = (position.y / pixelHeight * 2f - 1f) * tan;
            Vector3 through = transform.rotation * new Vector3(x, y, 1f);
            return new Ray(transform.position + through * nearClipPlane, through);
        }
    }
}
