/*
 * Keeps one lazily built manager that loads a product table from the versioned "products" JSON
 * file, picks a platform purchase backend, and runs purchases through it. The private constructor
 * runs LoadPurchases, which reads the file before choosing a backend, because the file's
 * store_type entry decides which Android backend is created. LoadDelegate then lets outside code
 * add categories of PurchaseData. PurchaseProduct stores the caller's callback, saves the pending
 * product and award in PlayerPrefs, and passes the store ID to the backend. The backend's reply
 * comes back through RemotePurchaseReturned, and HandleRestoredProducePurchase replays a saved
 * record that no reply ever cleared.
 */
using System;
using UnityEngine;
using MTools.MCommon;
using MTools;

public class PurchaseManager
{
	private PurchaseManager() {
		LoadPurchases();
	}

	public enum PurchaseStatus {
		eSuccess,
		eFailed,
		eCanceled
	}
	
	public delegate void PurchaseStatusDelegate(PurchaseStatus status, PurchaseData data);
	public delegate void PurchaseStatusRemote(PurchaseStatus status, string productID);
	/// <summary>
	/// Set from the file's store_debug entry; when true, ProductID swaps every outgoing ID for one
	/// fixed test ID.
	/// </summary>
	public static bool DebugPurchaseID = false;
	
	public enum Currency {
		eSoft,
		eHard,
		eTotal
	}

	/// <summary>
	/// Called with the manager still under construction; sInstance is null during this call, so
	/// reading Instance inside it would construct a second manager.
	/// </summary>
	public static StandardDelegate_Object    LoadDelegate = null;
	public static StandardDelegate_Check	 CanPurchaseDelegate = null;
	public static StandardDelegate_Object	 HandlePurchaseRestored = null;
	public static string				 storeKey = null;
	/// <summary>
	/// The file's store_type entry overwrites this before a backend is chosen; calling SetStoreType
	/// later does not replace the backend already created.
	/// </summary>
	public static StoreType					storeType = StoreType.Other;
	/// <summary>
	/// True from a purchase request with a non-empty ID until the backend's reply reaches
	/// RemotePurchaseReturned.
	/// </summary>
	public bool IsPurchasing = false;
	
	private string[] mIapProducts = null;
	private MDictionary mProductKeys = null;
	/// <summary>
	/// Only one callback is held, so a second PurchaseProduct before the reply replaces the first
	/// caller's callback.
	/// </summary>
	private PurchaseStatusDelegate mPurchaseCallback = null;
	private static PurchaseManager sInstance = null;
	private PurchaseDelegate mPurchaseDelegate = null;
	private MDictionary mPurchaseCategory = null;

	public static bool IsInstantiated() {
		return (sInstance != null);
	}
		
	private static void ApplyUserPurchase(PurchaseData data, Currency currency) {
	}
	
	/// <summary>
	/// Scans every category in dictionary order and returns the first PurchaseData whose purchaseID
	/// equals id by string value; a null or unmatched id gives null.
	/// </summary>
	public PurchaseData FindPurchaseDataWithID(String id) {
		PurchaseData ret = null;
		MArray keys = null;
		MArray cat = null;
		int i = 0;
		int j = 0;
		int count = 0;
		int jcount = 0;
		PurchaseData data = null;

		if(id == null) { return ret; }

		keys =  mPurchaseCategory.allValues();
		count = keys.count();
		for(i = 0; i < count; i++) {
			cat = (MArray)keys.objectAtIndex(i);
			jcount = cat.count();
			for(j = 0; j < jcount; j++) {
				data = (PurchaseData)cat.objectAtIndex(j);
				if(data.purchaseID == id) {
					ret = data;
					break;
				}
			}
			if(ret != null) { break; }
		}
		return ret;
	}

	public bool CanPurchaseItem(PurchaseData item) {
		if(CanPurchaseDelegate == null) { return false; }
		return CanPurchaseDelegate(item);
	}
	
	public MArray CreatePurchaseCategory(string categoryName) {
		MArray category = null;
		if(String.IsNullOrEmpty(categoryName)) { return category; }
		category = new MArray();
		mPurchaseCategory.addValue(category, categoryName);
		return category;
	}

	public static PurchaseManager Instance {
		get {
			if(sInstance == null) {
				sInstance = new PurchaseManager();
			}
			return sInstance;
		}
	}

