/*
 * Keeps a table of asset bundle files found under the bundle directory and loads them one at a
 * time in a coroutine, reporting each result through a callback. LoadAssetBundle returns the asset
 * at once when its bundle is already loaded. Otherwise it queues a pending request and starts
 * _LoadAssetBundles if no run is active. That coroutine drains requests through
 * GetNextBundleToLoad and creates each bundle in _LoadAssetBundle. It then picks a result from the
 * bundle's AssetBundleBase component and calls the status callback with Loaded or Failed.
 */
using System;
using System.IO;
using System.Collections;
using MTools;
using UnityEngine;

public class AssetManager2 : MonoBehaviour
{
	/// <summary>
	/// One entry per known bundle, stored in mAssetBundles under its name; it carries the load
	/// state, the created AssetBundle and the request fields copied from the latest pending request
	/// for it.
	/// </summary>
	public class AssetBundleData
	{
		public string assetPath;
		public string assetFileName;
		public string assetName;
		public string assetErrorStr;
		public string assetToLoadName;

		public OnLoadStatus statusCallback;
		
		public AssetBundle assetBundle;
		
		public bool noLoadAsset;

		public bool unloadOnInstantiate;
		public bool destroyObjOnUnload;

		public AssetLoadState loadState;
	}
	
	/// <summary>
	/// A request not yet moved into the load queue; AddAssetToLoad sets only the bundle name,
	/// object name and callback, so both unload flags stay false.
	/// </summary>
	public class AssetBundlePendingData
	{
		public string assetBundleName;
		public string assetObjectName;

		public bool unloadOnInstantiate;
		public bool destroyObjOnUnload;

		public OnLoadStatus statusCallback;

	}
	
	/// <summary>
	/// Cast to int, these values are the state argument of OnLoadStatus: Loaded is 1 and Failed is
	/// 3.
	/// </summary>
	public enum AssetLoadState
	{
		Unloaded,
		Loaded,
		Loading,
		Failed
	};
	
	/// <summary>
	/// True while a _LoadAssetBundles run is in progress; reset when the queue empties so the next
	/// request starts a new run.
	/// </summary>
	public bool mAssetManagerIsActive;

	private MDictionary	mAssetBundles = new MDictionary(2);
	private MArray		mAssetArray;
	
	/// <summary>
	/// Requests added since the last queue pass; GetNextBundleToLoad moves them into mAssetsToLoad,
	/// and CheckIfLoading scans them to drop repeated requests.
	/// </summary>
	private MArray		mAddToLoadAsset = new MArray(2);
	private MArray		mAddToUnloadAsset = new MArray();

	/// <summary>
	/// First-in first-out queue of bundle entries, popped from the front once per coroutine
	/// iteration.
	/// </summary>
	private MList		mAssetsToLoad = new MList();
	private MArray		mAssetsToUnload = new MArray();

	private static AssetManager2 gInstance;
	
	private static String kAssetBundleBase = "/Data/Bundles/";
	private static String kAssetBundlePath = "/Data/Bundles/";
	
	public delegate void OnLoadStatus( string bundleName, System.Object data, int state );
		
	public static AssetManager2 Instance
	{
		get
		{
			// AddComponent runs Awake on the new component, which also assigns gInstance.
			if( gInstance == null )
			{
				GameObject managerObj = new GameObject( "AssetManager2" );
				gInstance = managerObj.AddComponent<AssetManager2>();
			}
			return gInstance;
		}
	}

	void Awake()
	{
		gInstance = this;

		// CheckForAssetBundle scans this array; it is taken here, before RefreshAssetLists fills
		// the table.
		mAssetArray = mAssetBundles.allValues();
		
		RefreshAssetLists();
	}
	
