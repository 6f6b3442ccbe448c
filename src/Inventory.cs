/*
 * Holds the player's persistent inventory as one lazily created instance. It tracks weapons, smart
 * bombs, keys, health upgrades, and consumable counts split into a saved stash and a per-round
 * temporary pool. UseConsumable checks the count, applies the effect to the running Game, and only
 * then removes the amount and logs it. Each round start and end clears the temporary pool and
 * bumps a counter that the slow-motion coroutine watches. Read and Write share a fixed field
 * order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Inventory : GameFileBase
{
	public const string GaugeBoost = "Gauge_Boost";
	public const string HealthPack = "Health_Pack";
	public const string SecondaryAmmo = "Secondary_Ammo";
	public const string SlowMotion = "Slow_Motion";
	public const string Resurrect = "Resurrect";
	
	/// <summary>
	/// This order defines the consumable IDs and the layout of both count arrays; the save file
	/// stores names, so reordering changes the IDs but not the saved data.
	/// </summary>
	private static readonly string[] ConsumableNames = { GaugeBoost, HealthPack, SecondaryAmmo, SlowMotion, Resurrect };
	
	private const string DefaultPrimaryWeapon = "ButcherKnife";
	private const string DefaultSecondaryWeapon = "Chainsaw";
	private const string DefaultSmartBomb = "Blade_Boomerang";
	private const int TotalHealthUpgrades = 3;
	
	public static float SlowMoLength = 5.0f;
	
	private static Inventory sInstance = null;
	
	private Economy mEconomy = null;
	private List<string> mOwnedWeapons = new List<string>();
	/// <summary>
	/// Two slots; SetDefaults puts the default primary weapon in slot 0 and the secondary weapon in
	/// slot 1.
	/// </summary>
	private string[] mEquipedWeapons = new string[2];
	private List<string> mSmartBombs = new List<string>();
	private string mCurrentSmartBomb = null;
	private int[] mConsumables = new int[ConsumableNames.Length];
	/// <summary>
	/// Pickups from the current round are never written to the save file and are cleared at every
	/// round start and end.
	/// </summary>
	private int[] mTempConsumables = new int[ConsumableNames.Length];
	private int mHealthUpgrades = 0;
	private int mKeys = 0;
	/// <summary>
	/// Both StartRound and EndRound bump this value, so a slow-motion coroutine from an earlier
	/// round sees the change and stops.
	/// </summary>
	private int mRound = 0;
	
	public static Inventory Instance
	{
		get
		{
			if(sInstance == null)
			{
				sInstance = new Inventory();
			}
			return sInstance;
		}
	}
	
	private Inventory()
	{
		SetDefaults();
	}
	
	/// <summary>
	/// Runs from the constructor and after a failed load; it resets the saved state but leaves
	/// mRound and the economy untouched.
	/// </summary>
	private void SetDefaults()
	{
		mOwnedWeapons.Clear();
		mOwnedWeapons.Add(DefaultPrimaryWeapon);
		mOwnedWeapons.Add(DefaultSecondaryWeapon);
		mEquipedWeapons[0] = DefaultPrimaryWeapon;
		mEquipedWeapons[1] = DefaultSecondaryWeapon;
		mSmartBombs.Clear();
		mSmartBombs.Add(DefaultSmartBomb);
		mCurrentSmartBomb = DefaultSmartBomb;
		System.Array.Clear(mConsumables, 0, mConsumables.Length);
		ClearTempConsumables();
		mHealthUpgrades = 0;
		mKeys = 0;
	}
	
	public Economy GetEconomy()
	{
		if(mEconomy == null)
		{
			mEconomy = new Economy();
		}
		return mEconomy;
	}
	
	public int Keys
	{
		get { return mKeys; }
		set { mKeys = value; }
	}
	
	#region round
	public int currencyEarned
	{
		get { return GetEconomy().currencyEarned; }
	}
	
	public void StartRound()
	{
		mRound++;
		ClearTempConsumables();
		GetEconomy().StartRound();
	}
	
	public void EndRound()
	{
		mRound++;
		ClearTempConsumables();
		GetEconomy().EndRound();
	}
	
	public void HandleKill(Vector3 pos, int gaugeCurrency)
	{
		GetEconomy().HandleKill(pos, gaugeCurrency);
	}
	#endregion
	
	#region weapons
	public bool IsWeaponOwned(string name)
	{
		return mOwnedWeapons.Contains(name);
	}
	
	public void AddOwnedWeapon(string name)
	{
		// Null, empty and duplicate names are ignored, so each owned weapon appears once.
		if(!string.IsNullOrEmpty(name) && !mOwnedWeapons.Contains(name))
		{
			mOwnedWeapons.Add(name);
		}
	}
	
	public string[] GetEquipedWeapons()
	{
		// Returns the live array, so writing into it changes the equipped weapons directly.
		return mEquipedWeapons;
	}
	
	public void SetEquipedWeapon(string name, int slot)
	{
		if(slot >= 0 && slot < mEquipedWeapons.Length)
		{
			mEquipedWeapons[slot] = name;
		}
	}
	
	public bool IsWeaponEquiped(string name)
	{
		return System.Array.IndexOf(mEquipedWeapons, name) >= 0;
	}
	#endregion
	
	#region smart bombs
	public bool IsSmartBombOwned(string name)
	{
		return mSmartBombs.Contains(name);
	}
	
	public void AddSmartBomb(string name)
	{
		if(!string.IsNullOrEmpty(name) && !mSmartBombs.Contains(name))
		{
			mSmartBombs.Add(name);
		}
	}
	
	public string GetCurrentSmartBomb()
	{
		return mCurrentSmartBomb;
	}
	
	public void SetCurrentSmartBomb(string name)
	{
		mCurrentSmartBomb = name;
	}
	#endregion
	
	#region health upgrades
	public int NumPurchasedHealthUpgrades
	{
		get { return mHealthUpgrades; }
	}
	
	public int NumTotalHealthUpgrades
	{
		get { return TotalHealthUpgrades; }
	}
	
	public void UpgradeHealth()
	{
		if(mHealthUpgrades < TotalHealthUpgrades)
		{
			mHealthUpgrades++;
		}
	}
	
	public int GetHealthFromPurchasedUpgrades()
	{
		return mHealthUpgrades;
	}
	#endregion
	
	#region consumables
	// stashOnly: only what the player bought or banked; tempOnly: only what was picked up this round
	public int GetConsumableID(string name)
	{
		// Unknown names give -1, which every ID-based method here treats as invalid: zero
		// quantity, false, or no change.
		return System.Array.IndexOf(ConsumableNames, name);
	}
	
	private static bool IsConsumableID(int id)
	{
		return id >= 0 && id < ConsumableNames.Length;
	}
	
	public int GetConsumableQuantity(string name)
	{
		return GetConsumableQuantity(name, true, false);
	}
	
	public int GetConsumableQuantity(string name, bool stashOnly, bool tempOnly)
	{
		return GetConsumableQuantity(GetConsumableID(name), stashOnly, tempOnly);
	}
	
	/// <summary>
	/// With both flags false, the stash and temp counts are summed; stash 2 and temp 1 give 3,
	/// stashOnly gives 2, tempOnly gives 1, and both flags true give 0.
	/// </summary>
	private int GetConsumableQuantity(int id, bool stashOnly, bool tempOnly)
	{
		if(!IsConsumableID(id))
		{
			return 0;
		}
		int quantity = 0;
		if(!tempOnly)
		{
			quantity += mConsumables[id];
		}
		if(!stashOnly)
		{
			quantity += mTempConsumables[id];
		}
		return quantity;
	}
	
	public bool ConsumableContainsQuantity(string name, int quantity)
	{
		return ConsumableContainsQuantity(GetConsumableID(name), quantity, true, false);
	}
	
	public bool ConsumableContainsQuantity(int id, int quantity, bool stashOnly, bool tempOnly)
	{
		return IsConsumableID(id) && GetConsumableQuantity(id, stashOnly, tempOnly) >= quantity;
	}
	
	public void AddConsumableQuantity(string name, int quantity)
	{
		// This overload adds to the stash; temporary pickups need the ID overload with toTemp.
		AddConsumableQuantity(GetConsumableID(name), quantity, false);
	}
	
	public void AddConsumableQuantity(int id, int quantity, bool toTemp)
	{
		if(!IsConsumableID(id))
		{
			return;
		}
		if(toTemp)
		{
			mTempConsumables[id] += quantity;
		}
		else
		{
			mConsumables[id] += quantity;
		}
	}
	
	// what was picked up this round goes first
	public void RemoveConsumableQuantity(int id, int quantity, bool stashOnly, bool tempOnly)
	{
		if(!IsConsumableID(id))
		{
			return;
		}
		if(!stashOnly)
		{
			// The temporary pool is drained first; removing 3 with temp 1 and stash 5 leaves temp
			// 0 and stash 3. With tempOnly, any amount beyond the temp count is dropped, and the
			// stash is clamped at 0.
			int fromTemp = Mathf.Min(quantity, mTempConsumables[id]);
			mTempConsumables[id] -= fromTemp;
			quantity -= fromTemp;
		}
		if(!tempOnly)
		{
			mConsumables[id] = Mathf.Max(mConsumables[id] - quantity, 0);
		}
	}
	
	public bool UseConsumable(string name, int quantity, bool stashOnly, bool tempOnly)
	{
		return UseConsumable(GetConsumableID(name), quantity, stashOnly, tempOnly);
	}
	
	public bool UseConsumable(int id, int quantity, bool stashOnly, bool tempOnly)
	{
		// The effect runs before the count is removed, so when ApplyConsumable returns false,
		// nothing is consumed and no analytics event is sent.
		if(!ConsumableContainsQuantity(id, quantity, stashOnly, tempOnly) || !ApplyConsumable(ConsumableNames[id]))
		{
			return false;
		}
		RemoveConsumableQuantity(id, quantity, stashOnly, tempOnly);
		Game.Instance.Analytic_DidUseConsumable(ConsumableNames[id]);
		return true;
	}
	
	private bool ApplyConsumable(string name)
	{
		Game game = Game.Instance;
		if(game == null)
		{
			return false;
		}
		switch(name)
		{
		case GaugeBoost:
			ForceGauge gauge = game.cutManager.forceGauge;
			gauge.AddCharge(gauge.GetChargeAtFull(false), false);
			return true;
		case HealthPack:
			game.RemoveHealth(-1);
			return true;
		case SecondaryAmmo:
			Weapon secondaryWeapon = Armory.Instance.GetSecondaryWeapon();
			if(secondaryWeapon == null || !Armory.Instance.UseSecondaryWeapon(true))
			{
				return false;
			}
			secondaryWeapon.SetIsUsingAmmo(true);
			return true;
		case SlowMotion:
			if(!game.BeginSlowTime())
			{
				return false;
			}
			// The coroutine receives the current round so it can detect when the round changes.
			game.StartCoroutine(EndSlowMotion(game, mRound));
			return true;
		case Resurrect:
			game.RemoveHealth(game.CurrentHealth - game.TotalHealth);
			game.gameMode.SetIsLastWave(false, 0f);
			Armory.Instance.DisableWeaponInput(false);
			return true;
		}
		return false;
	}
	
	private IEnumerator EndSlowMotion(Game game, int round)
	{
		float time = 0f;
		// Only unpaused frames add game.GetRealDeltaTime() to the timer, so pauses don't count
		// toward SlowMoLength.
		while(time < SlowMoLength)
		{
			yield return null;
			// A round change from StartRound or EndRound ends the coroutine without calling
			// EndSlowTime.
			if(round != mRound)
			{
				yield break;
			}
			if(!game.isPaused)
			{
				time += game.GetRealDeltaTime();
			}
		}
		// EndSlowTime is retried every frame until it returns true, stopping early if the round
		// changes.
		while(round == mRound && !game.EndSlowTime())
		{
			yield return null;
		}
	}
	
	private void ClearTempConsumables()
	{
		System.Array.Clear(mTempConsumables, 0, mTempConsumables.Length);
	}
	#endregion
	
	public int NumEquipableItemsAvailableToPurchase()
	{
		int count = 0;
		// Counts unowned Melee, HeavyWeapons and Gauge items whose keysRequired is within the
		// user's total keys; Supplies and Currency items are not counted.
		int keys = User.MainUser().GetTotalUserKeys();
		StoreCategory.StoreCategories[] categories = { StoreCategory.StoreCategories.Melee, StoreCategory.StoreCategories.HeavyWeapons, StoreCategory.StoreCategories.Gauge };
		for(int i = 0; i < categories.Length; i++)
		{
			MTools.MArray items = PurchaseManager.Instance.GetItemsForCategory(categories[i].ToString());
			if(items == null)
			{
				continue;
			}
			for(int j = 0; j < items.count(); j++)
			{
				StoreItem item = items.objectAtIndex(j) as StoreItem;
				if(item != null && item.keysRequired <= keys && !item.IsOwned())
				{
					count++;
				}
			}
		}
		return count;
	}
	
	#region GameFileBase
	public override string FileID()
	{
		return "INV";
	}
	
	public override short FileVersion()
	{
		return 0;
	}
	
	public override void OnFailToLoad()
	{
		SetDefaults();
	}
	
	public override void Read(GameFile.GameFileReader file)
	{
		// The field order must match Write exactly: keys, owned weapons, equipped slots, smart
		// bombs, current bomb, consumable name/count pairs, and health upgrades.
		mKeys = file.ReadInt();
		ReadList(file, mOwnedWeapons);
		int equiped = file.ReadInt();
		for(int i = 0; i < equiped; i++)
		{
			// SetEquipedWeapon ignores slots past the second, but their strings are still read so
			// the stream stays aligned.
			SetEquipedWeapon(file.ReadString(), i);
		}
		ReadList(file, mSmartBombs);
		mCurrentSmartBomb = file.ReadString();
		int consumables = file.ReadInt();
		// Stash counts are cleared first, so a consumable missing from the file ends at zero;
		// unknown names are read and skipped.
		System.Array.Clear(mConsumables, 0, mConsumables.Length);
		for(int i = 0; i < consumables; i++)
		{
			int id = GetConsumableID(file.ReadString());
			int quantity = file.ReadInt();
			if(id >= 0)
			{
				mConsumables[id] = quantity;
			}
		}
		mHealthUpgrades = file.ReadInt();
	}
	
	public override void Write(GameFile.GameFileWriter file)
	{
		file.Write(mKeys);
		WriteList(file, mOwnedWeapons);
		file.Write(mEquipedWeapons.Length);
		for(int i = 0; i < mEquipedWeapons.Length; i++)
		{
			file.Write(mEquipedWeapons[i] ?? string.Empty);
		}
		WriteList(file, mSmartBombs);
		file.Write(mCurrentSmartBomb ?? string.Empty);
		// Consumables are saved by name with their counts, so Read maps them through
		// ConsumableNames rather than by position.
		file.Write(ConsumableNames.Length);
		for(int i = 0; i < ConsumableNames.Length; i++)
		{
			file.Write(ConsumableNames[i]);
			file.Write(mConsumables[i]);
		}
		file.Write(mHealthUpgrades);
	}
	
	private static void ReadList(GameFile.GameFileReader file, List<string> list)
	{
		list.Clear();
		int count = file.ReadInt();
		for(int i = 0; i < count; i++)
		{
			list.Add(file.ReadString());
		}
	}
	
	private static void WriteList(GameFile.GameFileWriter file, List<string> list)
	{
		file.Write(list.Count);
		for(int i = 0; i < list.Count; i++)
		{
			file.Write(list[i]);
		}
	}
	#endregion
}
