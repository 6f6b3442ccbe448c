// Stand-in for UnityEngine's Rigidbody: a point mass moved by Physics.Simulate under gravity, forces and drag.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        /// <summary>
        /// These are fixed here, while Unity exposes them as the settable angularDrag and
        /// maxAngularVelocity properties.
        /// </summary>
        const float kMaxAngularVelocity = 7f, kAngularDrag = 0.05f;
        internal static readonly List<Rigidbody> sAll = new List<Rigidbody>();
        Vector3 mAccel, mDeltaV, mAngAccel, mDeltaW;

        public Rigidbody() { sAll.Add(this); }
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float drag { get; set; }
        public float mass { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }

        public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);
        public void AddForce(Vector3 force, ForceMode mode)
        {
            // ForceMode.VelocityChange matches no case, here and in AddTorque, so it does nothing;
            // Unity adds it straight to the velocity, ignoring mass.
            switch (mode)
            {
                case ForceMode.Force: mAccel += force / mass; break;
                case ForceMode.Acceleration: mAccel += force; break;
                case ForceMode.Impulse: mDeltaV += force / mass; break;
            }
        }
        // The inertia of every body is taken as its mass about each axis.
        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: mAngAccel += torque / mass; break;
                case ForceMode.Acceleration: mAngAccel += torque; break;
                case ForceMode.Impulse: mDeltaW += torque / mass; break;
            }
        }
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
        {
            Vector3 p = transform.position;
            explosionPosition.y -= upwardsModifier;
            Vector3 d = p - explosionPosition;
            float dist = d.magnitude;
            if (explosionRadius > 0 && dist > explosionRadius) return;
            float f = explosionRadius > 0 ? explosionForce * (1f - dist / explosionRadius) : explosionForce;
            AddForce((dist > 0 ? d / dist : Vector3.up) * f, mode);
        }

        internal void ClearForces() { mAccel = mDeltaV = mAngAccel = mDeltaW = Vector3.zero; }

        // One step of semi-implicit Euler from the current world pose; returns the new pose.
        internal void Integrate(float dt, out Vector3 pos, out Quaternion rot)
        {
            // Gravity is always added here, while Unity skips it for a body whose useGravity is
            // off.
            Vector3 v = velocity + mDeltaV + (Physics.gravity + mAccel) * dt;
            v *= Mathf.Clamp01(1f - drag * dt);
            Vector3 w = (angularVelocity + mDeltaW + mAngAccel * dt) * Mathf.Clamp01(1f - kAngularDrag * dt);
            if (w.magnitude > kMaxAngularVelocity) w = w.normalized * kMaxAngularVelocity;
            velocity = v;
            angularVelocity = w;
            ClearForces();
            pos = transform.position + v * dt;
            rot = transform.rotation;
            float a = w.magnitude * dt * Mathf.Rad2Deg;
            if (a > 0) rot = Quaternion.AngleAxis(a, w) * rot;
        }
    }
}
