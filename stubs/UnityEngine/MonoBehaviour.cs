// Stand-in for UnityEngine's MonoBehaviour: lifecycle messages by reflection, SendMessage and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        static readonly List<MonoBehaviour> s_Live = new List<MonoBehaviour>();
        internal bool m_Awoken, m_Started, m_OnEnableSent;
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        public bool useGUILayout { get; set; } = true;
        public static void print(object message) => Debug.Log(message);

        internal bool Runs => !m_Destroyed && m_Enabled && m_Awoken && m_GameObject != null && m_GameObject.Live;
        internal static MonoBehaviour[] LiveSnapshot() => s_Live.ToArray();
        internal static void ClearLive() => s_Live.Clear();

        internal void Call(string message) => Messages.Invoke(this, message, null, false);

        internal override void Activated()
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                s_Live.Add(this);
                Call("Awake");
            }
            if (!m_OnEnableSent && m_Enabled && !m_Destroyed && m_GameObject.m_Active)
            {
                m_OnEnableSent = true;
                Call("OnEnable");
            }
        }
        internal override void Deactivated()
        {
            StopAllCoroutines();
            if (m_OnEnableSent) { m_OnEnableSent = false; Call("OnDisable"); }
        }
        internal override void EnabledChanged()
        {
            if (!m_Awoken || m_GameObject == null || !m_GameObject.Live) return;
            if (m_Enabled && !m_OnEnableSent) { m_OnEnableSent = true; Call("OnEnable"); }
            else if (!m_Enabled && m_OnEnableSent) { m_OnEnableSent = false; Call("OnDisable"); }
        }
        internal override void Teardown()
        {
            Deactivated();
            if (m_Awoken) Call("OnDestroy");
            s_Live.Remove(this);
        }
        internal void EnsureStarted()
        {
            if (m_Started) return;
            m_Started = true;
            Call("Start");
        }

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutine.Start(this, routine, null);
        public Coroutine StartCoroutine(string methodName) => StartNamed(methodName, null, false);
        public Coroutine StartCoroutine(string methodName, object value) => StartNamed(methodName, value, true);
        Coroutine StartNamed(string methodName, object value, bool hasArg)
        {
            var m = Messages.Find(GetType(), methodName, value, hasArg);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            IEnumerator routine;
            try { routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }); }
            catch (TargetInvocationException e) { Messages.LogException(e.InnerException); return null; }
            return Coroutine.Start(this, routine, methodName);
        }
        public void StopCoroutine(string methodName)
        {
            foreach (var c in m_Coroutines.ToArray()) if (c.m_MethodName == methodName) c.Stop();
        }
        public void StopAllCoroutines()
        {
            foreach (var c in m_Coroutines.ToArray()) c.Stop();
        }
    }

    // Finds message methods by name on a component type (public or private, walking base classes), cached per type.
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), (MethodInfo m, Type param)[]> s_Cache = new Dictionary<(Type, string), (MethodInfo, Type)[]>();

        static (MethodInfo m, Type param)[] Candidates(Type type, string name)
        {
            if (s_Cache.TryGetValue((type, name), out var found)) return found;
            var list = new List<(MethodInfo m, Type param)>();
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var ps = m.GetParameters();
                    Type param = ps.Length == 1 ? ps[0].ParameterType : null;
                    if (m.Name == name && !m.IsGenericMethodDefinition && ps.Length <= 1
                        && !list.Exists(x => x.param == param || x.m.GetBaseDefinition() == m.GetBaseDefinition()))
                        list.Add((m, param));
                }
            return s_Cache[(type, name)] = list.ToArray();
        }

        // The overload that fits: with no argument the parameterless one; with an argument the one taking it, else the parameterless one.
        internal static MethodInfo Find(Type type, string name, object arg, bool hasArg) => Pick(Candidates(type, name), arg, hasArg).m;

        static (MethodInfo m, Type param) Pick((MethodInfo m, Type param)[] candidates, object arg, bool hasArg)
        {
            (MethodInfo m, Type param) none = default, one = default;
            foreach (var c in candidates)
            {
                // Lifecycle calls pass no argument, so an Awake or Update declared only with one
                // parameter is silently never called here; Unity reports such a method as a script
                // error instead.
                if (c.param == null) { if (none.m == null) none = c; continue; }
                bool fits = hasArg && (arg == null ? !c.param.IsValueType || Nullable.GetUnderlyingType(c.param) != null : c.param.IsInstanceOfType(arg));
                if (fits && one.m == null) one = c;
            }
            return one.m != null ? one : none;
        }

        internal static void Invoke(Component target, string name, object arg, bool hasArg)
        {
            var c = Pick(Candidates(target.GetType(), name), arg, hasArg);
            if (c.m == null) return;
            try
            {
                var result = c.m.Invoke(target, c.param == null ? null : new[] { arg });
                // A message returning IEnumerator is run as a coroutine whatever its name, so an
                // IEnumerator Update would start a new coroutine every frame; Unity allows this
                // for messages such as Start but reports an Update coroutine as a script error.
                if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { LogException(e.InnerException); }
        }

        internal static void Send(GameObject go, string name, object arg, bool hasArg)
        {
            if (Object.IsNull(go) || !go.m_Active) return;
            foreach (var c in go.m_Components.ToArray())
                if (c is MonoBehaviour && !c.m_Destroyed) Invoke(c, name, arg, hasArg);
        }

        internal static void LogException(Exception e)
        {
            Debug.LogError(e.GetType().FullName + ": " + e.Message + "\n" + e.StackTrace);
        }
    }
}
