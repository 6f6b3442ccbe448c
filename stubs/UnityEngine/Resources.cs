// Stand-in for UnityEngine's Resources: prefabs are plain text files under <dataPath>/Resources (see PrefabLoader).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public sealed class Resources
    {
        static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();

        // <dataPath>/Resources/<path>.prefab, its root object named like the file; loaded once.
        public static Object Load(string path)
        {
            if (s_Loaded.TryGetValue(path, out var cached) && cached != null) return cached;
            // Only .prefab text files are found here; Unity's Load finds any asset type under a
            // Resources folder.
            string file = Path.Combine(Application.dataPath ?? "", "Resources", path + ".prefab");
            if (!File.Exists(file)) return null;
            string name = Path.GetFileName(path);
            var roots = PrefabLoader.Parse(File.ReadAllText(file), file, null);
            var root = roots.FirstOrDefault(r => r.name == name) ?? roots.FirstOrDefault();
            s_Loaded[path] = root;
            return root;
        }

        public static Object[] FindObjectsOfTypeAll(Type type) => Object.AllLive().Where(type.IsInstanceOfType).ToArray();

        internal static void Forget() => s_Loaded.Clear();
    }
}
