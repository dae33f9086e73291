// Stand-in for Unity's Camera: perspective and orthographic projection from the camera's transform (looking down its
// local +Z, screen origin at the bottom left in pixels, the whole screen as viewport), and Camera.main.
using System;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        float? aspectSet;

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public int cullingMask { get; set; } = -1;

        // Width over height of the screen, unless set (ResetAspect goes back to the screen's).
        public float aspect { get => aspectSet ?? (float)pixelWidth / pixelHeight; set => aspectSet = value; }

        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        // The first enabled camera tagged "MainCamera" on an active object.
        public static Camera main
        {
            get
            {
                foreach (var cam in FindObjectsOfType<Camera>())
                    if (cam.enabled && cam.gameObject.activeInHierarchy && cam.CompareTag("MainCamera")) return cam;
                return null;
            }
        }

        // Half extents of the view at distance 1 (perspective) or of the box (orthographic).
        float HalfHeight(float depth) =>
            orthographic ? orthographicSize : depth * (float)Math.Tan(fieldOfView * Math.PI / 360.0);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float hh = HalfHeight(v.z), hw = hh * aspect;
            return new Vector3((v.x / hw + 1f) * 0.5f * pixelWidth, (v.y / hh + 1f) * 0.5f * pixelHeight, v.z);
        }

        // position.z is the distance in front of the camera along its view axis.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float hh = HalfHeight(position.z), hw = hh * aspect;
            var v = new Vector3((position.x / pixelWidth * 2f - 1f) * hw, (position.y / pixelHeight * 2f - 1f) * hh, position.z);
            return transform.position + transform.rotation * v;
        }

        // Starts on the near plane and goes through the pixel.
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 direction = orthographic ? transform.rotation * Vector3.forward : origin - transform.position;
            return new Ray(origin, direction);
        }
    }
}
