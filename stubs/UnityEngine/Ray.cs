// Stand-in for UnityEngine's Ray and RaycastHit.
namespace UnityEngine
{
    public struct Ray
    {
        Vector3 mDirection;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; mDirection = direction.normalized; }
        public Vector3 origin { get; set; }
        public Vector3 direction { get => mDirection; set => mDirection = value.normalized; }
        public Vector3 GetPoint(float distance) => origin + mDirection * distance;
        public override string ToString() => "Origin: " + origin + ", Dir: " + mDirection;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }
}
