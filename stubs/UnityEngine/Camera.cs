// Stand-in for UnityEngine.Camera and Screen: real perspective and orthographic projection from the camera's
// transform and the screen size; nothing is rendered.
using System;
using System.Linq;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;

        /// <summary>
        /// The new size applies at once and fullscreen is ignored, whereas Unity switches
        /// resolution only when the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public class Camera : Behaviour
    {
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(camera => camera.enabled && camera.CompareTag("MainCamera"));

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;

        private float Aspect => (float)Screen.width / Screen.height;
        private float HalfHeight => orthographic ? orthographicSize : MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2f);

        public Ray ScreenPointToRay(Vector3 position) =>
            ViewportPointToRay(new Vector3(position.x / Screen.width, position.y / Screen.height, 0));

        public Ray ViewportPointToRay(Vector3 position)
        {
            var x = (2f * position.x - 1f) * HalfHeight * Aspect;
            var y = (2f * position.y - 1f) * HalfHeight;
            if (orthographic)
                return new Ray(transform.position + transform.rotation * new Vector3(x, y, nearClipPlane), transform.rotation * Vector3.forward);
            var direction = transform.rotation * new Vector3(x, y, 1f);
            return new Ray(transform.position + direction.normalized * nearClipPlane, direction);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var depth = orthographic ? 1f : local.z;
            var x = local.x / (depth * HalfHeight * Aspect);
            var y = local.y / (depth * HalfHeight);
            return new Vector3((x + 1f) / 2f * Screen.width, (y + 1f) / 2f * Screen.height, local.z);
        }
    }
}
