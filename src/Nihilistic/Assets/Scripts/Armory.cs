/*
 * Keeps one shared pair of weapons, primary and secondary, and tracks which one is current. Init
 * records both prefab names and starts the primary load. When the primary finishes loading, it
 * chains the secondary load, and the secondary is then disabled so the primary stays active. Each
 * load first tears down the slot's previous instance, builds the asset name from the weapon name
 * plus a suffix, and instantiates the loaded prefab. Switching goes through SetCurrentWeapon,
 * which deactivates the old weapon before activating the new one. UseSecondaryWeapon turns health
 * loss, the offscreen effect and the HUD gauge off, and UsePrimaryWeapon turns them back on.
 */
using UnityEngine;
using System;

public class Armory
{
	/// <summary>
	/// These load flags are static, so every caller sees the same values. Clear and each Load call
	/// reset them, and the finish handlers set them.
	/// </summary>
	public static bool IsPrimaryWeaponLoaded = false;
	public static bool IsSecondaryWeaponLoaded = false;
	
	public delegate void ArmorySwitchDelegate ();
	
	const string			PrimaryWeaponBundle = "Weapons";
	const string			SecondaryWeaponBundle = "SuperWeapons";
	const string			WeaponPrefabPrepend = "_Weapon";
	
	Weapon 					currentWeapon = null;
	int 					primaryWeaponID = 0;
	/// <summary>
	/// True only from Init until the secondary finishes loading. While set, the primary finish
	/// handler chains the secondary load and the secondary starts disabled.
	/// </summary>
	bool					weaponsAreIniting = false;
	
	string					primaryWeaponName;
	string					secondaryWeaponName;
	Weapon					primaryWeapon = null;
	Weapon					secondaryWeapon = null;
	int 					secondaryWeaponID = 1;
	
	public void LoadPrimaryWeapon(string weaponName)
	{
		if(string.IsNullOrEmpty(weaponName))
		{
			return;
		}
		
		// If the weapon being replaced is the current one, it is deactivated and dropped as
		// current, so the new instance can take that role when it finishes loading.
		if(primaryWeapon == currentWeapon && currentWeapon != null)
		{
			currentWeapon.Enable(false);
			currentWeapon.WeaponDidDeactivate();
			currentWeapon = null;
		}
		
		if(primaryWeapon != null)
		{
			primaryWeapon.UnloadWeapon();
			GameObject.Destroy(primaryWeapon.gameObject);
			primaryWeapon = null;
		}
		
		IsPrimaryWeaponLoaded = false;
		primaryWeaponName = weaponName;
		
		// The asset name is the weapon name plus the suffix, e.g. "Sword" becomes "Sword_Weapon".
		// A non-null return is handed straight to the finish handler; if the callback also fires,
		// the loaded-flag check in that handler stops a second instance.
		UnityEngine.Object loadedObject = AssetManager.Instance.LoadAsset(PrimaryWeaponBundle, weaponName + WeaponPrefabPrepend, PrimaryWeaponDidFinishLoading);
		
		if(loadedObject != null)
		{
			PrimaryWeaponDidFinishLoading(loadedObject);
		}
	}
	
	public void LoadSecondaryWeapon(string weaponName)
	{
		if(string.IsNullOrEmpty(weaponName))
		{
			return;
		}
		
		if(secondaryWeapon == currentWeapon && currentWeapon != null)
		{
			currentWeapon.Enable(false);
			currentWeapon.WeaponDidDeactivate();
			currentWeapon = null;
		}
		
		if(secondaryWeapon != null)
		{
			secondaryWeapon.UnloadWeapon();
			GameObject.Destroy(secondaryWeapon.gameObject);
			secondaryWeapon = null;
		}
		
		IsSecondaryWeaponLoaded = false;
		secondaryWeaponName = weaponName;
		
		UnityEngine.Object loadedObject = AssetManager.Instance.LoadAsset(SecondaryWeaponBundle, weaponName + WeaponPrefabPrepend, SecondaryWeaponDidFinishLoading);
		
		if(loadedObject != null)
		{
			SecondaryWeaponDidFinishLoading(loadedObject);
		}
	}
	
