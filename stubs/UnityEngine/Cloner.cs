// Stand-in for Unity's serializer as far as components need it: serialized fields, their defaults, and Instantiate's copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }

    internal static class Cloner
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> s_Serialized = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, FieldInfo[]> s_EngineFields = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly s_Engine = typeof(Object).Assembly;

        internal static Component Create(Type type)
        {
            if (type == typeof(Transform)) throw new ArgumentException("A GameObject has exactly one Transform.");
            return (Component)Activator.CreateInstance(type, true);
        }

        static bool IsEngineType(Type t) => t.Assembly == s_Engine;

        // Unity serializes public (or [SerializeField]) instance fields of serializable types.
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (s_Serialized.TryGetValue(type, out var fs)) return fs;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Declared))
                    if (!f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType))
                        list.Add(f);
            return s_Serialized[type] = list.ToArray();
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && !IsList(t.GetElementType()) && IsSerializable(t.GetElementType());
            if (IsList(t)) return IsSerializable(t.GetGenericArguments()[0]);
            if (IsEngineType(t)) return t.IsValueType;
            return IsPlainSerializable(t);
        }
        static bool IsPlainSerializable(Type t) =>
            t.IsSerializable && !t.IsAbstract && !t.IsGenericType && !t.IsInterface && t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t);
        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        // Null strings become "", null arrays and lists empty, null [Serializable] class fields a new instance.
        internal static void ApplyDefaults(object obj) => ApplyDefaults(obj, 0);
        static void ApplyDefaults(object obj, int depth)
        {
            // Classes nested deeper than depth 7 get no defaults here, while Unity's serializer
            // goes down to a depth limit of 10.
            if (depth > 7 || obj is Object o && IsEngineType(o.GetType())) return;
            foreach (var f in SerializedFields(obj.GetType()))
            {
                Type t = f.FieldType;
                object v = f.GetValue(obj);
                if (v == null)
                {
                    if (t == typeof(string)) f.SetValue(obj, "");
                    else if (t.IsArray) f.SetValue(obj, Array.CreateInstance(t.GetElementType(), 0));
                    else if (IsList(t)) f.SetValue(obj, Activator.CreateInstance(t));
                    else if (!typeof(Object).IsAssignableFrom(t) && IsPlainSerializable(t) && !t.IsValueType && t.GetConstructor(Type.EmptyTypes) != null)
                    {
                        v = Activator.CreateInstance(t, true);
                        ApplyDefaults(v, depth + 1);
                        f.SetValue(obj, v);
                    }
                }
                else if (!(v is Object) && !t.IsValueType && IsPlainSerializable(t)) ApplyDefaults(v, depth + 1);
            }
        }

        internal static GameObject CloneHierarchy(GameObject src, Dictionary<Object, Object> map, Vector3? position, Quaternion? rotation)
        {
            var pairs = new List<KeyValuePair<Component, Component>>();
            var created = new List<GameObject>();
            GameObject root = CloneObject(src, null, map, pairs, created);
            root.name = src.name + "(Clone)";
            Func<object, object> refs = o => o is Object u && map.TryGetValue(u, out var m) ? m : o;
            foreach (var p in pairs)
            {
                if (IsEngineType(p.Key.GetType())) p.Key.CopyTo(p.Value, refs);
                else foreach (var f in SerializedFields(p.Key.GetType())) f.SetValue(p.Value, CopyValue(f.GetValue(p.Key), refs, 0));
                if (p.Key is Behaviour b) ((Behaviour)p.Value).m_Enabled = b.m_Enabled;
            }
            if (position.HasValue) root.transform.position = position.Value;
            if (rotation.HasValue) root.transform.rotation = rotation.Value;
            foreach (var go in created)
                if (go.m_Active && !go.m_Destroyed)
                    foreach (var c in go.m_Components.ToArray()) if (!c.m_Destroyed && go.m_Active) c.Activated();
            return root;
        }

        static GameObject CloneObject(GameObject src, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs, List<GameObject> created)
        {
            var go = new GameObject(src.name) { layer = src.layer, tag = src.tag };
            go.m_Active = src.m_Active;
            created.Add(go);
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.SetParentLocal(parent);
            src.transform.CopyTo(go.transform, null);
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var d = Create(c.GetType());
                go.Attach(d);
                map[c] = d;
                pairs.Add(new KeyValuePair<Component, Component>(c, d));
            }
            foreach (Transform child in src.transform.ChildrenSnapshot())
                if (!child.m_Destroyed) CloneObject(child.gameObject, go.transform, map, pairs, created);
            return go;
        }

        // A serialized value as Unity's copy makes it: Object references re-pointed, arrays, lists and [Serializable] classes copied.
        static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        internal static object CopyValue(object v, Func<object, object> refs, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object _: return refs(v);
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), refs, depth + 1), i);
                    return arr;
            }
            Type t = v.GetType();
            if (t.IsValueType) return v;
            if (IsList(t))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) list.Add(CopyValue(e, refs, depth + 1));
                return list;
            }
            if (depth > 7 || !IsPlainSerializable(t)) return v;
            // A class with no parameterless constructor starts as a shallow copy of the original (its unserialized fields kept).
            var copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : s_MemberwiseClone.Invoke(v, null);
            foreach (var f in SerializedFields(t)) f.SetValue(copy, CopyValue(f.GetValue(v), refs, depth + 1));
            return copy;
        }

        // Engine components: every field below Component/Behaviour, with references, arrays and lists handled as above.
        internal static void CopyEngineFields(Component src, Component dst, Func<object, object> refs)
        {
            var type = src.GetType();
            if (!s_EngineFields.TryGetValue(type, out var fs))
            {
                var list = new List<FieldInfo>();
                for (var t = type; t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (var f in t.GetFields(Declared)) if (!f.IsInitOnly && !f.IsLiteral) list.Add(f);
                s_EngineFields[type] = fs = list.ToArray();
            }
            foreach (var f in fs)
            {
                object v = f.GetValue(src);
                f.SetValue(dst, v is Object || v is Array || v != null && IsList(v.GetType()) ? CopyValue(v, refs, 0) : v);
            }
        }
    }
}
