/*
 * Wraps pooled game objects. Each GameFactoryBaseObj subclass builds one object in its
 * constructor, tags it with a GameFactoryObjIDs kind and keeps it in obj; a null obj means the
 * build failed. Builds work by loading editor data by id, by instantiating a prefab found by name
 * in an asset bundle, or by asking another manager. GetObj marks the object in use and hands it
 * out, and ObjectReturned clears the flag; subclasses reactivate or register the object in the
 * first and hide, reset or unregister it in the second. Wave, target and smart bomb wrappers
 * borrow editor-data wrappers from GameFactory.Instance inside their constructors and give them
 * back once the runtime object is built.
 */
using UnityEngine;
using System;

// object wrapper for pooling, adds some useful things

public abstract class GameFactoryBaseObj 
{
	/// <summary>
	/// eNumTypes stays last, so its numeric value is the count of kinds before it, 14.
	/// </summary>
	public enum GameFactoryObjIDs
	{
		eTarget,
		eTargetEditorData,
		eWave,
		eWaveEditorData,
		eCutEditorData,
		eComboText,
		eTargetGroupsEditorData,
		eOrbToGauge,
		eTargetGlowImg,
		eBackgroundTile,
		eSmartBombProjectile,
		eSmartBomb,
		eSmartBombEditorData,
		eCurrencyDrop,
		
		eNumTypes
	};
	/// <summary>
	/// Both prefab defaults name the same prefab, so the dark or light branch in the target
	/// fallback currently finds the same model.
	/// </summary>
	public const string DefaultLightPrefabName = "Zombie_Big_Head";
	public const string DefaultDarkPrefabName = "Zombie_Big_Head";

	/// <summary>
	/// Fallback editor-data names that GameFactoryTargetObj requests when a target id has no
	/// loadable data of its own.
	/// </summary>
	public const string DefaultDarkTargetDataName = "battle_droid";
	public const string DefaultLightTargetDataName = "jarjar";

	/// <summary>
	/// Set by each subclass constructor before anything can fail, so the kind is known even when
	/// obj ends up null.
	/// </summary>
	protected GameFactoryObjIDs type;	// type of object that this is managing
	protected object obj;					// object itself
	
	/// <summary>
	/// Only GetObj sets this and only ObjectReturned clears it.
	/// </summary>
	private bool inUse;

	public GameFactoryObjIDs Type { get { return type; } }
	public bool				InUse { get { return inUse; } }			
	public virtual void ObjectReturned() 
	{
		inUse = false;
	}

	public virtual object GetObj() 
	{
		inUse = true;
		return obj;
	}
	
	/// <summary>
	/// obj is typed object, so == here is reference identity: a wrapper matches only the exact
	/// instance it built.
	/// </summary>
	public bool EqualsObject(object objTest)
	{
		return obj == objTest;
	}
	/// <summary>
	/// The base version only drops the reference. Subclasses holding Unity objects destroy those
	/// first.
	/// </summary>
	public virtual void Destroy() 
	{
		obj = null;
	}

	
}

public class GameFactoryWaveObj : GameFactoryBaseObj
{
	public class GameFactoryWaveEditorData : GameFactoryBaseObj
	{
		/// <summary>
		/// A failed Load leaves obj null, so callers of GetObj on this wrapper receive null.
		/// </summary>
		public GameFactoryWaveEditorData(string id)
		{
			type = GameFactoryObjIDs.eWaveEditorData;
			obj = new WaveEditorData();
			if(!((WaveEditorData)obj).Load(id))
			{
				obj = null;
			}
		}
		
	}