	/// <summary>
	/// Rebuilds the table from the dynamic directory first, then the static one, skipping static
	/// files whose name CheckForAssetBundle reports as known. Only extensions containing "bytes" or
	/// "assetBundle" are kept, e.g. "Level1.bytes" becomes entry "Level1".
	/// </summary>
	public void RefreshAssetLists( )
	{
		mAssetBundles.clear( );
		
		string[] assetPaths = ResourceUtils.GetDynamicAssetDirectory( kAssetBundlePath );
		if( assetPaths != null )
		{
			for( int i=0; i<assetPaths.Length; i++ )
			{
				string fileExtension = Path.GetExtension( assetPaths[i] );
				if( !fileExtension.Contains("bytes") && !fileExtension.Contains("assetBundle") )
				{
					continue;
				}
				
				string fileName = Path.GetFileName( assetPaths[i] );
				string assetName = Path.GetFileNameWithoutExtension( fileName );
			
				AssetBundleData assetData = new AssetBundleData();
				assetData.assetFileName = fileName;
				assetData.assetPath = assetPaths[i];
				assetData.assetName = assetName;
				assetData.noLoadAsset = IsNoLoadBundle( assetData.assetFileName );
				mAssetBundles.addValue( assetData, assetData.assetName );
			}
		}
		
		assetPaths = ResourceUtils.GetStaticAssetDirectory( kAssetBundlePath );
		if( assetPaths != null )
		{
			for( int i=0; i<assetPaths.Length; i++ )
			{
				string assetPath = assetPaths[ i ];
				string fileName = Path.GetFileName( assetPath );
				string assetName = Path.GetFileNameWithoutExtension( fileName );
				if( CheckForAssetBundle( assetName ) == true )
				{
					continue;
				}
			
				string fileExtension = Path.GetExtension( assetPath );
				// && binds tighter than ||, so any file whose name contains BundlesList is skipped
				// whatever its extension.
				if( !fileExtension.Contains("bytes") && !fileExtension.Contains("assetBundle") || assetName.Contains( "BundlesList" ) )
				{
					continue;
				}

				AssetBundleData assetData = new AssetBundleData();
				assetData.assetFileName = fileName;
				assetData.assetPath = assetPath;
				assetData.assetName = assetName;
				assetData.noLoadAsset = IsNoLoadBundle( assetData.assetFileName );
				mAssetBundles.addValue( assetData, assetData.assetName );
			}
		}
	}
	
	bool CheckForAssetBundle( string bundleName )
	{
		bool bundleFound = false;

		int count = mAssetArray.count();
		for( int i = 0; i < count; i++ )
		{
			AssetBundleData bundleData = (AssetBundleData)mAssetArray.objectAtIndex( i );

			if( bundleData.assetName == bundleName )
			{
				bundleFound = true;
				break;
			}
		}
		
		return bundleFound;
	}

	/// <summary>
	/// Scans only the pending list, not entries already moved into mAssetsToLoad.
	/// </summary>
	bool CheckIfLoading( string bundleName )
	{
		int count = mAddToLoadAsset.count();
		for( int i=0; i<count; i++ )
		{
			AssetBundlePendingData data = (AssetBundlePendingData)mAddToLoadAsset.objectAtIndex( i );
			if( data.assetBundleName == bundleName )
			{
				return true;
			}
		}
		
		return false;
	}


	bool IsNoLoadBundle( string bundleName )
	{
		return false;
	}

	/// <summary>
	/// Called inside try blocks in _LoadAssetBundle, where the thrown message becomes
	/// assetErrorStr.
	/// </summary>
	public void ThrowError( string error )
	{
		Debug.Log( "AssetManager: " + error );
		throw new System.Exception( error );
	}
	
	public System.Object LoadAssetBundle( string bundleName, string assetName )
	{
		return LoadAssetBundle( bundleName, assetName, null );
	}
	
	/// <summary>
	/// Returns an asset synchronously only when the bundle is Loaded: the main asset if assetName
	/// is null, else the named one. In every other case it returns null and the result comes
	/// through statusCallback. A request for a bundle that is Loading or already pending is
	/// dropped, callback included.
	/// </summary>
	public System.Object LoadAssetBundle( string bundleName, string assetName, OnLoadStatus statusCallback )
	{
		AssetBundleData bundleData = (AssetBundleData)mAssetBundles.objectWithKey( bundleName );
		if( bundleData != null )
		{
			if( bundleData.loadState == AssetLoadState.Loaded )
			{
				if( assetName == null )
				{
					return bundleData.assetBundle.mainAsset;
				}
			
				return bundleData.assetBundle.Load( assetName );
			}
			else if( bundleData.loadState == AssetLoadState.Loading )
			{
				return null;
			}
		}
		
		if( CheckIfLoading( bundleName ) )
		{
			return null;
		}

		AddAssetToLoad( bundleName, assetName, statusCallback );
		
		// Only one loading coroutine runs; later requests join its queue.
		if( mAssetManagerIsActive == false )
		{
			mAssetManagerIsActive = true;
			
			StartCoroutine( _LoadAssetBundles() );
		}
	
		return null;
	}
	
	public void UnloadAssetBundle( string bundleName )
	{
		if( string.IsNullOrEmpty( bundleName ) == true )
		{
			return;
		}
	}
		
