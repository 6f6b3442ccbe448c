/*
 * Runs the store screen: a column of category buttons built from the categories array, a scroll
 * list of the selected category's items, and an overlay for buying or equipping one item. The
 * selected category is mirrored to GUIManager.Instance.storeCategory, and each change refills the
 * StoreList from PurchaseManager. Opening the overlay locks the list and the category buttons
 * until it closes. Purchases charge the user and update Inventory, while currency packs go to a
 * static Android Java call and are credited later by a callback. Enabling slides the panels in,
 * and CloseStore slides them out before GUIManager closes the store.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StoreGUI : MonoBehaviour
{
    private float verticalSpacing = 0.01f;
		
    public Transform categoryTransform = null;
    public Transform itemsTransform = null;
    /// <summary>
    /// Reparented under itemsTransform while either slide animation runs, so it moves with the
    /// items panel, and moved back under this object when AnimateIn ends.
    /// </summary>
    public Transform detachItemsTransform = null;
    /// <summary>
    /// Cleared and refilled on every PopulateScrollList call before being passed to
    /// StoreList.SetItems.
    /// </summary>
    private List<StoreItem> storeTempList = new List<StoreItem>();		//temp list used to populate store list
	
    //store category
    public tk2dButton categoryPrefab = null;                            //prefab used to create category buttons
    /// <summary>
    /// Sized to categories.Length in InitCategories, then compacted to hold only the buttons
    /// actually created; CategorySelected and the overlay code loop over every entry.
    /// </summary>
    private tk2dButton[] categoryButtons = null;	                    //category buttons used
    public StoreCategory[] categories = null;                           //store categories
    /// <summary>
    /// Seeded from GUIManager in Awake; CategorySelected writes every change back to GUIManager so
    /// the two stay equal.
    /// </summary>
    private StoreCategory.StoreCategories selectedCategory;
    public tk2dTextMesh categoryTitle = null;                           //text mesh that displays current category, ex 'MELEE'
	
    //store list
    private StoreList storeList = null;                                 

    //item overlay
    public StoreItemOverlay storeItemOverlay = null;                    //overlay used when an item is clicked on
    /// <summary>
    /// Non-null only while the overlay is open; CloseStoreItemOverlay clears it, so buy and equip
    /// code must read it before closing.
    /// </summary>
    private StoreItem itemDisplayed = null;                             //current item displayed in item overlay
    
	#region audio
	public AudioClip clipWindowOpen;
	public AudioClip clipWindowClose;
	#endregion
	
    //positions used for the animation in/out of the store
    private Vector3 categoryInPosition;
    private Vector3 categoryOutPosition;
    private Vector3 itemsInPosition;
    private Vector3 itemsOutPosition;

    private string[] amazonPurchases = null;
    /// <summary>
    /// Stays false until Start has run, so OnEnable skips its work before InitCategories has built
    /// the buttons and recorded the in positions.
    /// </summary>
    public bool wasStarted = false;
    /// <summary>
    /// Copies the category last chosen in GUIManager, so the buttons built in InitCategories show
    /// the right one as selected.
    /// </summary>
    void Awake()
    {
        if (GUIManager.Instance.storeCategory != selectedCategory)
        {
            selectedCategory = GUIManager.Instance.storeCategory;
        }
    }
	
    // Use this for initialization
    public void Start()
    {
        // Must run before the positions are read and before OnEnable, because OnEnable can call
        // CategorySelected, which loops over categoryButtons.
        InitCategories();
        categoryInPosition = categoryTransform.position;
        itemsInPosition = itemsTransform.position;
		
        // Unity calls OnEnable before Start, so that first call returned early; calling it here
        // runs the enable steps once setup is complete.
        wasStarted = true;
		OnEnable();
    }
	
	void OnEnable()
	{
		if(!wasStarted)
			return;
		
        // Hides the banner while the store is shown; OnDisable opens it again.
        Mobclix.CloseMobclixBanner();
		
        // The item overlay always starts hidden when the store opens.
        storeItemOverlay.gameObject.SetActiveRecursively(false);

        StartCoroutine(AnimateIn());

        InputManager.InputEnabled = true;
        // Picks up a category change made in GUIManager while the store was disabled;
        // CategorySelected also refills the list.
        if (GUIManager.Instance.storeCategory != selectedCategory)
        {
            CategorySelected(GUIManager.Instance.storeCategory);
        }
	}

    void OnDisable()
    {
        //show the banner again
        Mobclix.OpenMoblixBanner();
        //make sure all coroutines are stopped
        StopAllCoroutines();

    }
    private void InitCategories()
    {
        verticalSpacing *= GUIManager.screenScaleFactor;

        //count up how many items should be created. Skipping hard currency purchases if IAP is disabled
        bool currencyInappDisabled = ApplicationSettings.Instance.BoolWithKey("IAPIsDisabled");

        int numCategoriesAvailable = 0;
        for (int i = 0; i < categories.Length; i++)
        {
            if (currencyInappDisabled && categories[i].category == StoreCategory.StoreCategories.Currency)
            {
                continue;
            }
            numCategoriesAvailable++;
        }
        // Keeps the original indexes so categories[i] and categoryButtons[i] line up; slots for a
        // skipped Currency category stay null until the FindAll below removes them.
        categoryButtons = new tk2dButton[categories.Length];

        //init all store category buttons
        for (int i = 0; i < categories.Length; i++)
        {
            if (currencyInappDisabled && categories[i].category == StoreCategory.StoreCategories.Currency)
            {
                continue;
            }
            categoryButtons[i] = Instantiate(categoryPrefab) as tk2dButton;
            Transform myTransform = categoryButtons[i].transform;
            myTransform.parent = categoryTransform;
            myTransform.localScale = GUIManager.screenScale;

            //set sprites
            categoryButtons[i].buttonDownSprite = categories[i].selectedSprite;
            categoryButtons[i].buttonPressedSprite = categories[i].selectedSprite;
            categoryButtons[i].buttonUpSprite = categories[i].unselectedSprite;

            //set name and callback
            categoryButtons[i].ButtonPressedEvent += CategorySelected;
            // The button is named with the enum's name so that CategorySelected(tk2dButton) can
            // parse it back into a category.
            categoryButtons[i].name = categories[i].category.ToString();

            //set buttons to stay pressed, you need to do this because tk2dSpriterControl uses ButtonReleasedEvent to reset sprite
            categoryButtons[i].stayPressed = true;
			
            tk2dSprite mysprite = categoryButtons[i].GetComponent<tk2dSprite>();
            // Stacks buttons downward from categoryTransform by index times the scaled sprite
            // height; for example, index 2 with a sprite 0.3 high at scale factor 1 sits 0.6
            // below.
            myTransform.position = categoryTransform.position - new Vector3(0f, i * mysprite.mesh.bounds.size.y * GUIManager.screenScaleFactor, 0f);
			
            //set overly sprite
            tk2dSprite overlaySprite = categoryButtons[i].GetComponent<StoreCategoryItem>().overlaySprite;
            overlaySprite.spriteId = overlaySprite.GetSpriteIdByName(categories[i].overlaySprite);

            //set selecetd category sprite
            if (selectedCategory == categories[i].category)
            {
                mysprite.spriteId = mysprite.GetSpriteIdByName(categoryButtons[i].buttonDownSprite);
            }
            else
            {
                mysprite.spriteId = mysprite.GetSpriteIdByName(categoryButtons[i].buttonUpSprite);
            }

        }
        // Drops the null slots left for skipped categories, so later loops can index every entry
        // without null checks.
        categoryButtons = System.Array.FindAll(categoryButtons, btn => btn != null);
        // Title and list are built once here for the category set in Awake; later changes go
        // through CategorySelected.
        UpdateTitleText();
        PopulateScrollList();
    }
    /// <summary>
    /// ButtonPressedEvent handler that parses the pressed button's name, ignoring case, back into
    /// the enum; this works because InitCategories names each button with the enum's ToString.
    /// </summary>
    private void CategorySelected(tk2dButton b)
    {
        CategorySelected((StoreCategory.StoreCategories)System.Enum.Parse(typeof(StoreCategory.StoreCategories), b.name, true));
    }
    public void CategorySelected(StoreCategory.StoreCategories newSelectedCategory)
    {
        // Returning for the same category avoids rebuilding the list and re-pressing buttons when
        // the selected button is pressed again.
        if (newSelectedCategory == selectedCategory)
        {
            return;
        }

        selectedCategory = newSelectedCategory;

        //set the game's current category
        GUIManager.Instance.storeCategory = selectedCategory;

        //update the title
        UpdateTitleText();


        // Sets every other button to the up state and presses the chosen one only if it is not
        // already down, so only the selected category's button shows as pressed.
        for (int i = 0; i < categoryButtons.Length; i++)
        {
            StoreCategory.StoreCategories btnCat = (StoreCategory.StoreCategories)System.Enum.Parse(typeof(StoreCategory.StoreCategories), categoryButtons[i].name, true);

            if (btnCat != selectedCategory)
            {
                //if a button is in the down state, set it to the up state
                categoryButtons[i].UnPress();
            }
            else
            {
                //set currently selected category button to down state
                if (!categoryButtons[i].buttonDown)
                {
                    categoryButtons[i].Press();
                }
            }
        }

        //update custom scroll list
        PopulateScrollList();
    }
	
    private void PopulateScrollList()
    {
        PopulateScrollList(0);
    }
	
    private void PopulateScrollList(int scrollIndex)
    {
        // Looks up the StoreList child on first use and keeps it for later calls.
        if (!storeList)
        {
            storeList = GetComponentInChildren<StoreList>();
        }
        MTools.MArray items = PurchaseManager.Instance.GetItemsForCategory(selectedCategory.ToString());
        storeTempList.Clear();
       


        // i caches the item count once; j walks the items in the order PurchaseManager returns
        // them.
        for (int i = items.count(), j = 0; j < i; ++j)
        {
            StoreItem si = items.objectAtIndex(j) as StoreItem;
            // Currency packs are always listed. In Gauge, a smart bomb with a soft cost is hidden
            // once owned; in other categories, an owned weapon with a soft cost is hidden. Items
            // with no soft cost stay listed even when owned, for example a weapon with
            // softCurrencyCost 0 and hardCurrencyCost 20.
            if (selectedCategory != StoreCategory.StoreCategories.Currency)
            {
                if (selectedCategory == StoreCategory.StoreCategories.Gauge)
                {
                    if (si.softCurrencyCost > 0 && Inventory.Instance.IsSmartBombOwned(si.purchaseString))
                    {
                        continue;
                    }
                    else
                    {
                        storeTempList.Add(si);
                    }
                }
                else
                {
                    if (si.softCurrencyCost > 0 && si.IsWeapon() && Inventory.Instance.IsWeaponOwned(si.purchaseString))
                    {
                        continue;
                    }

                    storeTempList.Add(si);
                }

            }
            else
            {
                storeTempList.Add(si);
            }
        }
        storeList.SetItems(storeTempList);
    }
	
    private void UpdateTitleText()
    {
        // Does nothing when no title mesh is assigned.
        if (!categoryTitle)
            return;

        // Matches the selected category to its StoreCategory entry; if none matches, the old title
        // text stays.
        for (int i = 0; i < categories.Length; i++)
        {
            if (categories[i].category == selectedCategory)
            {
                categoryTitle.text = categories[i].displayName.ToUpper();
                // Commit applies the changed text to the tk2d mesh.
                categoryTitle.Commit();
            }
        }
        Debug.Log("categoryTitle.text: " + categoryTitle.text);
    }
	
    /*-----------------------------item overlay-------------------------------*/
    public void DisplayItemOverlay(StoreItem itemToDisplay)
    {
        //can't bring up overlay if store item can't update
        if (!storeList.allowListUpdate)
        {
            return;
        }
        // An item that needs more keys than the user holds ignores the click; for example,
        // keysRequired 5 with 3 keys does nothing. Items built with keysRequired -1 always pass.
        if (itemToDisplay.keysRequired > User.MainUser().GetTotalUserKeys())
        {
            return;
        }
		
        //don't display the overlay when this item is at its maximum
        if (itemToDisplay.IsMaxxed())
		{
            return;
		}
		
		if(clipWindowOpen)
			AudioManager.Play(clipWindowOpen);
		
        //disable category buttons
        for (int i = 0; i < categoryButtons.Length; i++)
		{
            // The category buttons stay disabled until CloseStoreItemOverlay turns them back on,
            // so the category cannot change under an open overlay.
            categoryButtons[i].enabled = false;
		}
		
        //start item overlay
        itemDisplayed = itemToDisplay;
        // itemDisplayed is set before the overlay shows because the buy and equip handlers read it
        // while the overlay is open.
        storeItemOverlay.gameObject.SetActiveRecursively(true);
        storeItemOverlay.UpdateStoreItem(itemToDisplay);

        //disable store list
        storeList.allowListUpdate = false;
    }
    /// <summary>
    /// Undoes DisplayItemOverlay: plays the close sound, turns the category buttons back on, clears
    /// itemDisplayed, hides the overlay and unlocks the list.
    /// </summary>
    private void CloseStoreItemOverlay()
    {
        // Returning when the overlay is already hidden lets several code paths call this without
        // replaying the sound or toggling state again.
        if (!storeItemOverlay.gameObject.active)
        {
            return;
        }
        
		//play sound
		if(clipWindowClose)
			AudioManager.Play(clipWindowClose);
		
        //enable category buttons
        for (int i = 0; i < categoryButtons.Length; i++)
            categoryButtons[i].enabled = true;
        

        //turn off overlay
        itemDisplayed = null;
        storeItemOverlay.gameObject.SetActiveRecursively(false);

        //enable store list
        storeList.allowListUpdate = true;
    }
    /// <summary>
    /// Sends the displayed item to the purchase routine for its category; categories not listed
    /// here do nothing.
    /// </summary>
    private void BuyItem()
    {
        switch (itemDisplayed.storeCategory)
        {
            case StoreCategory.StoreCategories.Currency:
                BuyCurrency();
                break;
            case StoreCategory.StoreCategories.Melee:
            case StoreCategory.StoreCategories.HeavyWeapons:
                BuyWeapon();
                break;
            case StoreCategory.StoreCategories.Gauge:
                BuyGauge();
                break;
            case StoreCategory.StoreCategories.Supplies:
                BuyConsumable();
                break;
        }
        // Non-currency routines close the overlay themselves and clear itemDisplayed, so this only
        // closes an overlay they left open. Currency purchases keep the overlay and itemDisplayed
        // until a callback credits them.
        if (itemDisplayed != null && itemDisplayed.storeCategory != StoreCategory.StoreCategories.Currency)
        {
            CloseStoreItemOverlay();
        }
    }
    /*-------------------------/itemOverlay------------------------*/
	
    private void BuyCurrency()
    {
        Debug.Log("itemDisplayed.purchaseID: " + itemDisplayed.purchaseID);
        // Hands the purchase ID to a static Java method named pay. Nothing is credited here;
        // crediting happens later in CurrencyPurchaseResponse.
        using (AndroidJavaClass androidclass = new AndroidJavaClass("com.lorrazo.altario.zombietoss.mm.ZombieTossActivity"))
        {
            string s = itemDisplayed.purchaseID;
            androidclass.CallStatic("pay", s);
        }
    }
    /// <summary>
    /// Treats data as an integer amount of hard currency; only a parsed value above 0 is credited,
    /// so "50" credits 50 while "abc" or "0" does nothing.
    /// </summary>
    public void promotion_callback(string data)
    {
        int price = 0;
        bool success = int.TryParse(data, out price);

        Debug.Log("Count: " + price);
     
        if (success && price > 0)
        {

            //temporarily change cost of item
            int originalPrice = itemDisplayed.hardCurrencyCost;
            // CurrencyPurchaseResponse credits itemDisplayed.hardCurrencyCost, so the parsed
            // amount is swapped in to credit it in place of the item's own amount.
            itemDisplayed.hardCurrencyCost = price;


            //do fake purchase
                CurrencyPurchaseResponse(true, null);

            //restore cost of item
                itemDisplayed.hardCurrencyCost = originalPrice;
        }

    }
    /// <summary>
    /// Reports success to CurrencyPurchaseResponse, which credits the displayed item's
    /// hardCurrencyCost and closes the overlay.
    /// </summary>
    public void iap_callback(string status)
    {
        CurrencyPurchaseResponse(true, null);
    }

    /// <summary>
    /// Shared end of a currency purchase. With no displayed item it only logs. On success it
    /// records the purchase, adds hardCurrencyCost to the user's hard currency and saves. On
    /// failure it shows a device message and logs the failure. Every path then closes the overlay.
    /// </summary>
    private void CurrencyPurchaseResponse(bool success, string error)
    {
        if (itemDisplayed == null)
        {
            Debug.Log("itemDisplayed is null" );
        }
            //successfuly bought something
            else if (success)
            {
                //record event
                Analytics.LogEvent("purchase_currency_success",
                    "name", itemDisplayed.displayName,
                    "quantity", itemDisplayed.hardCurrencyCost.ToString());

                Chartboost.RecordPlatformPurchase();

                //add in funds
                User.MainUser().AdjustHardCurrency(itemDisplayed.hardCurrencyCost);
                User.MainUser().SaveUserData();
            }
            else
            {
                //record event
                
				DialogManager.MainInstance().BringUpDeviceMessage("对不起，交易暂时无法完成");

                Analytics.LogEvent("purchase_currency_failed",
                    "name", itemDisplayed.displayName,
                    "quantity", itemDisplayed.hardCurrencyCost.ToString());
            }
		
        CloseStoreItemOverlay();
    }
    /// <summary>
    /// Maps a PurchaseManager status onto the response. A cancel logs the item name, or an empty
    /// name if the overlay already closed, and closes the overlay; eSuccess counts as success and
    /// any other status as failure.
    /// </summary>
    private void BuyCurrencyCallback(PurchaseManager.PurchaseStatus status, PurchaseManager.PurchaseData data)
    {
        if (status == PurchaseManager.PurchaseStatus.eCanceled)
        {
            string displayName = string.Empty;
            if (itemDisplayed != null)
            {
                displayName = itemDisplayed.displayName;
            }
            Analytics.LogEvent("purchase_currency_canceled",
                    "name", displayName);

            CloseStoreItemOverlay();
        }
        else
        {
            CurrencyPurchaseResponse(status == PurchaseManager.PurchaseStatus.eSuccess, null);
        }

    }
	
	//used to track purchasable items in the store that can be purchased with hard or soft currency
	private void PurchaseAnalytic()
	{
		// Reports hard currency and its price when hardCurrencyCost is above 0; otherwise it
		// reports the soft price.
		bool isHardCurrency = itemDisplayed.hardCurrencyCost > 0;
			
		Analytics.LogEvent ("purchase_product",
				"name", itemDisplayed.displayName,
				"currency_type", isHardCurrency ? "currency_hard" : "currency_soft",
				"price", isHardCurrency ?  itemDisplayed.hardCurrencyCost.ToString() : itemDisplayed.softCurrencyCost.ToString());
	}
    /// <summary>
    /// Charges the user, marks the weapon owned and equips it; EquipItem must run before
    /// CloseStoreItemOverlay because closing clears itemDisplayed.
    /// </summary>
    private void BuyWeapon()
    {
        PayForItem(itemDisplayed);
		
		PurchaseAnalytic();

        Inventory.Instance.AddOwnedWeapon(itemDisplayed.purchaseString);
        EquipItem(itemDisplayed);
		//in addition to the gun, you get 2 heavy missiles with your purchase
        if (itemDisplayed.storeCategory == StoreCategory.StoreCategories.HeavyWeapons)
        {
            Inventory.Instance.AddConsumableQuantity("Secondary_Ammo", 2); 
        }
        CloseStoreItemOverlay();

        // Rebuilding the list removes the weapon if it had a soft cost, because PopulateScrollList
        // hides owned soft-cost weapons.
        PopulateScrollList();
    }
	
    /// <summary>
    /// Charges the user, adds the smart bomb to the inventory and makes it current, then rebuilds
    /// the list so an owned gauge with a soft cost drops out.
    /// </summary>
    private void BuyGauge()
    {
        PayForItem(itemDisplayed);
		
		PurchaseAnalytic();
        
        Inventory.Instance.AddSmartBomb(itemDisplayed.purchaseString);
        Inventory.Instance.SetCurrentSmartBomb(itemDisplayed.purchaseString);
        CloseStoreItemOverlay();
       
        PopulateScrollList();
    }
	
    private void BuyConsumable()
    {
        //test: give items for free
        if (!ApplicationSettings.Instance.BoolWithKey("UnlockAllWeapons"))
        {
            PayForItem(itemDisplayed);
		}
		
		PurchaseAnalytic();
		
        //special case for health upgrades
        if (itemDisplayed.purchaseString == "UpgradeHealth")
        {
            Inventory.Instance.UpgradeHealth();
        }
        else
        {
            // Each purchase adds one unit; once 99 are held, IsMaxxed makes DisplayItemOverlay
            // refuse to open, which stops further buys.
            Inventory.Instance.AddConsumableQuantity(itemDisplayed.purchaseString, 1);
        }
        // Consumables stay listed after purchase, so the existing items are refreshed instead of
        // repopulated.
        storeList.UpdateItems();
        CloseStoreItemOverlay();
    }
	
    /// <summary>
    /// Equips the displayed item, then closes the overlay; the order matters because closing sets
    /// itemDisplayed to null.
    /// </summary>
    public void EquipItem()
    {
        EquipItem(itemDisplayed);
        CloseStoreItemOverlay();

        storeList.UpdateItems();
    }

    /// <summary>
    /// Returns false for items that cannot be equipped. A gauge becomes the current smart bomb; a
    /// weapon goes into slot 0, or slot 1 when it is a heavy weapon.
    /// </summary>
    private bool EquipItem(StoreItem item)
    {
        //dont equip if item cant be equipped
        if (!item.CanBeEquipped())
        {
            return false;
        }
        //gauge
        if (item.storeCategory == StoreCategory.StoreCategories.Gauge)
        {
            Inventory.Instance.SetCurrentSmartBomb(item.purchaseString);
            return true;
        }

        //otherwise this is a gun. figure out which slot it should go in the character wheel
        int slot = 0;
        //heavy guns go in slot 1
        if (item.storeCategory == StoreCategory.StoreCategories.HeavyWeapons)
        {
            slot = 1;

        }
        //equip item, we can get away with not adding the item because we only have access to owned weapons
        Inventory.Instance.SetEquipedWeapon(item.purchaseString, slot);
        Debug.Log("Equipping " + item.purchaseString + " in slot " + slot);
        return true;
    }

    /// <summary>
    /// Switches the store to the currency packs. CategorySelected already refills the list when the
    /// category changes; the extra PopulateScrollList covers the case where Currency was already
    /// selected and CategorySelected returned early.
    /// </summary>
    private void BuyMoney()
    {
        CloseStoreItemOverlay();
        CategorySelected(StoreCategory.StoreCategories.Currency);
        PopulateScrollList();
    }
	
    /// <summary>
    /// A positive soft cost is charged and the hard cost ignored. Otherwise a positive hard cost is
    /// charged, and with neither above 0 nothing is deducted. For example, soft 300 and hard 5
    /// charges only 300 soft.
    /// </summary>
    private void PayForItem(StoreItem item)
    {
        if (item.softCurrencyCost > 0)
        {
            User.MainUser().AdjustSoftCurrency(-item.softCurrencyCost);
        }
        else if (item.hardCurrencyCost > 0)
        {
            User.MainUser().AdjustHardCurrency(-item.hardCurrencyCost);
        }
    }
	
	//sequence of steps that closes the store
    private void CloseStore()
    {
        StartCoroutine(AnimateOut());
    }
	
    /*------------------------animate store--------------------------*/
    IEnumerator AnimateIn()
    {
        // Parenting the detached items under itemsTransform makes them slide with the items panel;
        // their world y is set to 0 first.
        detachItemsTransform.parent = itemsTransform;
        Vector3 newPos = detachItemsTransform.transform.position;
        newPos.y = 0;
        detachItemsTransform.transform.position = newPos;

        // Out positions lie off to the sides and scale with the screen: at screenScaleFactor 1 the
        // categories start at x -2, y -0.2 and the items at x 2.
        categoryOutPosition = new Vector3(-2f * GUIManager.screenScaleFactor, -0.2f * GUIManager.screenScaleFactor, categoryInPosition.z);
        itemsOutPosition = new Vector3(2f * GUIManager.screenScaleFactor, 0, itemsInPosition.z);
        // Only the category panel is placed here; the items panel moves to its out position on the
        // first UpdateAnimation call, where the eased value starts near 0.
        categoryTransform.position = categoryOutPosition;

        float startTime = Time.time;
        float animateTime = .25f;
        // Runs for 0.25 seconds, passing an eased value from 0 to 1 to UpdateAnimation each frame.
        while (Time.time < startTime + animateTime)
        {
            float lerp = iTween.Ease(iTween.EaseType.easeInOutQuad,0, 1f, (Time.time - startTime) / animateTime);
            UpdateAnimation(lerp,false);

            yield return null;
        }
        // Returns the detached items to this object; the final call snaps both panels to their
        // exact in positions because the loop can end short of 1.
        detachItemsTransform.parent = transform;
        UpdateAnimation(1f,false);
    }
    /// <summary>
    /// Mirror of AnimateIn that slides both panels out over 0.25 seconds, with the detached items
    /// kept under itemsTransform, and only then asks GUIManager to close the store.
    /// </summary>
    IEnumerator AnimateOut()
    {
        detachItemsTransform.parent =itemsTransform;

        categoryOutPosition = new Vector3(-2f * GUIManager.screenScaleFactor, -0.2f * GUIManager.screenScaleFactor, categoryInPosition.z);
        itemsOutPosition = new Vector3(2f * GUIManager.screenScaleFactor, 0, itemsInPosition.z);

        float startTime = Time.time;
        float animateTime = .25f;
        while (Time.time < startTime + animateTime)
        {
            float lerp = iTween.Ease(iTween.EaseType.easeInOutQuad, 0, 1f, (Time.time - startTime) / animateTime);
            UpdateAnimation(lerp,true);
            yield return null;
        }

        UpdateAnimation(1f,true);
        GUIManager.Instance.CloseStore();
    }
    /// <summary>
    /// Linear blend between in and out positions by val from 0 to 1: exit false moves from out to
    /// in, exit true from in to out. For example, val 0.5 on entry puts the categories halfway
    /// between the two positions.
    /// </summary>
    void UpdateAnimation(float val, bool exit)
    {
        if (exit)
        {
            categoryTransform.position = categoryInPosition + (categoryOutPosition - categoryInPosition) * val;
            itemsTransform.position = itemsInPosition + (itemsOutPosition - itemsInPosition) * val;
        }
        else
        {
            categoryTransform.position = categoryOutPosition + (categoryInPosition - categoryOutPosition) * val;
            itemsTransform.position = itemsOutPosition + (itemsInPosition - itemsOutPosition) * val;
        }
    }
    /*-----------------------/animate store--------------------------*/
	
}