	/// <summary>
	/// Copies each sub-wave's editor fields, in index order, into a runtime Wave.SubWave and builds
	/// the Wave from them and the difficulty. If the editor data cannot be had, obj is null and
	/// nothing is borrowed.
	/// </summary>
	public GameFactoryWaveObj (string id) 
	{
		type = GameFactoryObjIDs.eWave;

		WaveEditorData wed = (WaveEditorData)GameFactory.Instance.GetObject(GameFactoryObjIDs.eWaveEditorData, id);
		
		if(wed == null)
		{
			obj = null;
			return;
		}
		Wave.SubWave[] subWaves = new Wave.SubWave[wed.SubWaveCount];
		for(int i = 0; i < wed.SubWaveCount; i++)
		{
			SubWaveEditorData swed = wed.SubWaves[i];
			Wave.SubWave subWave = new Wave.SubWave(swed.subWaveSpawnPointSelectionType, swed.spawnPointDatas, swed.minInterval, swed.maxInterval, 
				swed.subWaveStartDelayMin, swed.subWaveStartDelayMax, swed.numTargets, swed.targetTypes,
				swed.targetGroupName, swed.targetSelectionType, swed.subWaveSequenceType);
			subWaves[i] = subWave;
		}

		obj = new Wave(id, wed.Difficulty, subWaves);

		// Reached only on success, which is the only path that borrowed editor data.
		GameFactory.Instance.ReturnObject(wed, GameFactoryObjIDs.eWaveEditorData, id); 
	}
	
}


public class GameFactoryTargetGlowImgObj : GameFactoryBaseObj
{
	public static string prefabName = "TargetGlowImg"; 
	
	/// <summary>
	/// The glow prefab is looked up in the Targets bundle through FindPrefabForTarget. A missing
	/// prefab or component leaves obj null.
	/// </summary>
	public GameFactoryTargetGlowImgObj() 
	{
		type = GameFactoryObjIDs.eTargetGlowImg;
		GameObject prefab = GameFactoryTargetObj.FindPrefabForTarget (prefabName);
		
		if(prefab != null)
		{
            obj = ((UnityEngine.Object.Instantiate(prefab) as GameObject).GetComponent("TargetGlowImg") as TargetGlowImg);
			if(obj != null)
			{
				((TargetGlowImg)obj).gameObject.transform.parent = ParticleEffectFactoryInterface.Instance.transform;
			}
		}
	}

	/// <summary>
	/// Moving the object back under the particle-effect transform and deactivating it puts each
	/// returned glow image back where it was created.
	/// </summary>
	public override void ObjectReturned()
	{
		base.ObjectReturned();
		if(obj == null)
			return;
		((TargetGlowImg)obj).gameObject.transform.parent = ParticleEffectFactoryInterface.Instance.transform;
		((TargetGlowImg)obj).gameObject.SetActiveRecursively(false);
	}
	
	public override void Destroy() 
	{
		if(obj == null)
			return;
		UnityEngine.Object.Destroy((TargetGlowImg)obj);
		obj = null;
	}
	
}



public class GameFactoryCurrencyDropObj : GameFactoryBaseObj
{
	/// <summary>
	/// Has two failure paths, and both log and leave obj null: the prefab is missing, or its
	/// instance lacks a CurrencyDrop. In the second case the instance is destroyed so no stray
	/// object is left.
	/// </summary>
	public GameFactoryCurrencyDropObj (string id) 
	{
		type = GameFactoryObjIDs.eCurrencyDrop;
		obj = null;
		
		GameObject prefab = FindPrefabForCurrencyDrop(id);
		if(prefab == null)
		{
			Debug.LogWarning("Currency Drop Factory: Unable to locate prefab: " + id);
			return;
		}
		
		GameObject GO = UnityEngine.Object.Instantiate(prefab) as GameObject;
		CurrencyDrop drop = GO.GetComponent("CurrencyDrop") as CurrencyDrop;
		if(drop == null)
		{
			Debug.LogWarning("Currency Drop Factory: gameobject has no currency drop component: " + id);
			UnityEngine.Object.Destroy(GO);
			return;
		}
		
		drop.name = id;	
		obj = drop;
	}
	
