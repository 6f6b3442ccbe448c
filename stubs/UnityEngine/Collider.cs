// Stand-in for UnityEngine's Collider and BoxCollider: oriented boxes in world space for triggers, bounds and raycasts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        internal static readonly List<Collider> sAll = new List<Collider>();
        public Collider() { sAll.Add(this); }
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent) { Rigidbody rb = t.GetComponent<Rigidbody>(); if (rb != null) return rb; }
                return null;
            }
        }
        internal virtual Box WorldBox => Box.Of(transform, Vector3.zero, Vector3.zero);
        public Bounds bounds => WorldBox.Aabb;
        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            Bounds b = bounds;
            Vector3 a = b.min, c = b.max;
            return new Vector3(Mathf.Clamp(position.x, a.x, c.x), Mathf.Clamp(position.y, a.y, c.y), Mathf.Clamp(position.z, a.z, c.z));
        }
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!WorldBox.Raycast(ray, maxDistance, out float d)) return false;
            // Only the collider and the distance are filled in here, while Unity's hit also
            // carries the hit point and the surface normal.
            hitInfo = new RaycastHit { collider = this, distance = d };
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        Vector3 mCenter, mSize = Vector3.one;
        bool mFitted;
        public BoxCollider() { }
        // A box added to an object with a mesh takes the mesh's bounds, as in the editor; otherwise it is a unit cube.
        void Fit()
        {
            if (mFitted || gameObject == null) return;
            mFitted = true;
            MeshFilter mf = GetComponent<MeshFilter>();
            if (mf != null && mf.mesh != null) { mCenter = mf.mesh.bounds.center; mSize = mf.mesh.bounds.size; }
        }
        public Vector3 center { get { Fit(); return mCenter; } set { Fit(); mCenter = value; } }
        public Vector3 size { get { Fit(); return mSize; } set { Fit(); mSize = value; } }
        public Vector3 extents { get => size * 0.5f; set => size = value * 2f; }
        internal override Box WorldBox => Box.Of(transform, center, size);
    }

    // An oriented box: world centre, unit axes and half sizes along them.
    internal struct Box
    {
        public Vector3 c, h;
        public Vector3[] ax;

        public static Box Of(Transform t, Vector3 localCenter, Vector3 localSize)
        {
            Quaternion r = t.rotation;
            Vector3 s = t.lossyScale;
            return new Box
            {
                c = t.TransformPoint(localCenter),
                ax = new[] { r * Vector3.right, r * Vector3.up, r * Vector3.forward },
                h = new Vector3(Math.Abs(s.x * localSize.x), Math.Abs(s.y * localSize.y), Math.Abs(s.z * localSize.z)) * 0.5f
            };
        }

        float H(int i) => i == 0 ? h.x : i == 1 ? h.y : h.z;

        public Bounds Aabb
        {
            get
            {
                Vector3 e = Vector3.zero;
                for (int i = 0; i < 3; i++)
                    e += new Vector3(Math.Abs(ax[i].x), Math.Abs(ax[i].y), Math.Abs(ax[i].z)) * H(i);
                return new Bounds(c, e * 2f);
            }
        }

        float Radius(Vector3 l) => h.x * Math.Abs(Vector3.Dot(ax[0], l)) + h.y * Math.Abs(Vector3.Dot(ax[1], l)) + h.z * Math.Abs(Vector3.Dot(ax[2], l));

        // Separating axis test between two oriented boxes.
        public bool Overlaps(Box o)
        {
            Vector3 d = o.c - c;
            var axes = new List<Vector3>(15);
            axes.AddRange(ax); axes.AddRange(o.ax);
            for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) axes.Add(Vector3.Cross(ax[i], o.ax[j]));
            foreach (Vector3 l in axes)
                if (l.sqrMagnitude > 1e-8f && Math.Abs(Vector3.Dot(d, l)) > Radius(l) + o.Radius(l)) return false;
            return true;
        }

        // Slab test; a ray that starts inside the box does not hit it.
        public bool Raycast(Ray ray, float maxDistance, out float dist)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            dist = 0;
            Vector3 o = ray.origin - c;
            for (int i = 0; i < 3; i++)
            {
                float p = Vector3.Dot(o, ax[i]), v = Vector3.Dot(ray.direction, ax[i]), e = H(i);
                if (Math.Abs(v) < 1e-9f) { if (Math.Abs(p) > e) return false; continue; }
                float t1 = (-e - p) / v, t2 = (e - p) / v;
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > tmin) tmin = t1;
                if (t2 < tmax) tmax = t2;
            }
            if (tmin < 0 || tmin > tmax || tmin > maxDistance) return false;
            dist = tmin;
            return true;
        }
    }
}
