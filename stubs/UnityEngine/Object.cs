// Stand-in for UnityEngine's Object: names, Unity-null, Instantiate, Destroy and the live-object registry.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        static readonly ConditionalWeakTable<Object, object> s_All = new ConditionalWeakTable<Object, object>();
        static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();
        string m_Name = "";
        internal bool m_Destroyed;

        public Object() { s_All.Add(this, null); }

        internal virtual Object NameOwner => this;
        public string name
        {
            get { var o = NameOwner; return o == null ? "" : o.m_Name; }
            set { var o = NameOwner; if (o != null) o.m_Name = value ?? ""; }
        }
        public override string ToString() => name + " (" + GetType().FullName + ")";

        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed || o.Detached;
        internal virtual bool Detached => false;
        public static implicit operator bool(Object exists) => !IsNull(exists);
        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            return xn || yn ? xn && yn : ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);

        internal static IEnumerable<Object> AllLive()
        {
            foreach (var kv in s_All) if (!kv.Key.m_Destroyed) yield return kv.Key;
        }

        public static Object Instantiate(Object original) => Instantiate(original, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Instantiate(original, (Vector3?)position, rotation);
        static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject go = original as GameObject ?? (original as Component)?.gameObject;
            if (go == null)
            {
                var copy = (Object)original.MemberwiseClone();
                copy.m_Name = original.m_Name + "(Clone)";
                s_All.Add(copy, null);
                copy.CloneAssetState();
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = Cloner.CloneHierarchy(go, map, position, rotation);
            return original is GameObject ? clone : (Object)map[original];
        }
        internal virtual void CloneAssetState() { }

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }
        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject go) go.DestroyNow();
            else if (obj is Component c) c.DestroyComponent();
            else obj.m_Destroyed = true;
        }
        /// <summary>
        /// Empty here, so nothing marks the object. In Unity this call keeps the object alive when
        /// a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        internal static void ProcessPendingDestroys(bool all)
        {
            if (s_PendingDestroy.Count == 0) return;
            var due = new List<Object>();
            for (int i = 0; i < s_PendingDestroy.Count; i++)
            {
                var kv = s_PendingDestroy[i];
                if (all || kv.Value <= Time.time) { due.Add(kv.Key); s_PendingDestroy.RemoveAt(i--); }
            }
            foreach (var o in due) DestroyImmediate(o);
        }
        internal static void ClearPendingDestroys() => s_PendingDestroy.Clear();

        public static Object FindObjectOfType(Type type)
        {
            foreach (var go in GameObject.SceneSnapshot())
            {
                if (!go.m_Active) continue;
                if (type.IsInstanceOfType(go)) return go;
                foreach (var c in go.m_Components) if (type.IsInstanceOfType(c)) return c;
            }
            return null;
        }
    }
}