	/// <summary>
	/// Activates the drop and adds it to activeCurrencyDrops. ObjectReturned undoes both, keeping
	/// that list equal to the drops currently handed out.
	/// </summary>
	public override object GetObj() 
	{
		base.GetObj();
		if(obj == null)
			return null;
		
		CurrencyDrop d = (CurrencyDrop)obj;
		d.gameObject.SetActiveRecursively(true);
		
		GameFactory.Instance.activeCurrencyDrops.Add(d);
		return d;
	}
	
	public override void ObjectReturned()
	{
		base.ObjectReturned();
		if(obj == null)
			return;
		
		
		CurrencyDrop d = (CurrencyDrop)obj;
		d.gameObject.SetActiveRecursively(false);
		
		GameFactory.Instance.activeCurrencyDrops.Remove(d);	
	}
	
	public override void Destroy() 
	{
		if(obj == null)
			return;
		
		CurrencyDrop o = (CurrencyDrop)obj;
	
		UnityEngine.Object.Destroy(o);
		obj = null;
	}
	
	
	
	/// <summary>
	/// Scans the CurrencyDrops bundle's assets in order and returns the first whose name equals
	/// prefabName. For example, asking for "Coin" returns the first asset named "Coin". A missing
	/// bundle, a missing AssetBundleBase component or no match gives null.
	/// </summary>
	public static GameObject FindPrefabForCurrencyDrop(string prefabName)
	{		
		GameObject assetBundle = AssetManager.Instance.FindPrefab("CurrencyDrops");
		if(assetBundle == null)
			return null;
		
		AssetBundleBase bundle = assetBundle.gameObject.GetComponent("AssetBundleBase") as AssetBundleBase;
		if(bundle == null)
			return null;
		int assetCount = bundle.assets.Count;
		for(int i=0; i < assetCount; i++)
		{
			if(bundle.assets[i].name == prefabName)
				return bundle.assets[i] as GameObject;
		}
		return null;
	}
	
}



public class GameFactoryTargetObj : GameFactoryBaseObj
{
	// distant far away location that unused objects can go
	private static readonly Vector3 farAway = new Vector3(0f, 0f, -10000f);
	
	public class GameFactoryTargetEditorData : GameFactoryBaseObj
	{
		public GameFactoryTargetEditorData(string id)
		{
			type = GameFactoryObjIDs.eTargetEditorData;
			obj = new TargetEditorData();
			if(!((TargetEditorData)obj).Load(id))
			{
				obj = null;
			}
		}
		
	}
		
	/// <summary>
	/// Caches the Targets layer index. -1 means it has not been looked up yet. Unity's NameToLayer
	/// also returns -1 for an unknown layer name, in which case the lookup repeats on every build.
	/// </summary>
	public static int objectLayerMask = -1;
	
