using UnityEngine;

/// <summary>
/// Smart bomb loader class.
/// </summary>
public static class SmartBombLoad
{
	private const string kSmartBombBundleName = "SmartBombProjectiles";
	private static GameObject mCurrentGameObject;
	private static string mCurrentLoadedName;	
	private static bool mDidFinishLoading = false;
    public static bool DidFinishLoading { get { return mDidFinishLoading; } }

    public static bool IsOldLoadingSystem { get { return false; } }
	
	/// <summary>
	/// Loads a prefab for a smartbomb projectile.
	/// </summary>
	/// <param name="bombID">Bomb prefab name.</param>
	public static void LoadSmartbomb(string bombID)
	{
		// A repeated request for the same non-null name does nothing; a null name always goes
		// through.
		if (mCurrentLoadedName == bombID && bombID != null && mCurrentLoadedName != null)
			return;

		mDidFinishLoading = false;
		
        // A non-null return is handled right away; a load that finishes later arrives through the
        // callback.
        UnityEngine.Object obj = AssetManager.Instance.LoadAsset(kSmartBombBundleName, bombID, new AssetManager.OnLoadedCallback(SmartBombDidLoad));

        if (obj != null)
        {
            SmartBombDidLoad(obj);
        }
	}
	
	private static void SmartBombDidLoad(UnityEngine.Object obj) 
	{
		// A failed load clears the loaded name and the finished flag.
		if (obj == null)
		{
			mCurrentLoadedName = null;
			mDidFinishLoading = false;
			return;
		}
		
		// An asset that is not a GameObject leaves this null while the load still counts as
		// finished.
		mCurrentGameObject = obj as GameObject; 
		
		mDidFinishLoading = true;
	}
	
	/// <summary>
	/// Returns the prefab loaded with the prefab id supplied in LoadSmartBomb, if not loaded, returns null.
	/// </summary>
	/// <returns>GameObject, or null if not loaded yet.</returns>
	/// <param name="prefabID">Prefab ID if loaded.</param>
	public static GameObject SmartBombPrefab(string prefabID)
	{
		// prefabID is not compared; this returns whatever prefab loaded last.
		if (!DidFinishLoading)
			return null;
		
		return mCurrentGameObject;
	}

    /// <summary>
    /// Clears the projectile instances.
    /// </summary>
    public static void ClearProjectiles()
    {
        // Nothing is cleared until a load has finished.
        if (!DidFinishLoading)
		{
            return;
		}

        // Clear GameTable, as it hold references to old projectiles
        GameFactory.Instance.ClearType(GameFactoryBaseObj.GameFactoryObjIDs.eSmartBombProjectile);
    }
}
