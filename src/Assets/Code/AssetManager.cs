/*
 * Loads Unity asset bundles from the bundle data folder and serves prefabs and single assets from
 * them. At startup, LoadAssets builds a list of bundle files from a BundlesList file plus any
 * unlisted files in the folder, then reorders and filters it using ApplicationSettings. It loads
 * each bundle through ELoadBundle, which hands its result back in the shared newAssetBundle field,
 * with bBundleLoading allowing only one load at a time. Bundles named with "_NoLoad_" are only
 * recorded at startup and are fetched later through LoadAsset or LoadBundle, which run ELoadAsset
 * and count pending loads. The GameObject is switched on while any coroutine runs and off once
 * startup and pending loads have both ended.
 */
using System.Collections;
using UnityEngine;
using System.IO;
using System.Collections.Generic;

public class AssetManager : MonoBehaviour
{
	/// <summary>
	/// Called with the loaded asset, or with null when the load failed or only a whole bundle was
	/// requested.
	/// </summary>
	public delegate void OnLoadedCallback(Object asset);

	static private string kAssetBundleBase = "/Data/Bundles/";
	/// <summary>
	/// Folder handed to ResourceUtils for the bundle list, the directory scan, the byte reads and
	/// the versioned write path.
	/// </summary>
	static private string kAssetBundlePath = "/Data/Bundles/";

	/// <summary>
	/// Hand-off slot: ELoadBundle writes its result here and the caller reads and clears it after
	/// the yield; this only works because bBundleLoading keeps loads from overlapping.
	/// </summary>
	private AssetBundle newAssetBundle;
	/// <summary>
	/// Set by any ELoadBundle failure; ELoadAsset clears it before each on-demand load, so it
	/// reflects the most recent load.
	/// </summary>
	private bool bAssetLoadError = false;
	private bool bAssetsLoaded = false;
	/// <summary>
	/// Main GameObjects of bundles loaded in full; FindPrefab searches these by name.
	/// </summary>
	private	List<GameObject> assetGOs = new List<GameObject>();
    private float fPercentLoaded = 0.0f;
	private float fBundlePercentLoaded = 0.0f;
	/// <summary>
	/// On-demand loads started by ELoadAsset that have not yet reached OnLoadComplete.
	/// </summary>
	private int pendingLoadCount = 0;
	private bool bBundleLoading = false;
	/// <summary>
	/// True while the startup LoadAssets coroutine runs; it stops OnLoadComplete from deactivating
	/// the object under it.
	/// </summary>
	private bool bLoadingAssets = false;

	/// <summary>
	/// Holds only bundles loaded on demand through ELoadAsset; startup bundles are not added here.
	/// </summary>
	private List<AssetBundle> loadedBundles = new List<AssetBundle>();
	/// <summary>
	/// Maps a no-load key such as "Hero.Sword" to the file path of that bundle.
	/// </summary>
	private Dictionary<string, string> noLoadBundlePaths = new Dictionary<string, string>();
	/// <summary>
	/// Lookup name of each entry in loadedBundles: its no-load key, its main asset name, or the
	/// requested bundle name.
	/// </summary>
	private Dictionary<AssetBundle, string> bundleNameMap = new Dictionary<AssetBundle, string>();
	private List<string> knownBundles = new List<string>();
	private string currentLoadingBundle = string.Empty;
	static private string kBundleSuffix = ".bytes";

	public static AssetManager Instance {get; private set;}

	/// <summary>
	/// Prefix shared by every no-load key of one bundle, e.g. "Hero" gives "Hero." and the key
	/// "Hero.Sword"; IndexBundle and FindLoadedNoLoadBundle match on it with StartsWith.
	/// </summary>
	private string MakeNoLoadTag(string bundleName)
	{
		return bundleName + ".";
	}

	private string MakeNoLoadKey(string bundleName, string assetName)
	{
		return MakeNoLoadTag(bundleName) + assetName;
	}

	void Awake()
	{
		// If several instances wake, the last one becomes Instance.
		Instance = this;
	}

	public void StartLoadingAssetBundles()
	{
		// Unity cannot start a coroutine on an inactive GameObject, so the object is activated
		// first.
		if (gameObject.active == false)
		{
			gameObject.active = true;
		}
		bLoadingAssets = true;
		StartCoroutine(LoadAssets());
	}

