// Stand-in for UnityEngine's Camera: orthographic and perspective projection between screen pixels and the world.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> sAll = new List<Camera>();

        public Camera() { sAll.Add(this); }

        static List<Camera> All()
        {
            sAll.RemoveAll(c => c == null);
            return sAll;
        }
        static bool Live(Camera c) => c.enabled && c.gameObject.Live;
        public static Camera main => All().Find(c => Live(c) && c.CompareTag("MainCamera"));
        public static Camera mainCamera => main;
        public static Camera[] allCameras => All().FindAll(Live).ToArray();

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float near => nearClipPlane;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        /// <summary>
        /// Read-only and always derived from the pixel rect here, whereas Unity's Camera.aspect can
        /// also be set.
        /// </summary>
        public float aspect => pixelHeight > 0 ? pixelWidth / pixelHeight : 1f;
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0.02f);
        public CameraClearFlags clearFlags { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        /// <summary>
        /// Read-only here, whereas Unity's Camera.pixelRect can also be set.
        /// </summary>
        public Rect pixelRect { get { Rect r = rect; return new Rect(r.x * Screen.width, r.y * Screen.height, r.width * Screen.width, r.height * Screen.height); } }
        /// <summary>
        /// A float here, whereas Unity's pixelWidth and pixelHeight are ints.
        /// </summary>
        public float pixelWidth => pixelRect.width;
        public float pixelHeight => pixelRect.height;

        // Half the view height at depth z in front of the camera.
        float HalfHeight(float z) => orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);

        internal Vector3 ViewportToWorld(float vx, float vy, float z)
        {
            float h = HalfHeight(z);
            return transform.position + transform.rotation * new Vector3((2f * vx - 1f) * h * aspect, (2f * vy - 1f) * h, z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return ViewportToWorld((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = HalfHeight(l.z);
            Rect r = pixelRect;
            return new Vector3(r.x + (l.x / (h * aspect) * 0.5f + 0.5f) * r.width, r.y + (l.y / h * 0.5f + 0.5f) * r.height, l.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 o = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(o, orthographic ? transform.forward : o - transform.position);
        }
    }
}