	/// <summary>
	/// obj becomes the Target component on a new root object named id before any data is loaded, so
	/// the early returns below still leave a bare Target in obj. A full build copies the editor
	/// fields, picks and instantiates a model prefab, adds an optional balloon, calls OneTimeLoad
	/// and gives the editor data back.
	/// </summary>
	public GameFactoryTargetObj (string id) 
	{
		type = GameFactoryObjIDs.eTarget;
		
		// create empty target as root node
		GameObject GO = new GameObject(id);
	
		obj = GO.AddComponent<Target>();
		Target target = (Target)obj;
		// get and store target data
		TargetEditorData ed = (TargetEditorData)GameFactory.Instance.GetObject(GameFactoryObjIDs.eTargetEditorData, id);
		if(ed == null)
		{
			// Falls back to one of the two default data names, chosen by the game mode's isDark
			// flag. With no game mode, or when the fallback also fails, the constructor stops
			// here.
			if(Game.Instance.gameMode != null)
			{
				if(Game.Instance.gameMode.isDark)
				{
					ed = (TargetEditorData)GameFactory.Instance.GetObject(GameFactoryObjIDs.eTargetEditorData, DefaultLightTargetDataName);
				}
				else
				{
					ed = (TargetEditorData)GameFactory.Instance.GetObject(GameFactoryObjIDs.eTargetEditorData, DefaultDarkTargetDataName);
				}
			}
			if(ed == null)
				return;
		}
		
		target.ID = id;

		target.SetTargetEditorData(ed);

		target.isDark = ed.IsDark;
		target.isBoss = ed.IsBoss;
	
		target.InitialHitPoints = ed.DamageMeter;

		target.trajectoryType = ed.trajectoryType;
		target.flightPathTrajectoryStartTilt = ed.flightPathTrajectoryStartTilt;
		target.flightPathTrajectoryEndTilt = ed.flightPathTrajectoryEndTilt;
		
		
		if(objectLayerMask == -1)
			objectLayerMask = LayerMask.NameToLayer("Targets");
		
		GO.layer = objectLayerMask;
		
		if(target.Rigidbody_Ref != null)
			target.Rigidbody_Ref.mass = ed.Mass;
		
		// The secondary-weapon swap applies only when the data asks for it and the Armory has a
		// secondary weapon with a non-empty consumable prefab name. That prefab then replaces
		// ed.TargetPrefab, and the weapon's icon is applied to the model below.
		bool hasSecondaryWeapon = ed.UseSecondaryWeaponPrefabName && 
							Armory.Instance != null && 
							Armory.Instance.GetSecondaryWeapon() != null &&
							!string.IsNullOrEmpty(Armory.Instance.GetSecondaryWeapon().ConsumableTargetPrefabName);
		
		string prefabName = ed.TargetPrefab;
		if (hasSecondaryWeapon == true) 
		{
			prefabName = Armory.Instance.GetSecondaryWeapon().ConsumableTargetPrefabName;
		}
			
		GameObject targetGO = FindPrefabForTarget(prefabName);
		
		
		// A missing prefab falls back to a default model by game mode. With no game mode, or no
		// default found, the Target is left without a model.
		if(targetGO == null)
		{
			Debug.LogWarning("Target Factory: Unable to locate prefab for target: " + prefabName);
			// load default target
			if(Game.Instance.gameMode != null)
			{
				if(Game.Instance.gameMode.isDark)
				{
					targetGO = FindPrefabForTarget(DefaultDarkPrefabName);
				}
				else
				{
					targetGO = FindPrefabForTarget(DefaultLightPrefabName);
				}
			}
			else
			{
				targetGO = null;
			}
						
			if(targetGO == null)
			{
				return;
			}
		}
		
	
		
		
		// load actual target prefab
		GameObject TargetModelGO = UnityEngine.Object.Instantiate(targetGO) as GameObject;

		TargetModel targetModel = (TargetModel)TargetModelGO.GetComponent("TargetModel");
		
		if (hasSecondaryWeapon == true) 
		{
			string spriteName = Armory.Instance.GetSecondaryWeapon().ConsumableIconName;
			if (String.IsNullOrEmpty(spriteName) == false) 
			{
				// Sets the icon on the first tk2dSprite found in the model's hierarchy.
				SetSpriteIconByName (targetModel.gameObject, spriteName);
			}
		}

		// The model becomes a child of the Target root and copies its pose, so moving the Target
		// moves the model.
		targetModel.transform.parent = target.Transform_Ref;
		targetModel.transform.position = target.Transform_Ref.position;
		targetModel.transform.rotation = target.Transform_Ref.rotation;
		
		targetModel.target = target;
		
		targetModel.sparkPrefabName = ed.SparkPrefab;
		targetModel.explosionPrefabName = ed.ExplosionPrefab;
		targetModel.explosionSoundName = ed.ExplosionSound;

		targetModel.SetupShaders();
		
		target.targetModel = targetModel;
		
		// load balloon if we need one
		if(targetModel.BalloonPrefabName != string.Empty)
		{
			GameObject balloonGO = FindPrefabForTarget(targetModel.BalloonPrefabName);
		
			if(balloonGO == null)
			{
				Debug.LogWarning("Target Factory: Unable to locate prefab for target: " + targetModel.BalloonPrefabName);
			}
			else
			{
				GameObject balloonTargetModelGO = UnityEngine.Object.Instantiate(balloonGO) as GameObject;
				
				if(balloonTargetModelGO != null)
				{
					TargetBalloon balloonTargModel = (TargetBalloon)balloonTargetModelGO.GetComponent("TargetBalloon");
					if(balloonTargModel != null)
					{
						target.balloon = balloonTargModel;
						balloonTargModel.target = target;
						balloonTargModel.Init();
					}
					else
					{
						UnityEngine.Object.Destroy(balloonTargetModelGO);
					}
				}
				
			}
		}
		target.OneTimeLoad();
		
		// The data is returned under ed.Name rather than id, because ed may be a fallback loaded
		// under a default name.
		GameFactory.Instance.ReturnObject(ed, GameFactoryObjIDs.eTargetEditorData, ed.Name); 
		
	}
	
