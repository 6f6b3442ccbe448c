// Stand-in for UnityEngine's joints: a joint brings a Rigidbody, as in Unity, and holds that body (while not kinematic) in the pose
// it had to its connected body when first held to it, moving with it; no limits, springs or breaking are solved.
using System.Collections.Generic;

namespace UnityEngine
{
    [RequireComponent(typeof(Rigidbody))]
    public class Joint : Component
    {
        internal static readonly List<Joint> sAll = new List<Joint>();
        Rigidbody mHeldTo;
        Vector3 mLocalPosition;
        Quaternion mLocalRotation;

        public Joint() { sAll.Add(this); }
        public Rigidbody connectedBody { get; set; }

        // After each fixed step; a body held to a held body follows it once that one has moved.
        internal static void SolveAll()
        {
            sAll.RemoveAll(j => j == null);
            var done = new HashSet<Joint>();
            foreach (Joint j in sAll.ToArray()) j.Solve(done);
        }

        void Solve(HashSet<Joint> done)
        {
            Rigidbody to = connectedBody, body = GetComponent<Rigidbody>();
            if (!done.Add(this) || to == null || body == null || !gameObject.Live || !to.gameObject.Live) return;
            foreach (Joint j in to.GetComponents<Joint>()) j.Solve(done);
            Transform t = transform, at = to.transform;
            if (mHeldTo != to)
            {
                mHeldTo = to;
                mLocalPosition = at.InverseTransformPoint(t.position);
                mLocalRotation = Quaternion.Inverse(at.rotation) * t.rotation;
            }
            if (body.isKinematic) return;
            t.rotation = at.rotation * mLocalRotation;
            t.position = at.TransformPoint(mLocalPosition);
            body.velocity = to.velocity;
            body.angularVelocity = to.angularVelocity;
        }
    }
    public class HingeJoint : Joint { }
    public class FixedJoint : Joint { }
    public class CharacterJoint : Joint { }
}