	public string CurrentLoadingBundle()
	{
		return currentLoadingBundle;
	}

    public float GetPercentLoaded()
    {
        return fPercentLoaded;
    }

	public float GetBundlePercentLoaded()
	{
		return fBundlePercentLoaded;
	}

	/// <summary>
	/// False while on-demand loads pend; otherwise true once the startup pass ends or any load has
	/// set the error flag, even if the startup pass is still running.
	/// </summary>
	public bool FinishedLoading()
	{
		if (AreLoadsPending()) { return false; }
		return bAssetsLoaded || bAssetLoadError;
	}

	public bool AssetsLoadingError()
	{
		return bAssetLoadError;
	}

	public bool AssetsProccessingFinished()
	{
		return bAssetsLoaded;
	}

	IEnumerator LoadAssets()
	{	
		string[] bundleNames = null;
		int nBundleCount = 0;
		
		//Check for bundle list
		MTools.MBinaryReader reader = ResourceUtils.GetVersionedFileStream("BundlesList", kAssetBundlePath, null);
		if (reader != null)
		{
			// The list file is an int count followed by that many strings; if reading throws, the
			// error is logged and the partly filled array is kept.
			try
			{
				//Get the size of the string array
				int nLength = reader.ReadInt();
				//Create a string array of that many objects
				bundleNames = new string[nLength];
				
				//Fill the array
				Debug.Log("Loading " + nLength + " bundles");
				int nItter = 0;
				while (nItter < nLength)
				{
					string sBundle = reader.ReadCharArrayAsString();
					Debug.Log("Adding: " + sBundle);
					// ".bytes" is appended so listed names match the file names found in the
					// folder.
					bundleNames[nItter] = sBundle + ".bytes";
					++nItter;
				}
				reader.Close();
				reader = null;
			}
			catch (System.Exception e)
			{
				Debug.Log("AssetManager: Failed to finish loading bundlelist: " + e.Message);
			}
		}

		//Check for dynamic loads
		if (bundleNames == null)
		{
			//Load all if no list
			Debug.Log("AssetManager: No asset list found, loading dynamics");
			// With no list, every path from the directory scan is loaded in the scan's order.
			bundleNames = ResourceUtils.GetActiveAssetDirectory(kAssetBundlePath);

			if (bundleNames != null)
			{
				nBundleCount = bundleNames.Length;
			}
		}
		else 
		{
			//Look for dynamic build bundles

			nBundleCount = bundleNames.Length;

			string[] folderArray = ResourceUtils.GetActiveAssetDirectory(kAssetBundlePath);

			if (folderArray != null)
			{
				// Listed names go in first, keeping list order, then each folder file whose file
				// name is not already listed, e.g. list "Hero" and folder files Hero.bytes and
				// Extra.bytes give [Hero.bytes, Extra.bytes].
				MTools.MArray tempLoadArray = new MTools.MArray(nBundleCount);

				//Pre-add bundles on list
				{
					int nItter = 0;

					while (nItter < nBundleCount)
					{
						tempLoadArray.addObject(bundleNames[nItter]);
						++nItter;
					}
				}

				//Check each file in folder
				int nCount = folderArray.Length;

				{
					int nItter = 0;

					while (nItter < nCount)
					{
						string tempFileName = Path.GetFileName(folderArray[nItter]);
						bool bFound = false;

						//Check for proccessed object
						int nTestItter = 0;
						while (nTestItter < nBundleCount)
						{
							if (tempFileName == bundleNames[nTestItter])
							{
								bFound = true;
								break;
							}
							++nTestItter;
						}

						//Only add unknown objects to list
						if (!bFound)
						{
							tempLoadArray.addObject(tempFileName);
						}

						++nItter;
					}
				}

				//Recreate to array
				nCount = tempLoadArray.count();
				bundleNames = new string[nCount];

				{
					int nItter = 0;

					while (nItter < nCount)
					{
						bundleNames[nItter] = (string)tempLoadArray.objectAtIndex(nItter);
						++nItter;
					}
				}
				nBundleCount = nCount;

				tempLoadArray.clear();
				tempLoadArray = null;
			}
			else
			{
				Debug.Log("AssetManager: No dynamic assets found");
			}
		}

		// Only logged; the load loop below then runs zero times.
		if (bundleNames == null || bundleNames.Length == 0)
		{
			Debug.Log("AssetManager: No Assets available to load");
		}
		
		//Check for loadorder
		MTools.MArray loadOrder = ApplicationSettings.Instance.LoadOrder();
		MTools.MArray excludeBundles = ApplicationSettings.Instance.ExcludeBundles();
		List<string> missingBundles = new List<string>();
		
		//Pre-sort
		int nLoadCount = loadOrder.count();
		// The exclude list is only applied when a load order exists.
		int nExcludeCount = excludeBundles.count();

		// An empty load order keeps the list or folder order as it is.
		if (nLoadCount != 0)
		{
			string[] proccessedNames = new string[nBundleCount];
			string[] tempBundleNames = new string[nBundleCount];
			int nProccessedNameCount = 0;

			//Create names & exclude
			int nItter = 0;

			//Collect names, and remove excludes from loading
			nItter = 0;

			// Each exclude entry is matched against the trimmed file name with a ".assetBundle" or
			// ".bytes" suffix and is removed from the returned array once matched, so one entry
			// drops one file.
			while (nItter < nBundleCount)
			{
				string procName = Path.GetFileName(bundleNames[nItter]).Trim();
				bool bSkip = false;

				//Check exclude list
				int nPItter = 0;

				while (nPItter < nExcludeCount)
				{
					string testStr = (string)excludeBundles.objectAtIndex(nPItter);
					string cmp1 = testStr + ".assetBundle";
					testStr += ".bytes";

					if (procName == cmp1 || procName == testStr)
					{
						excludeBundles.removeObjectAtIndex(nPItter);
						--nExcludeCount;
						
						bSkip = true;
						
						break;
					}

					++nPItter;
				}

				if (bSkip == false)
				{
					proccessedNames[nProccessedNameCount] = procName;
					// The original path is kept for loading, while the trimmed file name is used
					// only for matching.
					tempBundleNames[nProccessedNameCount] = bundleNames[nItter];
					++nProccessedNameCount;
				}

				++nItter;
			}

			//Transition to new array
			string[] newBundleArray = new string[nBundleCount];
			int nNewBundleCount = 0;

			nItter = 0;
			// For each load-order entry, the first unclaimed matching bundle moves to
			// newBundleArray and its slot is nulled so it cannot be taken twice.
			while (nItter < nLoadCount)
			{
				string cmp = ((string)loadOrder.objectAtIndex(nItter)).Trim();
				string cmp1 = cmp + ".assetBundle";
				cmp += ".bytes";

				int nBundleItter = 0;
				while (nBundleItter < nProccessedNameCount)
				{
					if (cmp == proccessedNames[nBundleItter] || cmp1 == proccessedNames[nBundleItter])
					{
						newBundleArray[nNewBundleCount] = tempBundleNames[nBundleItter];
						proccessedNames[nBundleItter] = null;
						tempBundleNames[nBundleItter] = null;
						++nNewBundleCount;

						break;
					}
					
					++nBundleItter;
				}

				++nItter;
			}

			//Fail safe (leaked)
			nItter = 0;

			// Bundles not named in the load order follow in their earlier order, e.g. order [B, A]
			// over [A, C, B] gives [B, A, C].
			while (nItter < nProccessedNameCount)
			{
				if (proccessedNames[nItter] != null)
				{
					missingBundles.Add(tempBundleNames[nItter]);
				}

				++nItter;
			}

			//Resize array to new values
			bundleNames = new string[nNewBundleCount + missingBundles.Count];

			nItter = 0;

			while (nItter < nNewBundleCount)
			{
				bundleNames[nItter] = newBundleArray[nItter].Trim();
				++nItter;
			}

			//Add others
			int adjustItter = nNewBundleCount;
			nItter = 0;

			while (nItter < missingBundles.Count)
			{
				bundleNames[adjustItter++] = missingBundles[nItter].Trim();
				++nItter;
			}
		}
		
		int curAssetBundles = 0;
		int numAssetBundles = 0;

		if (bundleNames != null)
		{
			numAssetBundles = bundleNames.Length;
		}

		// One WaitForSeconds object is reused for every yield in the loop.
		WaitForSeconds blipSecReturn = new WaitForSeconds(0.01f);
		for(int assetBundlesItter = 0; assetBundlesItter < numAssetBundles ; ++assetBundlesItter)
		{
			//Check for non bundles list so we wont break
			string bundlePath = bundleNames[assetBundlesItter];
			// Files that are not bundles are counted as processed and skipped.
			if (!(bundlePath.EndsWith(".assetBundle") || bundlePath.EndsWith(".bytes")))
			{
				++curAssetBundles;
				continue;
			}

			// Recorded without extension for every bundle file, no-load ones included.
			currentLoadingBundle = System.IO.Path.GetFileNameWithoutExtension(bundlePath);
			knownBundles.Add(currentLoadingBundle);

			// No-load bundles are not opened here; "Hero_NoLoad_Sword.bytes" only stores key
			// "Hero.Sword" with its path for a later ELoadAsset.
			if (bundlePath.Contains("_NoLoad_"))
			{
				string prefabName = null, assetName = null;
				AssetNamesFromPath(bundlePath, ref prefabName, ref assetName);

				if (prefabName != null && assetName != null)
				{
					noLoadBundlePaths[MakeNoLoadKey(prefabName, assetName)] = bundlePath;
				}

				++curAssetBundles;

				yield return blipSecReturn;
				continue;
			}

			// Waits until any on-demand ELoadAsset has released the loader.
			while (bBundleLoading)
			{
				yield return null;
			}
			bBundleLoading = true;
			newAssetBundle = null;
			yield return StartCoroutine(ELoadBundle(bundlePath));

			AssetBundle assetBundle = newAssetBundle;
			newAssetBundle = null;
			bBundleLoading = false;

			// A failed bundle is skipped without advancing curAssetBundles or fPercentLoaded.
			if (assetBundle == null)
			{
				continue;
			}

			//Get base to see how to load the asset
			GameObject mainAsset = assetBundle.mainAsset as GameObject;

			//If base exists, add to asset managed pool
			if (mainAsset != null)
			{
				// A main asset without an AssetBundleBase is treated as a normal bundle.
				AssetBundleBase.BundleType bundleType = AssetBundleBase.BundleType.eNormal;
				AssetBundleBase bundleBase = mainAsset.GetComponent<AssetBundleBase>();

				if (bundleBase != null)
				{
					bundleType = bundleBase.bundleType;
				}

				if (bundleType == AssetBundleBase.BundleType.eInstantiate)
				{
					//If marked for instantiation, instantiate
					Object inst = Object.Instantiate(mainAsset);
					// Instantiate adds a "(Clone)" suffix to the name, so the original name is
					// restored.
					inst.name = mainAsset.name;
				}
				else if (bundleType == AssetBundleBase.BundleType.eHotSwap)
				{
					// Hot-swap bundles are released right away with everything loaded from them;
					// they can be loaded again later through LoadBundle or LoadAsset.
					assetBundle.Unload(true);
				}
				else
				{
					//Default load with no other condition
					assetBundle.LoadAll();
					// Only the main asset becomes findable through FindPrefab; the bundle stays
					// out of loadedBundles, so UnloadBundle by name cannot reach it.
					assetGOs.Add(mainAsset);
				}
			}

			++curAssetBundles;
			fPercentLoaded = (float)curAssetBundles / (float)numAssetBundles;
		}

		bAssetsLoaded = true;
		bLoadingAssets = false;
		// If on-demand loads are still running, the last OnLoadComplete deactivates the object
		// instead.
		if (pendingLoadCount == 0)
		{
			gameObject.active = false;
		}
	}
	