	/// <summary>
	/// PurchaseProduct and the restore check read element 1 of priceAmount, so an instance built
	/// with fewer than two currencies fails there.
	/// </summary>
	public class PurchaseData {
		public enum PurchaseType {
			eLocal,
			eRemote
		}
		public const int PriceNotAvailable = -1;
		public PurchaseType type = PurchaseType.eLocal;
		public string productStoreCatgory = null;
		public string name = null;
		public string description = null;
		public string purchaseID = null;
		public string[] priceString = null;
		public int[] priceAmount = null;
		
		public PurchaseData() {
			priceString = new string[2];
			priceAmount = new int[2];
		}
		
		public PurchaseData(int currencyCount) {
			priceString = new string[currencyCount];
			priceAmount = new int[currencyCount];
		}
	}

	public void SetStoreType(StoreType st)
	{
		storeType = st;
	}

	/// <summary>
	/// Also files each ID in mProductKeys under "key" plus the entry count at that moment; with
	/// three entries already loaded, the first new ID goes under key3.
	/// </summary>
	public void SetIAPProductIDs(string[] purchases) {
		int i = 0;
		int count = 0;
		if(purchases == null) { return; }
		mIapProducts = purchases;
		count = mIapProducts.Length;
		
		for(i = 0; i < count; i++) {
			mProductKeys.addValue_unsafe(mIapProducts[i], "key" + mProductKeys.count());
		}
	}

	public bool LoadPurchases() {
		mPurchaseCategory = new MDictionary();
		mProductKeys = new MDictionary();
		// Must run before the backend choice below, because it may overwrite storeType.
		LoadPurchasesFromPurchaseFile();

		// Editor runs always get the base PurchaseDelegate, as do Android builds whose store type
		// is neither Amazon nor GooglePlay.
		if(Application.platform == RuntimePlatform.Android && !Application.isEditor) {
			if (storeType == StoreType.Amazon)
			{
				mPurchaseDelegate = new PurchaseAmazon();
			}
			else if(storeType == StoreType.GooglePlay)
			{
				mPurchaseDelegate = new PurchaseAndroid();
			}
			else
			{
				mPurchaseDelegate = new PurchaseDelegate();
			}
		}
		else if((Application.platform == RuntimePlatform.IPhonePlayer) && !Application.isEditor) {
			mPurchaseDelegate = new PurchaseIOS();
		}
		else {
			mPurchaseDelegate = new PurchaseDelegate();
		}
		if(LoadDelegate != null) {
			LoadDelegate(this);
		}
		return true;
	}
	
	public MDictionary LoadPurchasesFromPurchaseFile() {
		MDictionary jsonData = null;
		MObject obj = null;
		MArray productArray = null;
		MDictionary productEntry = null;

		int i = 0;
		int count = 0;
		string temp = null;
		string key = null;

		if(mProductKeys == null) { return mProductKeys; }

		jsonData = MJson.LoadVersionedJSONFile("products", "system");

		if(jsonData == null) { return mProductKeys; }

		obj = (MObject)jsonData.objectWithKey("store_type");
		if(obj != null) {
			temp = obj.valueAsString();
			temp = temp.ToLower();

			if (temp == "amazon") {
				storeType = StoreType.Amazon;
			} else if (temp == "google") {
				storeType = StoreType.GooglePlay;
			} else if (temp == "none"){
				storeType = StoreType.None;
			} else {
				storeType = StoreType.Other;
			}
		}

		obj = (MObject)jsonData.objectWithKey("store_key");
		if(obj != null) {
			storeKey = obj.valueAsString();
		}
		obj = (MObject)jsonData.objectWithKey("store_debug");
		if(obj != null) {
			DebugPurchaseID = (obj.valueAsInt() != 0) ? true: false;
		}
		productArray = (MArray)jsonData.objectWithKey("products");
		if(productArray != null) {
			count = productArray.count();
			for(i = 0; i < count; i++) {
				productEntry = (MDictionary)productArray.objectAtIndex(i);
				// Each product entry is a one-pair object: its first key becomes the lookup key
				// and its first value the store ID; a null value is skipped.
				key = (string)productEntry.allKeys().objectAtIndex(0);
				obj = (MObject)productEntry.allValues().objectAtIndex(0);
				if(obj != null) {
					temp = obj.valueAsString();
					mProductKeys.addValue_unsafe(temp, key);
				}
			}
		}
		return mProductKeys;
	}
	
	public string ProductIDWithKey(string key) {
		if(String.IsNullOrEmpty(key)) {
			return null;
		}
		return (string)mProductKeys.objectWithKey(key);
	}
	
	/// <summary>
	/// With DebugPurchaseID set, every ID is replaced by the same test ID, whether or not it
	/// matches any category.
	/// </summary>
	string ProductID(string id)
	{
		if (DebugPurchaseID) 
		{
			var sep = ".";
			id = "android" + sep + "test" + sep + "purchased";
		}
		return id;
	}

