// Stand-in for UnityEngine's Bounds: an axis-aligned box kept as center and extents.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Bounds
    {
        Vector3 mCenter, mExtents;
        public Bounds(Vector3 center, Vector3 size) { mCenter = center; mExtents = size * 0.5f; }
        public Vector3 center { get => mCenter; set => mCenter = value; }
        /// <summary>
        /// Read-only here, whereas Unity's Bounds.extents can also be set.
        /// </summary>
        public Vector3 extents => mExtents;
        public Vector3 size { get => mExtents * 2f; set => mExtents = value * 0.5f; }
        public Vector3 min => mCenter - mExtents;
        public Vector3 max => mCenter + mExtents;
        public void SetMinMax(Vector3 min, Vector3 max) { mExtents = (max - min) * 0.5f; mCenter = min + mExtents; }
        /// <summary>
        /// Only the point overload exists here; Unity also has Encapsulate(Bounds).
        /// </summary>
        public void Encapsulate(Vector3 point)
        {
            Vector3 a = min, b = max;
            SetMinMax(new Vector3(Math.Min(a.x, point.x), Math.Min(a.y, point.y), Math.Min(a.z, point.z)),
                      new Vector3(Math.Max(b.x, point.x), Math.Max(b.y, point.y), Math.Max(b.z, point.z)));
        }
        public bool Intersects(Bounds bounds)
        {
            Vector3 a = min, b = max, c = bounds.min, d = bounds.max;
            return a.x <= d.x && b.x >= c.x && a.y <= d.y && b.y >= c.y && a.z <= d.z && b.z >= c.z;
        }
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "Center: {0}, Extents: {1}", mCenter, mExtents);
    }
}