	/// <summary>
	/// Searches depth-first: the object itself, then each child subtree in order. It stops at the
	/// first tk2dSprite, sets its spriteId from the name and returns true, or returns false if the
	/// subtree has none.
	/// </summary>
	private bool SetSpriteIconByName (GameObject go, string name)
	{
		tk2dSprite sprite = go.GetComponent<tk2dSprite>();
		if (sprite != null)
		{
			sprite.spriteId = sprite.GetSpriteIdByName(name);
			return true;
		}
		
		foreach (Transform childTransform in go.transform)
		{
			if ( true == SetSpriteIconByName (childTransform.gameObject, name) )
				return true;
		}
		return false;
	}

	/// <summary>
	/// ResetParentage runs before the target joins activeTargets, so a reused target starts from
	/// its model's normal parent setup.
	/// </summary>
	public override object GetObj() 
	{
		base.GetObj();
		if(obj == null)
			return null;
		Target t = (Target)obj;
		if(t.targetModel != null)
		{
			t.targetModel.ResetParentage();
		}
		GameFactory.Instance.activeTargets.Add(t);
		return t;
	}
	
	/// <summary>
	/// Resets the target, parks it at farAway and removes it from activeTargets, which mirrors the
	/// Add in GetObj.
	/// </summary>
	public override void ObjectReturned()
	{
		base.ObjectReturned();
		if(obj == null)
			return;
		
		
		Target t = (Target)obj;
		t.Reset();
		
		t.Transform_Ref.position = farAway;
		
		GameFactory.Instance.activeTargets.Remove(t);
	}
	
	public override void Destroy() 
	{
		if(obj == null)
			return;
		
		Target o = (Target)obj;
		o.Reset();
		UnityEngine.Object.Destroy(o);
		obj = null;
	}
	
	
	
	
	
	
	/// <summary>
	/// Glow images come from this bundle as well as target models.
	/// </summary>
	public static GameObject FindPrefabForTarget(string prefabName)
	{
		GameObject prefab = FindTargetFromBundle(prefabName, "Targets");
		return prefab;
	}
	
	private static GameObject FindTargetFromBundle(string prefabName, string bundleName)
	{
		GameObject assetBundle = AssetManager.Instance.FindPrefab(bundleName);
		if(assetBundle == null)
			return null;

		AssetBundleBase bundle = assetBundle.gameObject.GetComponent("AssetBundleBase") as AssetBundleBase;
		if(bundle == null)
			return null;
		int assetCount = bundle.assets.Count;
		for(int i=0; i < assetCount; i++)
		{
			if(bundle.assets[i].name == prefabName)
				return bundle.assets[i] as GameObject;
		}
		return null;
	}
}


public class GameFactoryCutEditorObj : GameFactoryBaseObj
{
	public GameFactoryCutEditorObj(string id)
	{
		type = GameFactoryObjIDs.eCutEditorData;
		obj = new CutEditorData();
		if(!((CutEditorData)obj).Load(id))
		{
			obj = null;
		}
	}
	
}