	/// <summary>
	/// Reads the bundle bytes by file name alone and creates the bundle from memory. On every
	/// failure it sets bAssetLoadError and leaves newAssetBundle null. The caller must hold
	/// bBundleLoading.
	/// </summary>
	private IEnumerator ELoadBundle(string bundleName)
	{	
		Debug.Log("AssetManager: Loading: " + bundleName);
		
		byte[] data = ResourceUtils.GetVersionedFileBytes(ResourceUtils.FileNameWithoutPath(bundleName), kAssetBundlePath, null);
		fBundlePercentLoaded = 0.0f;
		// A missing file and an empty file are treated alike.
		if (data == null)
		{
			Debug.Log("AssetManager: Failed to load the data from local directory: " + bundleName);
			bAssetLoadError = true;
			
			yield break;	
		}
		else if (data.Length == 0)
		{
			Debug.Log("AssetManager: Failed to load the data from local directory: " + bundleName);
			bAssetLoadError = true;
			
			yield break;
		}
		Debug.Log("AssetManager: Loaded Into Memory: " + bundleName);
		AssetBundleCreateRequest request = AssetBundle.CreateFromMemory(data);

		if (request == null)
		{
			Debug.Log("AssetManager: Failed generate a request: " + bundleName);
			bAssetLoadError = true;
			
			yield break;
		}
		Debug.Log("AssetManager: Created bundle request: " + bundleName);
	
		while (!request.isDone)
		{
			fBundlePercentLoaded = request.progress;
			
			// Progress is polled every 0.05 s, or once per frame when GameTime.timeScale is zero.
			if (GameTime.timeScale == 0.0f)
			{
				yield return new WaitForEndOfFrame();
			}
			else
			{
				yield return new WaitForSeconds(0.05f);
			}
		}

		fBundlePercentLoaded = 1.0f;
		Debug.Log("AssetManager: Request Finished: " + bundleName);
		AssetBundle tempBundle = request.assetBundle;

		if (tempBundle == null)
		{
			Debug.Log("AssetManager: Failed to load asset bundle: " + bundleName);
			bAssetLoadError = true;
			
			yield break;
		}
		Debug.Log("AssetManager: Bundle Created in Memory: " + bundleName);

		newAssetBundle = tempBundle;
	}

