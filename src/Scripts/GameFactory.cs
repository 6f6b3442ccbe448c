/*
 * Pools reusable game objects, keyed first by an object type enum and then by a string id, behind
 * a lazily created singleton. GetObject hands out the first wrapper for that id that is not InUse,
 * or builds a new one through CreateObject and keeps it in the pool. ReturnObject finds the
 * wrapper holding a given object and marks it returned. The preload methods warm pools by taking
 * objects and handing them back, while ClearType and the Clear overloads destroy pooled objects
 * and drop their ids.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class GameFactory
{
	/// <summary>
	/// One Hashtable per object type, indexed by the enum's int value; each maps a string id to an
	/// ArrayList of GameFactoryBaseObj wrappers, idle and in use alike.
	/// </summary>
	protected MTools.MArray<Hashtable> mObjectsArray;
	
	private GameFactory()
	{
		// Matches the fourteen types CreateObject can build, so every GameFactoryObjIDs value
		// passed in must cast to 0–13 to have a table.
		int size = 14;
		mObjectsArray = new MTools.MArray<Hashtable>(size);
		for (int i = 0; i < size; i++)
		{
			mObjectsArray[i] = new Hashtable();
		}
	}
	
	private static GameFactory instance = null;
	private static readonly object padlock = new object();
	
	public List<CurrencyDrop> activeCurrencyDrops = new List<CurrencyDrop>();	
	public List<Target> activeTargets = new List<Target>();
	
	/// <summary>
	/// Reports whether any tracked target is still moving, judged by a rigidbody velocity that is
	/// not exactly zero; an empty list gives false.
	/// </summary>
	public bool AreTargetsActive()
	{
		foreach(Target t in activeTargets)
		{
			if(t.Rigidbody_Ref.velocity != UnityEngine.Vector3.zero)
			{
				return true;
			}
		}
		
		return false;
	}
	
	public static GameFactory Instance
    {
		get
		{
			// The lock keeps two threads from each building an instance on first access.
			lock (padlock)
			{
				if (instance == null)
				{
					instance = new GameFactory();
				}
				return instance;
			}
		}
	}
	
	/// <summary>
	/// Each pass takes an object and hands it straight back, unlike PreloadTargets, which takes all
	/// of its objects before returning any. An exception is logged as a warning and ends the
	/// remaining passes.
	/// </summary>
	public void PreloadType(GameFactoryBaseObj.GameFactoryObjIDs type, string id, int num)
	{
		try
		{
			for (int i = 0; i < num; i++)
			{
				object obj = GetObject(type, id);
				if (obj != null)
				{
					ReturnObject(obj, type, id);
				}
			}
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.LogWarning("GameFactory: PreloadType: " + ex.Message);
		}
	}
	
	public void ReturnObject(object obj, GameFactoryBaseObj.GameFactoryObjIDs type, string id)
	{
		if (obj == null)
		{
			UnityEngine.Debug.Log("GameFactory : trying to return a null obj");
			return;
		}
		Hashtable typeTable = mObjectsArray[(int)type];
		// Ids never requested through GetObject have no entry, so returning an object under them
		// is only logged.
		if (!typeTable.Contains(id))
		{
			UnityEngine.Debug.Log("GameFactory: returned an obj not created by factory: " + obj);
			return;
		}
		ArrayList objIDArray = (ArrayList)typeTable[id];

		for (int i = 0; i < objIDArray.Count; i++)
		{
			// Matches with the wrapper's EqualsObject because callers hold the unwrapped object
			// that GetObject gave them, not the wrapper.
			if (((GameFactoryBaseObj)objIDArray[i]).EqualsObject(obj))
			{
				((GameFactoryBaseObj)objIDArray[i]).ObjectReturned();
				return;
			}
		}
		UnityEngine.Debug.Log("GameFactory : trying to return an obj that was not created by the factory");
	}
	
	public object GetObject(GameFactoryBaseObj.GameFactoryObjIDs type, string id)
	{
		GameFactoryBaseObj gObj = null;
		Hashtable typeTable = mObjectsArray[(int)type];
		// The first request for an id creates its empty pool, so an unknown id never fails here.
		if (!typeTable.Contains(id))
		{
			typeTable[id] = new ArrayList();
		}
		ArrayList objIDArray = (ArrayList)typeTable[id];

		// Reuses the first idle wrapper in insertion order, and the pool grows by one only when
		// every wrapper is InUse.
		for (int i = 0; i < objIDArray.Count; i++)
		{
			if (!((GameFactoryBaseObj)objIDArray[i]).InUse)
			{
				gObj = (GameFactoryBaseObj)objIDArray[i];
				break;
			}
		}
		if (gObj == null)
		{
			gObj = CreateObject(type, id);
			objIDArray.Add(gObj);
		}
		// Callers get the wrapped object rather than the wrapper, which is why ReturnObject has to
		// search by EqualsObject.
		return gObj.GetObj();
	}
	
	public GameFactoryBaseObj CreateObject(GameFactoryBaseObj.GameFactoryObjIDs type, string id)
	{
		// Maps each type to its wrapper class; a type with no case is logged and yields null.
		switch (type)
		{
		case GameFactoryBaseObj.GameFactoryObjIDs.eTarget:
			return new GameFactoryTargetObj(id);
		case GameFactoryBaseObj.GameFactoryObjIDs.eTargetEditorData:
			return new GameFactoryTargetObj.GameFactoryTargetEditorData(id);			
		case GameFactoryBaseObj.GameFactoryObjIDs.eWave:
			return new GameFactoryWaveObj(id);
		case GameFactoryBaseObj.GameFactoryObjIDs.eWaveEditorData:
			return new GameFactoryWaveObj.GameFactoryWaveEditorData(id);
		case GameFactoryBaseObj.GameFactoryObjIDs.eCutEditorData:
			return new GameFactoryCutEditorObj(id);			
		case GameFactoryBaseObj.GameFactoryObjIDs.eComboText:
			return new GameFactoryComboTextObj(id);
		case GameFactoryBaseObj.GameFactoryObjIDs.eTargetGroupsEditorData:
			return new GameFactoryTargetGroupsEditorDataObj(id);
		case GameFactoryBaseObj.GameFactoryObjIDs.eOrbToGauge:
			return new GameFactoryOrbToGauge(id);
		case GameFactoryBaseObj.GameFactoryObjIDs.eTargetGlowImg:
			return new GameFactoryTargetGlowImgObj();
		case GameFactoryBaseObj.GameFactoryObjIDs.eBackgroundTile:
			return new GameFactoryBackgroundTileObj(id);
		case GameFactoryBaseObj.GameFactoryObjIDs.eSmartBombProjectile:
			return new GameFactorySmartBombProjectileObj(id);
		case GameFactoryBaseObj.GameFactoryObjIDs.eSmartBombEditorData:
			return new GameFactorySmartBombObj.GameFactorySmartBombObjEditorData(id);
		case GameFactoryBaseObj.GameFactoryObjIDs.eSmartBomb:
			return new GameFactorySmartBombObj(id);
		case GameFactoryBaseObj.GameFactoryObjIDs.eCurrencyDrop:
			return new GameFactoryCurrencyDropObj(id);
		}
		UnityEngine.Debug.Log("GameFactory: Trying to create a factory object type id that does not exist.");
		return null;
	}
	
	public void ClearType(GameFactoryBaseObj.GameFactoryObjIDs type)
	{
		Hashtable typeTable = mObjectsArray[(int)type];
		// Keys are copied first because removing entries from a Hashtable while enumerating its
		// Keys throws.
		object[] keys = new object[typeTable.Keys.Count];
		typeTable.Keys.CopyTo(keys, 0);
		foreach (object o in keys)
		{
			ArrayList gArr = (ArrayList)typeTable[o];
			for (int i = 0; i < gArr.Count; i++)
			{
				((GameFactoryBaseObj)gArr[i]).Destroy();
			}
			gArr.Clear();
			typeTable.Remove(o);
		}
	}
	
	public void Clear ()
	{
		Clear (null);
	}
	
	public void Clear (List<string> preserveList)
	{
		// Only slot 0 is cleared, and every object in it is cast to Target, so this overload
		// relies on slot 0 holding the target pools. Ids in preserveList keep their pools
		// untouched.
		Hashtable typeTable = mObjectsArray[0];
		object[] keys = new object[typeTable.Keys.Count];
		typeTable.Keys.CopyTo(keys, 0);
		foreach (object o in keys)
		{
			string innerTypeName = (string)o;
			if (preserveList != null && preserveList.Contains(innerTypeName))
			{
				continue;
			}
			ArrayList gArr = (ArrayList)typeTable[o];
			Target t = null;
			for (int i = 0; i < gArr.Count; i++)
			{
				t = (Target)((GameFactoryBaseObj)gArr[i]).GetObj();
				// Unity's bool conversion is false for a null or already destroyed Target, so
				// those entries are skipped.
				if (t)
				{
					// The target is reset and untracked before its GameObject is destroyed
					// immediately, so activeTargets keeps no destroyed entries.
					t.Reset(true);
					activeTargets.Remove(t);
					UnityEngine.Object.DestroyImmediate(t.gameObject);
				}
			}
			gArr.Clear();
			typeTable.Remove(o);
		}		
	}
	
    /// <summary>
    /// Preloads the targets from their definition. numOfEachType - the number of targets to preload of each target type. unloadUnnecessary - whether or not to unload targets of various types when they are no longer needed.
    /// </summary>
    public void PreloadTargets(int numOfEachType, bool unloadUnnecessary)
    {
		// Without a game mode or a list of possible target names, there is nothing to preload or
		// unload.
		if(Game.Instance.gameMode == null || (object)Game.Instance.gameMode.PossibleTargetNames == null)
		{
			return;
		}
		
		List<string> validNames = Game.Instance.gameMode.PossibleTargetNames;
		if(unloadUnnecessary)
		{
			// Unloading runs before the disable switch is checked, so pools for ids missing from
			// the list are dropped even when preloading is turned off.
			Clear(validNames);
		}		
		
		if(bDisablePreloadTargets)
		{
			return;
		}
		
		List<Target> targets = new List<Target>(numOfEachType);
		for(int i = 0; i < validNames.Count; i++)
		{
			// All objects for a name are taken before any are returned, which forces the pool to
			// hold at least numOfEachType of them. For example, 3 names with numOfEachType 2 make
			// 6 GetObject calls and 6 returns.
			for(int j = 0; j < numOfEachType; j++)
			{
				targets.Add((Target)instance.GetObject(GameFactoryBaseObj.GameFactoryObjIDs.eTarget, validNames[i]));
			}
			
			for(int j = 0; j < targets.Count; j++)
			{
				instance.ReturnObject(targets[j], GameFactoryBaseObj.GameFactoryObjIDs.eTarget, validNames[i]);
			}
			
			targets.Clear();
		}
    }
	
	bool bDisablePreloadTargets = false;
}