public class GameFactoryTargetGroupsEditorDataObj : GameFactoryBaseObj
{
	public GameFactoryTargetGroupsEditorDataObj(string id)
	{
		type = GameFactoryObjIDs.eTargetGroupsEditorData;
		obj = new TargetGroupsEditorData();
		if(!((TargetGroupsEditorData)obj).Load())
		{
			obj = null;
		}
	}
	
}

public class GameFactorySmartBombProjectileObj : GameFactoryBaseObj
{
	
	/// <summary>
	/// The instance is renamed to id. A null prefab from SmartBombLoad leaves obj null.
	/// </summary>
	public GameFactorySmartBombProjectileObj(string id)
	{ 
		type = GameFactoryObjIDs.eSmartBombProjectile;
	
		GameObject prefab = SmartBombLoad.SmartBombPrefab(id);
		obj = null;
		if(prefab != null)
		{
			obj = (UnityEngine.Object.Instantiate(prefab) as GameObject);
			((GameObject)obj).name = id;		
		}
		
	}
	
	
	public override void Destroy() 
	{
		if(obj == null)
			return;
		
		GameObject o = (GameObject)obj;
		UnityEngine.Object.Destroy(o.gameObject);
		obj = null;
	}
	
	
	/// <summary>
	/// Projectiles are shown and hidden by activating and deactivating their whole hierarchy rather
	/// than by being moved.
	/// </summary>
	public override object GetObj() 
	{
		base.GetObj();
		if(obj == null)
			return null;
		
		GameObject o = (GameObject)obj;
		o.gameObject.SetActiveRecursively(true);
		return o;
	}
	
	public override void ObjectReturned()
	{
		base.ObjectReturned();
		if(obj == null)
			return;
		
		GameObject o = (GameObject)obj;
		o.gameObject.SetActiveRecursively(false);
	}
	
	
	
	
	
	// note: copied from specific factory method
	private static GameObject FindSmartBombProjectileFromBundle(string prefabName, string bundleName)
	{
		// Performs the same first-match name search as FindTargetFromBundle over the named bundle.
		GameObject assetBundle = AssetManager.Instance.FindPrefab(bundleName);
		if(assetBundle == null)
			return null;
		
		AssetBundleBase bundle = assetBundle.gameObject.GetComponent("AssetBundleBase") as AssetBundleBase;
		if(bundle == null)
			return null;
		int assetCount = bundle.assets.Count;
		for(int i=0; i < assetCount; i++)
		{
			if(bundle.assets[i].name == prefabName)
				return bundle.assets[i] as GameObject;
		}
		return null;
	}
	
}



public class GameFactorySmartBombObj : GameFactoryBaseObj
{
	public class GameFactorySmartBombObjEditorData : GameFactoryBaseObj
	{
		/// <summary>
		/// Loads in two passes. The first loads the id as base data only to read SmartBombType,
		/// then obj is replaced by the matching subtype and the same id is loaded again so that
		/// subtype's fields are read. With no matching case, the base instance is kept and loaded a
		/// second time.
		/// </summary>
		public GameFactorySmartBombObjEditorData(string id)
		{
			type = GameFactoryObjIDs.eSmartBombEditorData;
			obj = new SmartBombEditorDataBase();
			
			SmartBombEditorDataBase baseData = (SmartBombEditorDataBase)obj;
			if(baseData == null || !baseData.Load(id))
			{
				obj = null;
				return;
			}
			
			switch(baseData.SmartBombType)
			{			
				case SmartBombBase.SmartBombType.eBombThrow:
					obj = new SmartBombEditorDataThrow();	
					break;
					
				case SmartBombBase.SmartBombType.eBombBoomerang:
					obj = new SmartBombEditorDataBoomerang();
					break;
					
				case SmartBombBase.SmartBombType.eBombAnimatedPivot:
					obj = new SmartBombEditorDataPivotBase();
					break;
					
				
			};
			baseData = (SmartBombEditorDataBase)obj;
			if(baseData == null || !baseData.Load(id))
			{
				obj = null;
				return;
			}
		}
	}
	