	private void PrimaryWeaponDidFinishLoading(UnityEngine.Object obj)
	{
		// Returns early on a null asset or when this slot is already loaded, so the direct call
		// and the callback cannot both instantiate.
		if(obj == null || IsPrimaryWeaponLoaded)
		{
			return;
		}
		
		GameObject instance = (GameObject)GameObject.Instantiate(obj);
		
		primaryWeapon = instance.GetComponent<Weapon>();
		primaryWeapon.name = primaryWeaponName;
		
		if(primaryWeapon != null)
		{
			primaryWeapon.LoadWeapon();
		}
		
		// The first weapon to finish loading while there is no current weapon becomes current;
		// during Init that is the primary.
		if(currentWeapon == null)
		{
			currentWeapon = primaryWeapon;
			currentWeapon.WeaponWillActivate(null);
		}
		
		IsPrimaryWeaponLoaded = true;
		// During Init the secondary load starts only after the primary is in place, which keeps
		// the two loads in order.
		if (weaponsAreIniting)
			LoadSecondaryWeapon(secondaryWeaponName);
	}
	
	private void SecondaryWeaponDidFinishLoading(UnityEngine.Object obj)
	{
		if(obj == null || IsSecondaryWeaponLoaded)
		{
			return;
		}
		
		GameObject instance = (GameObject)GameObject.Instantiate(obj);
		
		secondaryWeapon = instance.GetComponent<Weapon>();
		secondaryWeapon.name = secondaryWeaponName;
		
		if(secondaryWeapon != null)
		{
			secondaryWeapon.LoadWeapon();
		}
		
		if(currentWeapon == null)
		{
			currentWeapon = secondaryWeapon;
			currentWeapon.WeaponWillActivate(null);
		}
		
		// During Init the secondary is hidden at once, and the init phase ends here.
		if (weaponsAreIniting)
			secondaryWeapon.Enable(false);
		IsSecondaryWeaponLoaded = true;
		weaponsAreIniting = false;
	}
	
	//-------------------------- Singleton stuff ------------------------------
	
	private static Armory instance = null;
	private static readonly object padlock = new object();
	
	Armory() 
	{
		Clear();
	}
	
	/// <summary>
	/// Lazily creates the single instance under a lock, so concurrent first accesses share one
	/// object.
	/// </summary>
	public static Armory Instance {
		get {
			lock (padlock) {
				if(instance == null) {
					instance = new Armory();
				}
				return instance;
			}
		}
	}
	
	public void Clear()
	{
		UnloadWeapons();
		IsPrimaryWeaponLoaded = false;
		IsSecondaryWeaponLoaded = false;
		currentWeapon = null;
	}
	
	public bool UsePrimaryWeapon(bool instantToInput)
	{
		// This has to be checked before switching, because after the switch the current weapon is
		// the primary.
		bool wasSecondaryWeapon = (GetSecondaryWeapon() == GetCurrentWeapon ());
		if(SetCurrentWeapon(primaryWeaponID, instantToInput))
		{
			// Undoes the health, offscreen-effect and HUD changes that UseSecondaryWeapon made.
			if (wasSecondaryWeapon)
			{
				Game.Instance.canRemoveHealth = true;
				TargetOffscreenEffect.TurnEffectOn();
				GUIManager.Instance.ShowHud(true);
				GUIManager.Instance.EnableGauge(true);
			}
			return true;
		}
		return false;
	}
	
	public bool UseSecondaryWeapon(bool instantToInput)
	{
		// Health loss, the offscreen effect and the gauge are turned off only when the switch
		// succeeds.
		if(SetCurrentWeapon(secondaryWeaponID, instantToInput))
		{
			Game.Instance.canRemoveHealth = false;
			TargetOffscreenEffect.TurnEffectOff();
			GUIManager.Instance.ShowHud(true, false, false, true);
			GUIManager.Instance.EnableGauge(false);
			return true;
		}
		return false;
	}
	