	public MArray GetItemsForCategory(string category) {
		if(String.IsNullOrEmpty(category)) { return null; }
		return (MArray)mPurchaseCategory.objectWithKey(category);
	}
	
	public bool CanMakePurchases() {
		return mPurchaseDelegate.IsServiceActive() && mPurchaseDelegate.CanMakePurchases();
	}
	
	/// <summary>
	/// An unmatched ID gets a placeholder that holds only the ID. The pending flag and the saved
	/// record are cleared after the callback runs.
	/// </summary>
	private void RemotePurchaseReturned(PurchaseStatus status, string productID) {
		PurchaseData data = FindPurchaseDataWithID(productID);
		if(data == null) {
			data = new PurchaseData();
			data.purchaseID = ProductID(productID);
		}
		FirePurchaseDelegate(status, data);
		IsPurchasing = false;
		ClearProductPurchase();
	}

	public void SaveProductPurchase(string productID, int award) {
		PlayerPrefs.SetString("Purchase", productID + ":" + award.ToString());
		PlayerPrefs.Save();
	}

	public void ClearProductPurchase() {
		PlayerPrefs.SetString("Purchase", string.Empty);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Replays the record only if the product exists and its priceAmount[1] equals the saved award.
	/// A record without a colon or with a non-numeric award throws and is swallowed, and the record
	/// is cleared either way.
	/// </summary>
	public void HandleRestoredProducePurchase()
	{
		try
		{
			string saveData = PlayerPrefs.GetString("Purchase", string.Empty);
			if (string.IsNullOrEmpty (saveData))
				return;
			
			char[] delimiterChars = { ':' };
			string[] data = saveData.Split(delimiterChars);
			if(data == null)
				return;
			if(data.Length == 0)
				return;
				
			string productID = data[0];
			string tempAward = data[1];
			int award = Int32.Parse (tempAward);

			PurchaseData ownedData = FindPurchaseDataWithID(productID);
			if(ownedData != null && ownedData.priceAmount[1] == award)
			{
				if(HandlePurchaseRestored != null)
				{
					HandlePurchaseRestored(ownedData);
				}
			}
		}
		catch
		{
		}
		
		ClearProductPurchase();		
	}

	private void FirePurchaseDelegate(PurchaseStatus status, PurchaseData data) {
		if(mPurchaseCallback != null) {
			mPurchaseCallback(status, data);
		}
		mPurchaseCallback = null;
	}
	
	public void StartPurchaseService()	{
		if(mPurchaseDelegate == null) { return; }
		// Built from the key table in dictionary order, and only when no explicit list was set.
		if(mIapProducts == null) {
			int i = 0;
			int count = 0;
			count = mProductKeys.count();
			mIapProducts = new string[count];
			for(i = 0; i < count; i++) {
				mIapProducts[i] = (string)mProductKeys.objectAtIndex(i);
			}
		}
		mPurchaseDelegate.Start(mIapProducts);
	}
	
	public void StopPurchaseService()	{
		if(mPurchaseDelegate == null) { return; }
		mPurchaseDelegate.Shutdown();
	}
	
	public void PurchaseProduct(String productID) {
	    PurchaseProduct(productID, null);
	}
	
	/// <summary>
	/// An empty ID fails at once through RemotePurchaseReturned without reaching the backend, which
	/// also clears any saved record.
	/// </summary>
	public void PurchaseProduct(string productID, PurchaseStatusDelegate callback) {
		if(callback == null) {
			callback = DefaultPurchaseCallback;
		}

		mPurchaseCallback = callback;

		if(String.IsNullOrEmpty(productID)) {
			RemotePurchaseReturned(PurchaseStatus.eFailed, productID);
			return;
		}
		IsPurchasing = true;

		int award = 0;
		PurchaseData data = FindPurchaseDataWithID(productID);
		if(data != null)
			award = data.priceAmount[1];
		
		// Saved as "id:award" (for example "abc:25") before the backend is contacted, so a lost
		// reply can be replayed; an unknown ID saves award 0.
		SaveProductPurchase(productID, award);

		mPurchaseDelegate.PurchaseProduct(ProductID(productID), new PurchaseStatusRemote(this.RemotePurchaseReturned));
	}
	
	private void DefaultPurchaseCallback(PurchaseStatus status, PurchaseData data) {
	    if(status == PurchaseStatus.eSuccess)
	    {
	        ApplyUserPurchase(data, Currency.eSoft);
        }
    }
	
}
