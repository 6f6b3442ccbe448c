/*
 * Holds an inspector-editable tree of bundle entries, each a GameObject with two flags and nested
 * child entries, labelled by object name or "Element" when empty.
 */
using UnityEngine;

public class AssetBundler : MonoBehaviour {
    public BundlerData[] bundleData = new BundlerData[0];

    [System.Serializable]
    public class BundlerData {
        public GameObject BundleData;
        public bool CompleteAssets;
        public bool IgnoreTree;
        public BundlerData[] SubBundlers = new BundlerData[0];

        public override string ToString() {
            if (BundleData == null)
                return "Element";

            return BundleData.name;
        }
    }
}