	public Weapon GetSecondaryWeapon()
	{
		return secondaryWeapon;
	}
	
	public void GoNextWeapon ()
	{
	}
	
	private void UnloadWeapons ()
	{
	}
	
	public void LoadAllWeapons()
	{
	}
	
	/// <summary>
	/// With fewer than two names, the slots without a name keep their previous names and IDs. The
	/// array must not be null, since its Length is read.
	/// </summary>
	public void Init(string[] prefabNames)
	{
		Clear();
		
		int count = prefabNames.Length;
		
		if(count >= 1)
		{
			primaryWeaponName = prefabNames[0];
			primaryWeaponID = 0;
		}
		if(count >= 2)
		{
			secondaryWeaponName = prefabNames[1];
			secondaryWeaponID = 1;
		}
		
		weaponsAreIniting = true;
		LoadPrimaryWeapon(primaryWeaponName);
	}
	
	private bool SetCurrentWeapon (int index, bool instantToInput)
	{
		Weapon setWeapon = null;
		
		// The IDs default to 0 and 1, so with those values only index 0 or 1 gets past this range
		// check.
		if(index < primaryWeaponID || index > secondaryWeaponID)
		{
			return false;
		}
		if(index == primaryWeaponID)
		{
			setWeapon = primaryWeapon;
		}
		if(index == secondaryWeaponID)
		{
			setWeapon = secondaryWeapon;
		}
		// Returns false with no side effects when the target is already current or is not loaded
		// yet.
		if(setWeapon == currentWeapon || setWeapon == null)
		{
			return false;
		}
		
		// The old weapon is disabled and told it deactivated before the new one is enabled and
		// activated.
		if(currentWeapon != null)
		{
			currentWeapon.Enable(false);
			currentWeapon.WeaponDidDeactivate();
		}
		
		currentWeapon = setWeapon;
		currentWeapon.Enable(true);
		currentWeapon.WeaponWillActivate(null);
		
		// With instantToInput set, the new weapon is told to act on input at once.
		if(instantToInput)
		{
			currentWeapon.AtWorkIfInput();
		}
		
		return true;
	}
	
	public Weapon GetCurrentWeapon()
	{
		return currentWeapon;
	}
	
	public bool CanCutTarget ()
	{
		if (currentWeapon == null)
			return false;
		return currentWeapon.WeaponCanCutTargets ();
	}
	
	public void DidCutTarget ()
	{
		if (currentWeapon == null)
			return;
		currentWeapon.WeaponDidCutTarget ();
	}
	
	public float WeaponAdditiveForce ()
	{
		if (currentWeapon == null)
			return 0;
		return currentWeapon.WeaponForce ();
	}
	
	public void WeaponEnabled (bool b)
	{
		if (currentWeapon == null)
			return;
		currentWeapon.Enable (b);
	}
	
	/// <summary>
	/// Mutes both loaded weapons without changing which one is current.
	/// </summary>
	public void DisableAllWeaponsSound ()
	{
		if(primaryWeapon != null)
		{
			primaryWeapon.SetWeaponSoundEnabled(false);
		}
		if(secondaryWeapon != null)
		{
			secondaryWeapon.SetWeaponSoundEnabled(false);
		}
	}
	
	public void DisableAllWeapons ()
	{
		if(primaryWeapon != null)
		{
			primaryWeapon.Enable(false);
			primaryWeapon.SetWeaponSoundEnabled(false);
		}
		if(secondaryWeapon != null)
		{
			secondaryWeapon.Enable(false);
			secondaryWeapon.SetWeaponSoundEnabled(false);
		}
	}
	
	public void DisableWeaponInput (bool b)
	{
		if (currentWeapon == null)
			return;
		currentWeapon.DisableWeaponInput (b);
	}
}