    /// <summary>
    /// Linear scan returning the first exact name match, or null.
    /// </summary>
    public GameObject FindPrefab(string named)
    {
        int nCount = assetGOs.Count;

        for(int nItter = 0 ; nItter < nCount ; ++nItter)
        {
            if (named == assetGOs[nItter].name)
            {
                return assetGOs[nItter];
            }
        }

        return null;
    }

	AssetBundle GetLoadedBundle(string bundleName)
	{
		return GetLoadedBundle(bundleName, null);
	}

	/// <summary>
	/// Searches only loadedBundles, matching the stored name against the bundle name or, when the
	/// asset resolves to a no-load key, against that key.
	/// </summary>
	AssetBundle GetLoadedBundle(string bundleName, string assetName)
	{
		int count = loadedBundles.Count;
		bool isNoLoadAsset = false;
		string noLoadName = GetBundleName(bundleName, assetName, out isNoLoadAsset);
		for (int i = 0; i < count; i ++)
		{
			AssetBundle bundle = loadedBundles[i];
			string name = bundleNameMap[bundle];
			if (name == bundleName)
			{
				return bundle;
			}
			else if (isNoLoadAsset && name == noLoadName)
			{
				Debug.Log("AssetManager: reusing noload: " + name);
				return bundle;
			}
		}
		return null;
	}

