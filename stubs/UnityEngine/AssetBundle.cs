// Stand-in for UnityEngine's AssetBundle: a bundle is a plain text prefab file holding several root objects (see PrefabLoader).
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        readonly List<GameObject> m_Roots;
        readonly List<Object> m_Owned;

        AssetBundle(List<GameObject> roots, List<Object> owned) { m_Roots = roots; m_Owned = owned; }

        public static AssetBundleCreateRequest CreateFromMemory(byte[] binary)
        {
            var owned = new List<Object>();
            var roots = PrefabLoader.Parse(Encoding.UTF8.GetString(binary), "asset bundle", owned);
            return new AssetBundleCreateRequest(new AssetBundle(roots, owned));
        }

        public Object mainAsset => m_Roots.Count > 0 ? m_Roots[0] : null;
        /// <summary>
        /// Only root objects are searched, by exact name, while Unity can load any asset in the
        /// bundle by name.
        /// </summary>
        public Object Load(string name) => m_Roots.Find(r => r.name == name);
        public Object[] LoadAll() => m_Roots.ToArray();
        public bool Contains(string name) => m_Roots.Exists(r => r.name == name);

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (var r in m_Roots) r.DestroyNow();
                foreach (var o in m_Owned) o.m_Destroyed = true;
            }
            m_Destroyed = true;
        }
    }

    public sealed class AssetBundleCreateRequest : AsyncOperation
    {
        // Done from the next frame on: Unity creates bundles asynchronously.
        internal AssetBundleCreateRequest(AssetBundle bundle) { assetBundle = bundle; m_ReadyFrame = Time.frameCount + 1; }
        public AssetBundle assetBundle { get; }
    }
}
