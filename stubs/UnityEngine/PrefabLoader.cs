// Reads the plain text prefab / asset-bundle format that stands in for Unity's serialized prefabs.
// One object a line ('#' line = comment, blank lines ignored):
//   <path> [#Tag] [@Layer] [!] [pos=x,y,z] [lpos=x,y,z] [rot=ex,ey,ez] [scale=x,y,z] ; <Component> field=value ... ; <Component> ...
// path "Root/Child" (parents first; quote names with spaces: "UI Camera/Panel"); ! = inactive; pos is world, lpos local,
// rot local Euler angles. Component types are found by name in every loaded assembly; "Transform" is the object's own.
// field = a field (any visibility) or settable property. Values: numbers, true/false, "strings", enum names (A|B),
// comma lists for Vector2/3, Color (r,g,b[,a]), Rect (x,y,w,h), Quaternion (Euler x,y,z), Bounds (cx,cy,cz,sx,sy,sz); null;
// &Path = that object of this file (&#Tag: the live scene object with that tag), its Transform, or its component of the
// field's type; [v1 v2] = array or List<T>; {field=value ...} = an inline [Serializable] instance;
// clip:Name:seconds = silent AudioClip; tex:Name:w:h = blank Texture2D; mat:Name = Material; anim:Name:seconds =
// AnimationClip. Other fields keep the serializer defaults.
// Objects read are assets: outside the scene, never messaged, until Instantiate clones them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    internal static class PrefabLoader
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

        sealed class Context
        {
            public string Source;
            public int Line;
            public readonly Dictionary<string, GameObject> Objects = new Dictionary<string, GameObject>();
            public List<Object> Owned;
            public void Warn(string msg) => Debug.LogWarning(Source + ":" + Line + ": " + msg);
        }

        // Returns the root objects in file order; placeholder assets made for values are added to owned (if given).
        internal static List<GameObject> Parse(string text, string source, List<Object> owned)
        {
            var ctx = new Context { Source = source, Owned = owned ?? new List<Object>() };
            var roots = new List<GameObject>();
            var assignments = new List<(Component comp, List<string> fields, int line)>();
            var lines = text.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                ctx.Line = i + 1;
                if (line.Length == 0 || line[0] == '#') continue;
                var segments = Split(line, ';');
                var header = Split(segments[0], ' ');
                if (header.Count == 0) continue;
                string path = Unquote(header[0]);
                int slash = path.LastIndexOf('/');
                GameObject parent = null;
                if (slash >= 0 && !ctx.Objects.TryGetValue(path.Substring(0, slash), out parent))
                {
                    ctx.Warn("parent of '" + path + "' not defined above");
                    continue;
                }
                var go = new GameObject(path.Substring(slash + 1), true);
                ctx.Owned.Add(go);
                ctx.Objects[path] = go;
                if (parent == null) roots.Add(go); else go.transform.SetParentLocal(parent.transform);
                foreach (var tok in header.Skip(1))
                {
                    if (tok == "!") go.m_Active = false;
                    else if (tok.StartsWith("#")) go.tag = Unquote(tok.Substring(1));
                    else if (tok.StartsWith("@")) go.layer = int.TryParse(tok.Substring(1), out int l) ? l : LayerMask.NameToLayer(Unquote(tok.Substring(1)));
                    else if (tok.StartsWith("pos=")) go.transform.position = (Vector3)Convert(tok.Substring(4), typeof(Vector3), ctx);
                    else if (tok.StartsWith("lpos=")) go.transform.localPosition = (Vector3)Convert(tok.Substring(5), typeof(Vector3), ctx);
                    else if (tok.StartsWith("rot=")) go.transform.localRotation = (Quaternion)Convert(tok.Substring(4), typeof(Quaternion), ctx);
                    else if (tok.StartsWith("scale=")) go.transform.localScale = (Vector3)Convert(tok.Substring(6), typeof(Vector3), ctx);
                    else ctx.Warn("unknown object setting '" + tok + "'");
                }
                foreach (var seg in segments.Skip(1))
                {
                    var toks = Split(seg, ' ');
                    if (toks.Count == 0) continue;
                    Type type = ResolveType(toks[0]);
                    if (type == null) { ctx.Warn("unknown component type '" + toks[0] + "'"); continue; }
                    Component comp = type == typeof(Transform) ? go.transform : go.AddComponent(type);
                    assignments.Add((comp, toks.Skip(1).ToList(), ctx.Line));
                }
            }
            foreach (var (comp, fields, line) in assignments)
            {
                ctx.Line = line;
                foreach (var f in fields) Assign(comp, f, ctx);
            }
            return roots;
        }

        static void Assign(object target, string pair, Context ctx)
        {
            int eq = pair.IndexOf('=');
            if (eq <= 0) { ctx.Warn("expected field=value, got '" + pair + "'"); return; }
            string name = pair.Substring(0, eq), raw = pair.Substring(eq + 1);
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                // Instance fields of any visibility are set here, and a property name also reaches
                // that auto-property's backing field; Unity's serializer fills only public or
                // [SerializeField] fields.
                var f = t.GetField(name, All | BindingFlags.DeclaredOnly) ?? t.GetField("<" + name + ">k__BackingField", All | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, Convert(raw, f.FieldType, ctx)); return; }
                // Unity never serializes properties; here any writable property may be set, so its
                // setter code runs while the file is read.
                var p = t.GetProperty(name, All | BindingFlags.DeclaredOnly);
                if (p != null && p.CanWrite) { p.SetValue(target, Convert(raw, p.PropertyType, ctx)); return; }
            }
            ctx.Warn(target.GetType().Name + " has no field '" + name + "'");
        }

        static object Convert(string raw, Type type, Context ctx)
        {
            try { return ConvertValue(raw, type, ctx); }
            catch (Exception e) when (!(e is OutOfMemoryException))
            {
                ctx.Warn("cannot read '" + raw + "' as " + type.Name + ": " + e.Message);
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
        }

        static object ConvertValue(string raw, Type type, Context ctx)
        {
            if (raw == "null") return null;
            if (raw.StartsWith("&")) return Reference(Unquote(raw.Substring(1)), type, ctx);
            if (raw.StartsWith("["))
            {
                bool isList = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
                Type elem = type.IsArray ? type.GetElementType() : isList ? type.GetGenericArguments()[0] : throw new FormatException("not an array or list");
                var items = Split(raw.Substring(1, raw.Length - 2), ' ').Select(s => Convert(s, elem, ctx)).ToList();
                if (isList) { var list = (IList)Activator.CreateInstance(type); foreach (var it in items) list.Add(it); return list; }
                var arr = Array.CreateInstance(elem, items.Count);
                for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                return arr;
            }
            if (raw.StartsWith("{"))
            {
                object inst = Activator.CreateInstance(type, true);
                Cloner.ApplyDefaults(inst);
                foreach (var pair in Split(raw.Substring(1, raw.Length - 2), ' ')) Assign(inst, pair, ctx);
                return inst;
            }
            var parts = raw.Split(':');
            Object asset = null;
            if (parts[0] == "clip" && parts.Length == 3) asset = new AudioClip(parts[1], Float(parts[2]), 44100);
            else if (parts[0] == "anim" && parts.Length == 3) asset = new AnimationClip(parts[1], Float(parts[2]));
            else if (parts[0] == "tex" && parts.Length == 4) asset = new Texture2D(int.Parse(parts[2]), int.Parse(parts[3]), TextureFormat.ARGB32, false) { name = parts[1] };
            else if (parts[0] == "mat" && parts.Length == 2) asset = new Material((Shader)null) { name = parts[1] };
            if (asset != null) { ctx.Owned.Add(asset); return asset; }

            if (type == typeof(string)) return Unquote(raw);
            // Unity does not serialize fields typed object; here such a field gets a string, a
            // bool or a double taken from the value.
            if (type == typeof(object)) return raw.StartsWith("\"") ? Unquote(raw) : raw == "true" || raw == "false" ? bool.Parse(raw) : (object)double.Parse(raw, CultureInfo.InvariantCulture);
            if (type.IsEnum)
            {
                long bits = 0;
                foreach (var s in raw.Split('|')) bits |= System.Convert.ToInt64(Enum.Parse(type, s.Trim()));
                return Enum.ToObject(type, bits);
            }
            if (type == typeof(bool)) return bool.Parse(raw);
            if (type.IsPrimitive) return System.Convert.ChangeType(raw, type, CultureInfo.InvariantCulture);
            float[] n = raw.Split(',').Select(Float).ToArray();
            float At(int i, float dflt) => i < n.Length ? n[i] : dflt;
            if (type == typeof(Vector2)) return new Vector2(n[0], n[1]);
            if (type == typeof(Vector3)) return new Vector3(n[0], n[1], At(2, 0));
            if (type == typeof(Color)) return new Color(n[0], n[1], n[2], At(3, 1));
            if (type == typeof(Rect)) return new Rect(n[0], n[1], n[2], n[3]);
            if (type == typeof(Quaternion)) return Quaternion.Euler(n[0], n[1], n[2]);
            if (type == typeof(Bounds)) return new Bounds(new Vector3(n[0], n[1], n[2]), new Vector3(n[3], n[4], n[5]));
            if (type == typeof(LayerMask)) return (LayerMask)(int)n[0];
            throw new FormatException("no reader for this type");
        }

        static object Reference(string path, Type type, Context ctx)
        {
            GameObject go = path.StartsWith("#") ? GameObject.FindWithTag(path.Substring(1)) : ctx.Objects.TryGetValue(path, out var o) ? o : null;
            if (go == null) throw new FormatException("no object '" + path + "' in this file or the scene");
            if (type.IsAssignableFrom(typeof(GameObject))) return go;
            if (typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type) ?? throw new FormatException("'" + path + "' has no " + type.Name);
            throw new FormatException("a reference can't go in a " + type.Name);
        }

        static float Float(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        internal static Type ResolveType(string name)
        {
            if (s_Types.TryGetValue(name, out var found)) return found;
            // The first component type whose full or short name matches, across all loaded
            // assemblies, is used; Unity binds a component to its script asset, so two types
            // sharing a short name can resolve differently here.
            Type Search() => AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .FirstOrDefault(t => (t.FullName == name || t.Name == name) && typeof(Component).IsAssignableFrom(t));
            var type = Search();
            if (type == null && Assembly.GetEntryAssembly() is Assembly entry)
            {
                foreach (var r in entry.GetReferencedAssemblies()) try { Assembly.Load(r); } catch (Exception) { }
                type = Search();
            }
            if (type != null) s_Types[name] = type;
            return type;
        }

        static string Unquote(string s)
        {
            if (!s.Contains('"')) return s;
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '"') continue;
                if (s[i] == '\\' && i + 1 < s.Length) { char c = s[++i]; sb.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c); }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }

        // Splits at sep (a space means any whitespace) outside quotes, [..] and {..}; drops empty pieces.
        static List<string> Split(string s, char sep)
        {
            var result = new List<string>();
            var cur = new StringBuilder();
            int depth = 0;
            bool quoted = false;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (quoted)
                {
                    cur.Append(c);
                    if (c == '\\' && i + 1 < s.Length) cur.Append(s[++i]);
                    else if (c == '"') quoted = false;
                    continue;
                }
                if (c == '"') quoted = true;
                else if (c == '[' || c == '{') depth++;
                else if (c == ']' || c == '}') depth--;
                else if (depth == 0 && (sep == ' ' ? char.IsWhiteSpace(c) : c == sep))
                {
                    if (cur.ToString().Trim().Length > 0) result.Add(cur.ToString().Trim());
                    cur.Clear();
                    continue;
                }
                cur.Append(c);
            }
            if (cur.ToString().Trim().Length > 0) result.Add(cur.ToString().Trim());
            return result;
        }
    }
}