	/// <summary>
	/// When the bundle is not loaded, asset names come from the no-load keys, e.g. keys
	/// "Hero.Sword" and "Hero.Shield" give [Sword, Shield]. A loaded bundle yields the non-null
	/// entries of its AssetBundleBase assets. Without either, the list is empty.
	/// </summary>
	public List<string> IndexBundle(string bundleName)
	{
		List<string> names = new List<string>();
		AssetBundle bundle = GetLoadedBundle(bundleName);
		if(bundle == null)
		{
			string prefix = MakeNoLoadTag(bundleName);
			foreach(string key in noLoadBundlePaths.Keys)
			{
				if(key.StartsWith(prefix))
				{
					names.Add(key.Remove(0, prefix.Length));
				}
			}
			Debug.Log("Indexed no-load bundle: " + bundleName + ". count: " + names.Count);
			return names;
		}

		GameObject baseObject = bundle.mainAsset as GameObject;
		if (baseObject == null)
		{
			return names;
		}

		AssetBundleBase assetBase = baseObject.GetComponent<AssetBundleBase>();
		if (assetBase == null)
		{
			return names;
		}

		foreach (Object asset in assetBase.assets)
		{
			if (asset != null)
			{
				names.Add(asset.name);
			}
		}
		return names;
	}
	
	public Object LoadAsset(string bundleName, string assetName, OnLoadedCallback callback)
	{
		AssetBundle bundle = GetLoadedBundle(bundleName, assetName);
		if (bundle != null)
		{
			// The mode-tagged name, such as "Sword_Low", is used only when the plain name is
			// absent.
			if (!bundle.Contains(assetName) && bundle.Contains(assetName + CurrentAssetModeTag()))
			{
				assetName += CurrentAssetModeTag();
			}
			// The callback is not called on this synchronous path.
			return bundle.Load(assetName);
		}
		gameObject.active = true;
		// The asset arrives later through the callback; the null return only means that the load
		// has started.
		StartCoroutine(ELoadAsset(bundleName, assetName, callback));
		return null;
	}

