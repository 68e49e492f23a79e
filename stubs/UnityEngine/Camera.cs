// Part of the Unity engine stand-in: the screen (1280x720, the size the host's canvases are laid out for) and cameras.
using System;
using System.Linq;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width => 1280;
        public static int height => 720;
    }

    public class Camera : Behaviour
    {
        const float NearClipPlane = 0.3f;

        public float fieldOfView = 60f;     // vertical, in degrees

        // The first active and enabled camera whose object is tagged "MainCamera", or null.
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(camera =>
            camera != null && camera.enabled && camera.gameObject.activeInHierarchy && camera.gameObject.tag == "MainCamera");

        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        float aspect => pixelWidth / (float)pixelHeight;
        float TanHalfFov => (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);

        // Pixels from the bottom-left corner; z is the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float tan = TanHalfFov;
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
            float tan = TanHalfFov;
            float x = (position.x / pixelWidth * 2f - 1f) * tan * aspect;
            float y = (position.y / pixelHeight * 2f - 1f) * tan;
            Vector3 through = transform.rotation * new Vector3(x, y, 1f);
            return new Ray(transform.position + through * NearClipPlane, through);
        }
    }
}
