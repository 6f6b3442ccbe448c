// Stand-in for UnityEngine's GeometryUtility: camera frustum planes (normals inward) and the box-in-frustum test.
namespace UnityEngine
{
    public sealed class GeometryUtility
    {
        static readonly int[,] sFaces = { { 0, 2, 4 }, { 1, 3, 5 }, { 0, 1, 4 }, { 2, 3, 6 }, { 0, 1, 2 }, { 4, 5, 6 } };

        // Left, right, bottom, top, near, far.
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            var c = new Vector3[8];
            Vector3 mid = Vector3.zero;
            for (int i = 0; i < 8; i++)
            {
                c[i] = camera.ViewportToWorld(i & 1, (i >> 1) & 1, (i & 4) != 0 ? camera.farClipPlane : camera.nearClipPlane);
                mid += c[i] / 8f;
            }
            var planes = new Plane[6];
            for (int k = 0; k < 6; k++)
            {
                Vector3 a = c[sFaces[k, 0]], b = c[sFaces[k, 1]], d = c[sFaces[k, 2]];
                Vector3 n = Vector3.Cross(b - a, d - a);
                if (Vector3.Dot(n, mid - a) < 0) n = -n;
                planes[k] = new Plane(n, a);
            }
            return planes;
        }

        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 e = bounds.extents;
            foreach (Plane p in planes)
            {
                Vector3 n = p.normal;
                float r = e.x * Mathf.Abs(n.x) + e.y * Mathf.Abs(n.y) + e.z * Mathf.Abs(n.z);
                if (p.GetDistanceToPoint(bounds.center) + r < 0) return false;
            }
            return true;
        }
    }
}