	/// <summary>
	/// Casts the borrowed data to the subtype matching SmartBombType, which relies on the
	/// editor-data wrapper having built that subtype. An unmatched type leaves obj null, and the
	/// data is still given back.
	/// </summary>
	public GameFactorySmartBombObj(string id)
	{
		type = GameFactoryObjIDs.eSmartBomb;
	
		SmartBombEditorDataBase baseData = (SmartBombEditorDataBase)GameFactory.Instance.GetObject(GameFactoryObjIDs.eSmartBombEditorData, id);
		
		obj = null;

		if(baseData == null)
		{
			return;
		}
		
		switch(baseData.SmartBombType)
		{			
			case SmartBombBase.SmartBombType.eBombThrow:
				obj = new SmartBombThrow((SmartBombEditorDataThrow)baseData);	
				break;
				
			case SmartBombBase.SmartBombType.eBombBoomerang:
				obj = new SmartBombBoomerang((SmartBombEditorDataBoomerang)baseData);
				break;
				
			case SmartBombBase.SmartBombType.eBombAnimatedPivot:
				obj = new SmartBombAnimatedPivot((SmartBombEditorDataPivotBase)baseData);
				break;
			
		};
		
		
		GameFactory.Instance.ReturnObject(baseData, GameFactoryObjIDs.eSmartBombEditorData, id);
		
	}

	/// <summary>
	/// CleanUp runs both on return and on Destroy. Destroy keeps obj set.
	/// </summary>
	public override void ObjectReturned()
	{
		base.ObjectReturned();
		if(obj == null)
			return;
		
		
		SmartBombBase smartBomb = (SmartBombBase)obj;
		
		if(smartBomb != null)
		{
			smartBomb.CleanUp();
		}
	}
	
	public override void Destroy() 
	{
		if(obj == null)
			return;
		
		SmartBombBase smartBomb = (SmartBombBase)obj;
		
		if(smartBomb != null)
		{
			smartBomb.CleanUp();
		}
	}	
}


public class GameFactoryBackgroundTileObj : GameFactoryBaseObj
{
	/// <summary>
	/// The tile comes from BackgroundManager and is renamed to id. A null tile leaves obj null.
	/// </summary>
	public GameFactoryBackgroundTileObj(string id)
	{
		type = GameFactoryObjIDs.eBackgroundTile;
		
		obj = BackgroundManager.Instance.CreateTileWithName(id);
		if(obj != null)
			((BackgroundTile)obj).gameObject.name = id;
	}
	
	public override void Destroy() 
	{
		if(obj == null)
			return;
		
		UnityEngine.Object.Destroy(((BackgroundTile)obj).gameObject);
		obj = null;
	}
	
	public override object GetObj() 
	{
		base.GetObj();
		if(obj == null)
			return null;

		((BackgroundTile)obj).gameObject.SetActiveRecursively(true);
		return obj;
	}
	
	public override void ObjectReturned()
	{
		base.ObjectReturned();
		if(obj == null)
			return;
		
		((BackgroundTile)obj).gameObject.SetActiveRecursively(false);
	}
}


public class GameFactoryComboTextObj : GameFactoryBaseObj
{
	/// <summary>
	/// Shared by every combo text wrapper. The list is looked up once, and all instances live under
	/// one "ComboText" parent.
	/// </summary>
	private static ComboTextList comboTextList = null;
	private static GameObject ComboTextParent = null;
	
	
	public GameFactoryComboTextObj(string id)
	{ 
		if(comboTextList == null)
		{
			comboTextList = AssetManager.Instance.FindPrefab("ComboTexts").GetComponent<ComboTextList>();
		}
		
		
		if(ComboTextParent == null)
		{
			ComboTextParent = new GameObject("ComboText");
		}
		
		type = GameFactoryObjIDs.eComboText;
		// If the list or its prefab is missing, obj stays null after type is set.
		if(comboTextList == null || comboTextList.ComboTextPrefab == null)
		{
			return;
		}

		GameObject prefab = UnityEngine.Object.Instantiate(comboTextList.ComboTextPrefab) as GameObject;
		obj = prefab.GetComponent("ComboText");
		if(obj == null)
		{
			return;
		}
		
		ComboText combo = (ComboText)obj;
		
		combo.name = id;
		
		// Both text meshes are emptied and committed, so a new combo shows nothing until it is
		// filled in.
		combo.comboText.text = string.Empty;        
		combo.comboText.Commit();
        
		combo.multiplierText.text = string.Empty;        
		combo.multiplierText.Commit();
		
		combo.gameObject.transform.parent = ComboTextParent.transform;
	}
	
