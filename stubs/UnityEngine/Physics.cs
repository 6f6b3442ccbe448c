// Stand-in for UnityEngine's Physics: gravity, layer matrix, raycasts against box colliders, and the fixed step (bodies, joints, triggers).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Physics
    {
        static readonly uint[] sIgnore = new uint[32];
        static readonly HashSet<(Collider, Collider)> sContacts = new HashSet<(Collider, Collider)>();

        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31) return;
            if (ignore) { sIgnore[layer1] |= 1u << layer2; sIgnore[layer2] |= 1u << layer1; }
            else { sIgnore[layer1] &= ~(1u << layer2); sIgnore[layer2] &= ~(1u << layer1); }
        }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => (sIgnore[layer1 & 31] & (1u << (layer2 & 31))) != 0;

        public static bool Raycast(Ray ray, float distance, int layerMask) => Raycast(ray, out _, distance, layerMask);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
        {
            hitInfo = default;
            bool hit = false;
            foreach (Collider c in LiveColliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.Raycast(ray, out RaycastHit h, distance) && (!hit || h.distance < hitInfo.distance)) { hitInfo = h; hit = true; }
            }
            return hit;
        }

        static List<Collider> LiveColliders()
        {
            Collider.sAll.RemoveAll(c => c == null);
            return Collider.sAll.FindAll(c => c.enabled && c.gameObject.Live);
        }

        // Clears bodies, contacts, the ignore matrix and gravity (between tests).
        internal static void Reset()
        {
            Collider.sAll.Clear();
            Rigidbody.sAll.Clear();
            Joint.sAll.Clear();
            sContacts.Clear();
            System.Array.Clear(sIgnore, 0, 32);
            gravity = new Vector3(0, -9.81f, 0);
        }

        // One fixed step: move bodies, hold jointed ones to what they are joined to, then report triggers that started or stopped overlapping.
        internal static void Simulate(float dt)
        {
            Rigidbody.sAll.RemoveAll(b => b == null);
            var moves = new List<(int depth, Rigidbody rb, Vector3 p, Quaternion r)>();
            foreach (Rigidbody rb in Rigidbody.sAll.ToArray())
            {
                GameObject go = rb.gameObject;
                if (go == null || !go.InScene) continue;
                if (!go.active || rb.isKinematic) { rb.ClearForces(); continue; }
                rb.Integrate(dt, out Vector3 p, out Quaternion r);
                int depth = 0;
                for (Transform t = rb.transform.parent; t != null; t = t.parent) depth++;
                moves.Add((depth, rb, p, r));
            }
            // Parents first, so a body's own pose is not carried off by a moving parent body.
            moves.Sort((a, b) => a.depth.CompareTo(b.depth));
            foreach (var m in moves) { m.rb.transform.position = m.p; m.rb.transform.rotation = m.r; }
            Joint.SolveAll();
            UpdateTriggers();
        }

        static void UpdateTriggers()
        {
            List<Collider> live = LiveColliders();
            var rbs = new Rigidbody[live.Count];
            var boxes = new Box[live.Count];
            var aabbs = new Bounds[live.Count];
            for (int i = 0; i < live.Count; i++) { rbs[i] = live[i].attachedRigidbody; boxes[i] = live[i].WorldBox; aabbs[i] = boxes[i].Aabb; }
            var tested = new HashSet<(Collider, Collider)>();
            var touching = new HashSet<(Collider, Collider)>();
            var enters = new List<(Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider a = live[i], b = live[j];
                    // Pairs where neither collider is a trigger are skipped, so bodies pass
                    // through each other and no OnCollision messages are sent. Unity resolves such
                    // contacts.
                    if (!a.isTrigger && !b.isTrigger) continue;
                    if (rbs[i] == rbs[j]) continue;
                    if (GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer)) continue;
                    var key = (a, b);
                    tested.Add(key);
                    if (!aabbs[i].Intersects(aabbs[j]) || !boxes[i].Overlaps(boxes[j])) continue;
                    touching.Add(key);
                    if (sContacts.Add(key)) enters.Add(key);
                }
            var exits = new List<(Collider, Collider)>();
            foreach (var key in sContacts) if (!touching.Contains(key) && tested.Contains(key)) exits.Add(key);
            sContacts.IntersectWith(touching);
            // Only enter and exit are reported. Unity also sends OnTriggerStay on each fixed step
            // while a pair keeps overlapping.
            foreach (var (a, b) in exits) { Send("OnTriggerExit", a, b); Send("OnTriggerExit", b, a); }
            foreach (var (a, b) in enters) { Send("OnTriggerEnter", a, b); Send("OnTriggerEnter", b, a); }
        }

        // To the collider's object and, if elsewhere, to the object holding its rigidbody.
        static void Send(string message, Collider self, Collider other)
        {
            if (self == null || other == null) return;
            GameObject go = self.gameObject;
            go.SendMessage(message, other);
            Rigidbody rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != go && self != null && other != null) rb.gameObject.SendMessage(message, other);
        }
    }
}