	/// <summary>
	/// Every bundle shares one callback, which tells them apart by the bundle file name passed as
	/// its first argument.
	/// </summary>
	public void LoadAssetBundlesList( string[] bundles, OnLoadStatus statusCallback )
	{
		if( bundles == null )
		{
			return;
		}
	
		for( int i=0; i<bundles.Length; i=i+1 )
		{
			LoadAssetBundle( bundles[i], null, statusCallback );
		}
	}

	void AddAssetToLoad( string bundleName, string assetName, OnLoadStatus cbk )
	{
		Debug.Log( "AssetManager2: AddAssetToLoad: " + bundleName );

		AssetBundlePendingData pendingData = new AssetBundlePendingData();
		pendingData.assetBundleName = bundleName;
		pendingData.assetObjectName = assetName;
		pendingData.statusCallback = cbk;
		mAddToLoadAsset.addObject( pendingData );
	}
	
	/// <summary>
	/// Moves all pending requests into the load queue, then pops its front. Request fields
	/// overwrite the entry's, so with two requests for one bundle the later callback wins. Bundles
	/// already Loaded are updated but not queued. A null return ends the coroutine loop.
	/// </summary>
	AssetBundleData GetNextBundleToLoad()
	{
		int count = mAddToLoadAsset.count();
		if(count != 0 )
		{
			for( int i=0; i<count; i++ )
			{
				AssetBundlePendingData data = (AssetBundlePendingData)mAddToLoadAsset.objectAtIndex( i );
				
				AssetBundleData bundleData = (AssetBundleData)mAssetBundles.objectWithKey( data.assetBundleName );
				if( bundleData == null )
				{
					// An unknown name gets an entry with an empty path; its assetName has ".bytes"
					// appended and is the name _LoadAssetBundle reads, e.g. "Forest" reads
					// "Forest.bytes", while the table key stays "Forest".
					bundleData = new AssetBundleData();
					bundleData.assetFileName = data.assetBundleName;
					bundleData.assetPath = string.Empty;
					bundleData.assetName = data.assetBundleName + ".bytes";
					bundleData.noLoadAsset = IsNoLoadBundle( bundleData.assetFileName );
					mAssetBundles.addValue( bundleData, data.assetBundleName );
				}
				
				bundleData.assetToLoadName = data.assetObjectName;
				bundleData.statusCallback = data.statusCallback;
				bundleData.unloadOnInstantiate = data.unloadOnInstantiate;
				bundleData.destroyObjOnUnload = data.destroyObjOnUnload;

				if( bundleData.loadState == AssetLoadState.Loaded )
				{
					continue;
				}
				
				mAssetsToLoad.PushBack( bundleData );
			}
			mAddToLoadAsset.clear();
		}
		
		if( mAssetsToLoad.count() == 0 )
		{
			return null;
		}
		
		AssetBundleData assetBundleData = (AssetBundleData)mAssetsToLoad.PopFront();
		return assetBundleData;
	}
	
	void UnloadQueuedAssetBundles()
	{
		int count = mAddToUnloadAsset.count();
		for( int i=0; i<count; i++ )
		{
			AssetBundlePendingData pendingData = (AssetBundlePendingData)mAddToUnloadAsset.objectAtIndex( i );
		
			if( mAssetBundles.objectWithKey( pendingData.assetBundleName ) != null )
			{
				mAssetsToUnload.addObject( pendingData );
			}
		}
		mAddToLoadAsset.clear();

		count = mAssetsToUnload.count();
		for( int i=0; i<count; i++ )
		{
			AssetBundlePendingData pendingData = (AssetBundlePendingData)mAddToLoadAsset.objectAtIndex( i );

			AssetBundleData bundleData = (AssetBundleData)mAssetBundles.objectWithKey( pendingData.assetBundleName );
			if( bundleData != null && bundleData.assetBundle != null )
			{
				bundleData.assetBundle.Unload( pendingData.destroyObjOnUnload );
			}

			mAssetBundles.removeObjectWithKey( pendingData.assetBundleName );
		}
	}
	