	/// <summary>
	/// Loads a whole bundle with no callback; it does nothing if the bundle is already loaded.
	/// </summary>
	public void LoadBundle(string bundleName)
	{
		AssetBundle bundle = GetLoadedBundle(bundleName);
		if (bundle == null)
		{
			gameObject.active = true;
			StartCoroutine(ELoadAsset(bundleName, null, null));
		}
	}

	public void UnloadBundle(string bundleName)
	{
		AssetBundle bundle = GetLoadedBundle(bundleName);
		if (bundle != null)
		{
			UnloadBundle(bundle);
		}
	}

	public void UnloadBundle(string bundleName, string assetName)
	{
		AssetBundle bundle = GetLoadedBundle(bundleName, assetName);
		if (bundle != null)
		{
			UnloadBundle(bundle);
		}
	}

	void UnloadBundle(AssetBundle bundle)
	{
		GameObject baseObject = bundle.mainAsset as GameObject;
		if (baseObject != null)
		{
			assetGOs.Remove(baseObject);
		}
		loadedBundles.Remove(bundle);
		bundleNameMap.Remove(bundle);
		// The tracking entries are removed first; Unload(true) also destroys the objects loaded
		// from the bundle.
		bundle.Unload(true);
	}

	public bool AreLoadsPending()
	{
		return pendingLoadCount > 0;
	}

