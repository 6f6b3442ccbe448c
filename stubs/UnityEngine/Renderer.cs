// Stand-in for UnityEngine's Renderer family: enabled flag, materials, world bounds and visibility to the main camera.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material mMaterial;
        bool mOwnMaterial;
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get => mMaterial; set { mMaterial = value; mOwnMaterial = false; } }
        // Reading material gives this renderer its own copy of the shared material, once.
        public Material material
        {
            get
            {
                if (!mOwnMaterial && mMaterial != null)
                {
                    string n = mMaterial.name;
                    mMaterial = (Material)Instantiate(mMaterial);
                    mMaterial.name = n + " (Instance)";
                    mOwnMaterial = true;
                }
                return mMaterial;
            }
            set => sharedMaterial = value;
        }
        // A copy shares the material but does not own it, so its first read of material makes its own.
        internal override void CopyTo(Component clone, Func<object, object> refs) { base.CopyTo(clone, refs); ((Renderer)clone).mOwnMaterial = false; }
        public Bounds bounds
        {
            get
            {
                MeshFilter mf = GetComponent<MeshFilter>();
                Mesh m = mf != null ? mf.mesh : null;
                if (m == null) return new Bounds(transform.position, Vector3.zero);
                return Box.Of(transform, m.bounds.center, m.bounds.size).Aabb;
            }
        }
        public bool isVisible
        {
            get
            {
                if (!enabled || !gameObject.Live) return false;
                Camera cam = Camera.main;
                return cam != null && GeometryUtility.TestPlanesAABB(GeometryUtility.CalculateFrustumPlanes(cam), bounds);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; } = new Transform[0];
    }

    public class LineRenderer : Renderer
    {
        readonly List<Vector3> mPositions = new List<Vector3>();
        public void SetVertexCount(int count)
        {
            while (mPositions.Count < count) mPositions.Add(Vector3.zero);
            if (mPositions.Count > count) mPositions.RemoveRange(count, mPositions.Count - count);
        }
        public void SetPosition(int index, Vector3 position) { if (index >= 0 && index < mPositions.Count) mPositions[index] = position; }
    }
}