	/// <summary>
	/// Returned combo texts are hidden through EnableText(false) and are not deactivated.
	/// </summary>
	public override void ObjectReturned()
	{
		base.ObjectReturned();
		if(obj != null)
		{
			((ComboText)obj).EnableText(false);
		}
	}
	
	/// <summary>
	/// Destroys the component, then the base clears the reference.
	/// </summary>
	public override void Destroy() 
	{
		if(obj == null)
			return;
		
		ComboText o = (ComboText)obj;
		UnityEngine.Object.Destroy(o);
		
		base.Destroy();
	}
	
}



public class GameFactoryOrbToGauge : GameFactoryBaseObj
{
	/// <summary>
	/// The orb prefab comes from the same ComboTextList as the combo texts and is cached on first
	/// use. The parent object is separate from the combo text parent, though it carries the same
	/// name.
	/// </summary>
	private   static GameObject orbPrefabLight = null;
	
	private static GameObject orbParent = null;
	static ComboTextList ctl = null;
    

	public GameFactoryOrbToGauge(string id)
	{
		
		if(ctl == null)
		{
			ctl = AssetManager.Instance.FindPrefab("ComboTexts").GetComponent<ComboTextList>();
			if(ctl != null)
			{
				if(orbPrefabLight == null)
				{
					orbPrefabLight = ctl.OrbToGaugePrefabLight;
				}
			}
		}
		
		if(orbParent == null)
		{
			orbParent = new GameObject("ComboText");
		}
		type = GameFactoryObjIDs.eOrbToGauge;
		
		
		if(orbPrefabLight != null)
		{
			obj = UnityEngine.Object.Instantiate(orbPrefabLight) as GameObject;
		}
			
		if(obj == null)
		{
			return;
		}
		((GameObject)obj).transform.parent = orbParent.transform;
	}
	/// <summary>
	/// Charge is reset to 0 before deactivating, so a reused orb starts empty.
	/// </summary>
	public override void ObjectReturned()
	{
		base.ObjectReturned();
		if(obj != null)
		{
			OrbToGaugeData ogd = ((GameObject)obj).GetComponent("OrbToGaugeData") as OrbToGaugeData;
			if(ogd != null)
			{
				ogd.charge = 0f;
			}
			((GameObject)obj).SetActiveRecursively(false);
		}
	}
	
	/// <summary>
	/// While a game mode exists, each hand-out destroys the pooled instance and instantiates a
	/// fresh one from the prefab; that fresh instance is not placed under orbParent. The base call
	/// then marks the object in use and returns the current obj.
	/// </summary>
	public override object GetObj()
	{
		if(Game.Instance.gameMode != null)
		{
			UnityEngine.Object.Destroy((GameObject)obj);
			
			if(orbPrefabLight != null)
			{
				obj = UnityEngine.Object.Instantiate(orbPrefabLight) as GameObject;
			}
		}

		if(obj != null)
		{
			((GameObject)obj).SetActiveRecursively(true);
		}
		return base.GetObj();
	}
	
	/// <summary>
	/// Destroys the orb GameObject, then the base clears the reference.
	/// </summary>
	public override void Destroy() 
	{
		if(obj == null)
			return;
		
		GameObject o = (GameObject)obj;
	
		UnityEngine.Object.Destroy(o);
		
		base.Destroy();
	}
	
	
}