	bool CheckForKnownBundle(string name)
	{
		int count = knownBundles.Count;
		for (int i = 0; i < count; i++)
		{
			if (knownBundles[i] == name)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// In Low memory mode it first tries the key "Bundle_Low.Asset", then "Bundle.Asset", and
	/// otherwise returns the bundle name; isNoLoad tells whether a key was returned.
	/// </summary>
	string GetBundleName(string inBundleName, string assetName, out bool isNoLoad)
	{
		isNoLoad = false;
		if (StateMachine.memoryMode == StateMachine.MemoryMode.Low)
		{
			string tag = inBundleName + "_Low";
			if (assetName != null)
			{
				string noLoadName = MakeNoLoadKey(tag, assetName);
				if (noLoadBundlePaths.ContainsKey(noLoadName))
				{
					isNoLoad = true;
					return noLoadName;
				}
			}
		}

		if (assetName != null)
		{
			string noLoadName = MakeNoLoadKey(inBundleName, assetName);
			if (noLoadBundlePaths.ContainsKey(noLoadName))
			{
				isNoLoad = true;
				return MakeNoLoadKey(inBundleName, assetName);
			}
		}
		return inBundleName;
	}

	IEnumerator ELoadAsset(string inBundleName, string assetName, OnLoadedCallback callback)
	{
		bool isNoLoad = false;
		string path = inBundleName;
		string key = GetBundleName(inBundleName, assetName, out isNoLoad);
		if(!isNoLoad)
		{
			// Regular bundles are read from the versioned write path plus ".bytes", while no-load
			// bundles use the path stored at startup.
			path = ResourceUtils.GetVersionedWritePath(inBundleName, kAssetBundlePath);
			path += kBundleSuffix;
		}
		else
		{
			path = noLoadBundlePaths[key];
		}
		// Counted before waiting, so AreLoadsPending is already true while this load is queued;
		// every exit below goes through OnLoadComplete, which undoes it.
		pendingLoadCount++;
		while (bBundleLoading)
		{
			yield return null;
		}
		bBundleLoading = true;
		newAssetBundle = null;
		bAssetLoadError = false;
		Debug.Log("Loading: " + inBundleName);

		yield return StartCoroutine(ELoadBundle(path));

		AssetBundle bundle = newAssetBundle; 
		newAssetBundle = null;
		bBundleLoading = false;

		if (bundle == null)
		{
			Debug.Log("Failed to load: " + inBundleName);
			OnLoadComplete(callback, null);
			yield break;
		}

		bool fail = false;
		// A missing asset falls back to its mode-tagged name; if there is no tag or that name is
		// absent too, the bundle is unloaded and null is reported.
		if (assetName != null && !bundle.Contains(assetName))
		{
			string typeID = CurrentAssetModeTag();
			if (!string.IsNullOrEmpty(typeID))
			{
				string newAssetName = assetName + typeID;
				if (bundle.Contains(newAssetName))
				{
					assetName = newAssetName;
				}
				else
				{
					fail = true;
				}
			}
			else
			{
				fail = true;
			}
		}

		if (fail)
		{
			bundle.Unload(true);
			Debug.Log("Failed to load: " + inBundleName + " Asset: " + assetName);
			OnLoadComplete(callback, null);
			yield break;
		}

		// Only one no-load bundle per prefab stays loaded, so an earlier one found by its prefix
		// is unloaded first.
		if (isNoLoad)
		{
			//dump old
			AssetBundle previousBundle = FindLoadedNoLoadBundle(inBundleName);
			if (previousBundle != null)
			{
				Debug.Log("AssetManager: dumped previous no load: " + bundleNameMap[previousBundle]);
				UnloadBundle(previousBundle);
			}
		}

		Object asset = null;
		if (assetName != null)
		{
			asset = bundle.Load(assetName);
		}
		else
		{
			bundle.LoadAll();
			GameObject baseObject = bundle.mainAsset as GameObject;
			if (baseObject != null)
			{
				assetGOs.Add(baseObject);
			}
		}
		loadedBundles.Add(bundle);
		// A later lookup by bundle name finds a regular bundle only when that name equals its main
		// asset's name.
		bundleNameMap[bundle] = isNoLoad ? key : (bundle.mainAsset != null ? bundle.mainAsset.name : inBundleName);
		OnLoadComplete(callback, asset);
	}

	/// <summary>
	/// Calls the callback first, then ends the pending load; the object is deactivated once the
	/// last load ends and the startup pass is not running.
	/// </summary>
	void OnLoadComplete(OnLoadedCallback callback, Object asset)
	{
		if (asset != null)
		{
			Debug.Log("AssetManager: OnLoadComplete: " + asset.name);
		}
		else
		{
			Debug.Log("AssetManager: OnLoadComplete: null");
		}
		if (callback != null)
		{
			callback(asset);
		}
		if (--pendingLoadCount == 0 && !bLoadingAssets)
		{
			gameObject.active = false;
		}
	}

	/// <summary>
	/// First matches stored names by the prefab's prefix; in Low mode it then tries the prefix with
	/// "_Low" added, e.g. "Hero_Low.".
	/// </summary>
	AssetBundle FindLoadedNoLoadBundle(string prefabName)
	{
		string tag = MakeNoLoadTag(prefabName);
		foreach (AssetBundle bundle in loadedBundles)
		{
			string name = bundleNameMap[bundle];
			if (name.StartsWith(tag))
			{
				return bundle;
			}
		}

		if (StateMachine.memoryMode == StateMachine.MemoryMode.Low)
		{
			string typeID = CurrentAssetModeTag();
			tag = MakeNoLoadTag(prefabName + typeID);
			foreach (AssetBundle bundle in loadedBundles)
			{
				string name = bundleNameMap[bundle];
				if (name.StartsWith(tag))
				{
					return bundle;
				}
			}	
		}
		return null;
	}

	/// <summary>
	/// "path/Hero_NoLoad_Sword.bytes" gives prefabName "Hero" and assetName "Sword"; without the
	/// marker both refs are left unchanged.
	/// </summary>
	static void AssetNamesFromPath(string bundleName, ref string prefabName, ref string assetName)
	{
		bundleName = System.IO.Path.GetFileNameWithoutExtension(bundleName);
		int index = bundleName.IndexOf("_NoLoad_");
		if (index < 0)
		{
			return;
		}
		prefabName = bundleName.Remove(index, bundleName.Length - index);
		assetName = bundleName.Remove(0, index + "_NoLoad_".Length);
	}

	/// <summary>
	/// Returns "_Low" or "_High" for those memory modes, and an empty string for any other mode.
	/// </summary>
	static string CurrentAssetModeTag()
	{
		string ret = string.Empty;
		if (StateMachine.memoryMode == StateMachine.MemoryMode.Low)
		{
			ret = "_Low";
		}
		else if (StateMachine.memoryMode == StateMachine.MemoryMode.High)
		{
			ret = "_High";
		}
		return ret;
	}
}
