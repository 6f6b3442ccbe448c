// Stand-in for UnityEngine's Component and Behaviour: the link to the GameObject and the enabled flag.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        internal override Object NameOwner => m_GameObject;
        internal override bool Detached => m_GameObject == null;
        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.m_Transform;
        public Rigidbody rigidbody => GetComponent<Rigidbody>();
        public Collider collider => GetComponent<Collider>();
        public Renderer renderer => GetComponent<Renderer>();
        public Animation animation => GetComponent<Animation>();

        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public T GetComponent<T>() where T : Component => m_GameObject.GetComponent<T>();
        public Component GetComponent(string type) => m_GameObject.GetComponent(type);
        public T GetComponentInChildren<T>() where T : Component => m_GameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() where T : Component => m_GameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponents<T>() where T : Component => m_GameObject.GetComponents<T>();
        public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);
        public void SendMessage(string methodName) => m_GameObject.SendMessage(methodName);

        // Engine hooks: the object became active (or the component was added to an active object), or inactive.
        internal virtual void Activated() { }
        internal virtual void Deactivated() { }
        // Called before the component is destroyed (OnDisable/OnDestroy for behaviours).
        internal virtual void Teardown() { }
        // Copies this engine component's state to its clone; refs maps objects of the cloned hierarchy to their copies.
        internal virtual void CopyTo(Component clone, Func<object, object> refs) => Cloner.CopyEngineFields(this, clone, refs);

        internal void DestroyComponent()
        {
            if (m_Destroyed || this is Transform) return;
            Teardown();
            m_GameObject?.m_Components.Remove(this);
            m_Destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set { if (m_Enabled != value) { m_Enabled = value; EnabledChanged(); } }
        }
        internal virtual void EnabledChanged() { }
    }
}
