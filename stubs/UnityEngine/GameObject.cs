// Stand-in for UnityEngine's GameObject: components, Unity 3 per-object active flag, tags, layers and scene lookups.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        static readonly List<GameObject> s_Scene = new List<GameObject>();
        internal readonly List<Component> m_Components = new List<Component>();
        internal readonly Transform m_Transform;
        internal bool m_Active = true;
        internal readonly bool m_IsAsset;
        string m_Tag = "Untagged";

        public GameObject(string name) : this(name, false) { }
        internal GameObject(string name, bool asset)
        {
            this.name = name;
            m_IsAsset = asset;
            m_Transform = new Transform();
            Attach(m_Transform);
            if (!asset) s_Scene.Add(this);
        }

        internal static GameObject[] SceneSnapshot() => s_Scene.ToArray();
        internal bool InScene => !m_IsAsset && !m_Destroyed;
        internal bool Live => m_Active && InScene;

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public Rigidbody rigidbody => GetComponent<Rigidbody>();
        public Collider collider => GetComponent<Collider>();
        public Renderer renderer => GetComponent<Renderer>();
        public Animation animation => GetComponent<Animation>();
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted here, while Unity rejects a tag that is not defined in the Tag
        /// Manager.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = value; }
        public bool CompareTag(string tag) => m_Tag == tag;
        public bool activeSelf => m_Active;
        public bool active { get => m_Active; set => SetActive(new List<GameObject> { this }, value); }

        public void SetActiveRecursively(bool state)
        {
            var all = new List<GameObject>();
            m_Transform.CollectTree(all);
            SetActive(all, state);
        }

        static void SetActive(List<GameObject> gos, bool state)
        {
            var changed = new List<GameObject>();
            foreach (var g in gos) if (!g.m_Destroyed && g.m_Active != state) { g.m_Active = state; changed.Add(g); }
            foreach (var g in changed)
            {
                if (g.m_IsAsset) continue;
                foreach (var c in g.m_Components.ToArray())
                {
                    if (c.m_Destroyed || g.m_Active != state) continue;
                    if (state) c.Activated(); else c.Deactivated();
                }
            }
        }

        internal void Attach(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
        }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in req.Types) if (t != null && GetComponent(t) == null) AddComponent(t);
            var c = Cloner.Create(componentType);
            Attach(c);
            Cloner.ApplyDefaults(c);
            if (!m_IsAsset && m_Active) c.Activated();
            return c;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));
        public Component GetComponent(string type)
        {
            foreach (var c in m_Components)
                if (!c.m_Destroyed)
                    for (var t = c.GetType(); t != typeof(Component); t = t.BaseType) if (t.Name == type) return c;
            return null;
        }
        public T[] GetComponents<T>() where T : Component
        {
            var list = new List<T>();
            foreach (var c in m_Components) if (!c.m_Destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }
        public T GetComponentInChildren<T>() where T : Component
        {
            var all = GetComponentsInChildren<T>(false);
            return all.Length > 0 ? all[0] : null;
        }
        public T[] GetComponentsInChildren<T>() where T : Component => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            var gos = new List<GameObject>();
            m_Transform.CollectTree(gos);
            var list = new List<T>();
            foreach (var g in gos)
                if (includeInactive || g.m_Active)
                    foreach (var c in g.m_Components) if (!c.m_Destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }

        public void SendMessage(string methodName) => Messages.Send(this, methodName, null, false);
        public void SendMessage(string methodName, object value) => Messages.Send(this, methodName, value, true);

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rooted = name.StartsWith("/");
            var parts = name.Trim('/').Split('/');
            foreach (var go in s_Scene)
            {
                if (!go.m_Active || go.m_Destroyed) continue;
                Transform t = go.m_Transform;
                int i = parts.Length - 1;
                while (i >= 0 && t != null && t.gameObject.name == parts[i]) { t = t.parent; i--; }
                if (i < 0 && (!rooted || t == null)) return go;
            }
            return null;
        }
        /// <summary>
        /// An undefined tag just finds no object here, while Unity raises an error for it.
        /// </summary>
        public static GameObject FindWithTag(string tag)
        {
            if (string.IsNullOrEmpty(tag)) return null;
            foreach (var go in s_Scene) if (go.m_Active && !go.m_Destroyed && go.m_Tag == tag) return go;
            return null;
        }

        // The whole hierarchy is disabled (OnDisable) before any of it is destroyed (OnDestroy).
        internal void DestroyNow()
        {
            if (m_Destroyed) return;
            DisableTree();
            DestroyTree();
        }
        void DisableTree()
        {
            foreach (var c in m_Components.ToArray()) c.Deactivated();
            foreach (Transform child in m_Transform.ChildrenSnapshot()) child.gameObject.DisableTree();
        }
        void DestroyTree()
        {
            if (m_Destroyed) return;
            foreach (var c in m_Components.ToArray()) c.Teardown();
            foreach (Transform child in m_Transform.ChildrenSnapshot()) child.gameObject.DestroyTree();
            m_Transform.DetachFromParent();
            foreach (var c in m_Components) c.m_Destroyed = true;
            m_Destroyed = true;
            s_Scene.Remove(this);
        }

        internal static void DestroyAllScene()
        {
            foreach (var go in s_Scene.ToArray()) if (go.m_Transform.parent == null) go.DestroyNow();
            s_Scene.Clear();
        }
    }
}