	IEnumerator _LoadAssetBundles()
	{
		AssetBundleData data;
		while( ( data = GetNextBundleToLoad() ) != null )
		{
			Debug.Log( "AssetManager2: _LoadAssetBundles: " + data.assetFileName );

			// Queued unloads are handled before each bundle load.
			UnloadQueuedAssetBundles();
			yield return StartCoroutine( _LoadAssetBundle( data ) );

			// Load Fail
			if( data.assetBundle == null || data.loadState != AssetLoadState.Loaded )
			{
				Debug.LogWarning( "AssetManager2: Error: " + data.assetErrorStr );

				// Errors from unloading are swallowed so the callback still fires and the loop
				// goes on.
				try
				{
					if( data.assetBundle != null )
					{
						data.assetBundle.Unload( true );
					}
					data.assetBundle = null;
				}
				catch
				{
				}

				if( data.statusCallback != null )
				{
					data.statusCallback( data.assetFileName, data.assetErrorStr, (int)AssetLoadState.Failed );
				}
				data.statusCallback = null;
				continue;
			}
			
			GameObject obj = ( data.assetBundle.mainAsset as GameObject );
			AssetBundleBase bundleBase = obj != null ? obj.GetComponent<AssetBundleBase>() : null;
			
			// Waits before using the bundle; when GameTime.timeScale is zero, end of frame is used
			// instead of a timed wait.
			if( GameTime.timeScale == 0.0f )
			{
				yield return new WaitForEndOfFrame();
			}
			else
			{
				yield return new WaitForSeconds( 0.001f );
			}
			
			// Instantiate and Return Objects
			if( bundleBase != null && bundleBase.bundleType == AssetBundleBase.BundleType.eInstantiate )
			{
				int nCount = 0;
				if( bundleBase.assets != null )
				{
					nCount = bundleBase.assets.Count;
				}
				
				int nItter = 0;
				while( nItter < nCount )
				{
					GameObject.Instantiate( bundleBase.assets[ nItter ] );
					
					nItter++;
				}
			}		
				
			Debug.Log( "AssetManager2: Loaded: " + data.assetName );
			System.Object retData = null;
		
			// The result is the asset named assetToLoadName, else the first listed asset; with no
			// AssetBundleBase or an empty list the callback gets null.
			if( bundleBase != null && bundleBase.assets != null )
			{
				if( data.assetToLoadName != null )
				{
					int nCount = bundleBase.assets.Count;
					int nItter = 0;
					while( nItter < nCount )
					{
						if( bundleBase.assets[ nItter ].name == data.assetToLoadName )
						{
							retData = bundleBase.assets[ nItter ];
							break;
						}
						
						nItter++;
					}
				}
				
				if( retData == null && bundleBase.assets.Count != 0 )
				{
					retData = bundleBase.assets[ 0 ];
				}
			}
			
			if( data.statusCallback != null )
			{
				data.statusCallback( data.assetFileName, retData, (int)AssetLoadState.Loaded );
			}

			
			data.statusCallback = null;
		}
		
		mAssetManagerIsActive = false;
	}
	
	/// <summary>
	/// Marks the entry Loading, reads the bundle bytes, starts an asynchronous create from memory
	/// and polls it until done. Any exception sets Failed and stores its message. Loaded is set
	/// only if the state is still Loading at the end.
	/// </summary>
	IEnumerator _LoadAssetBundle( AssetBundleData assetBundleData )
	{
		string bundleName = assetBundleData.assetName;
		assetBundleData.loadState = AssetLoadState.Loading;

		Debug.Log( "AssetManager2: Loadding: " + bundleName );

		AssetBundleCreateRequest request = null;
		try
		{
			byte[] data;
			{
				data = ResourceUtils.GetVersionedFileBytes( bundleName, kAssetBundlePath, null );
			}

			if (data == null)
				ThrowError("No Data For Bundle Found: " + bundleName);

			request = AssetBundle.CreateFromMemory(data);
			if( request == null )
				ThrowError("Invalid Bundle Request: " + bundleName);
		}
		catch( Exception e )
		{
			assetBundleData.loadState = AssetLoadState.Failed;
			assetBundleData.assetErrorStr = e.Message;
			yield break;
		}

		while( !request.isDone )
		{
			// Polls every 0.05 seconds, or at each end of frame when GameTime.timeScale is zero.
			if( GameTime.timeScale == 0.0f )
			{
				yield return new WaitForEndOfFrame();
			}
			else
			{
				yield return new WaitForSeconds( 0.05f );
			}
		}
		
		try
		{
			assetBundleData.assetBundle = request.assetBundle;
			
			if( assetBundleData.assetBundle == null )
			{
				ThrowError("Failed to load asset bundle: " + bundleName);
			}
		}
		catch( Exception e )
		{
			assetBundleData.loadState = AssetLoadState.Failed;
			assetBundleData.assetErrorStr = e.Message;
		}
		
		if( assetBundleData.loadState == AssetLoadState.Loading )
		{
			assetBundleData.loadState = AssetLoadState.Loaded;
		}
	}
}
