/*
 * Holds one purchasable store entry on top of PurchaseManager.PurchaseData and maps its own
 * property names onto the base storage: purchaseString to purchaseID, displayName to name, the
 * soft cost to priceAmount[0] and the hard cost to priceAmount[1]. Setting storeCategory also
 * stores the category's name in productStoreCatgory. The query methods check Inventory and the
 * main User to decide whether an item is affordable, owned, equipped or maxed. StoreGUI and
 * StoreItemOverlay use these answers to filter the list and choose which buttons to show.
 */
using UnityEngine;
//this is a data structure that holds item a user can purchase in one of the game stores

[System.Serializable]
public class StoreItem : PurchaseManager.PurchaseData
{
    /// <summary>
    /// Backing field for storeCategory; it is set only through the property, so productStoreCatgory
    /// stays in step.
    /// </summary>
    private StoreCategory.StoreCategories mStoreCategory;
    public string iconSprite;
    public string shortDescription;
    /// <summary>
    /// Set to -1 by the dollar-priced constructor, which lets any key count pass the check in
    /// StoreGUI.DisplayItemOverlay.
    /// </summary>
    public int keysRequired;
    /// <summary>
    /// Only the dollar-priced constructor can make this above 0; StoreItemOverlay then shows a
    /// money price instead of a currency icon.
    /// </summary>
    public float costInDollars;
    /// <summary>
    /// comboLevel and timeInSeconds are -1 unless a constructor takes them as arguments.
    /// </summary>
    public int comboLevel;
    public float timeInSeconds;

    /// <summary>
    /// Item with keys and soft and hard costs; costInDollars is 0.
    /// </summary>
    public StoreItem(
        StoreCategory.StoreCategories category,
        string sIconSprite,
        string sDisplayName, 
        string sShortDescription,
        string sDescription,
        int iKeysRequired,
        int iSoftCurrencyCost, 
        int iHardCurrencyCost, 
        string sPurchaseString)
    {
        this.storeCategory = category;
        this.iconSprite = sIconSprite;
        this.displayName = sDisplayName;
        this.description = sDescription;
        this.shortDescription = sShortDescription;
        this.keysRequired = iKeysRequired;
        this.softCurrencyCost = iSoftCurrencyCost;
        this.hardCurrencyCost = iHardCurrencyCost;
        this.costInDollars = 0;
        this.purchaseString = sPurchaseString;
        this.comboLevel = -1;
        this.timeInSeconds = -1;
    }
    /// <summary>
    /// Dollar-priced constructor: keys and soft cost are -1, so only hardCurrencyCost and
    /// costInDollars carry prices. For Currency items, hardCurrencyCost is the amount
    /// StoreGUI.CurrencyPurchaseResponse credits.
    /// </summary>
    public StoreItem(
        StoreCategory.StoreCategories category,
        string sIconSprite,
        string sDisplayName,
        string sShortDescription,
        string sDescription,
        int iHardCurrencyCost,
        float fCostInDollars,
        string sPurchaseString)
    {
        this.storeCategory = category;
        this.iconSprite = sIconSprite;
        this.displayName = sDisplayName;
        this.description = sDescription;
        this.shortDescription = sShortDescription;
        this.keysRequired = -1;
        this.softCurrencyCost = -1;
        this.hardCurrencyCost = iHardCurrencyCost;
        this.costInDollars = fCostInDollars;
        this.purchaseString = sPurchaseString;
        this.comboLevel = -1;
        this.timeInSeconds = -1;
    }

    /// <summary>
    /// Same as the first constructor plus a comboLevel; costInDollars is -1.
    /// </summary>
    public StoreItem(
        StoreCategory.StoreCategories category,
        string sIconSprite,
        string sDisplayName, 
        string sShortDescription,
        string sDescription,
        int iKeysRequired,
        int iComboLevel,
        int iSoftCurrencyCost,
        int iHardCurrencyCost,
        string sPurchaseString)
    {
        this.storeCategory = category;
        this.iconSprite = sIconSprite;
        this.displayName = sDisplayName;
        this.description = sDescription;
        this.shortDescription = sShortDescription;
        this.keysRequired = iKeysRequired;
        this.softCurrencyCost = iSoftCurrencyCost;
        this.hardCurrencyCost = iHardCurrencyCost;
        this.costInDollars = -1;
        this.purchaseString = sPurchaseString;
        this.comboLevel = iComboLevel;
        this.timeInSeconds = -1;
    }

    /// <summary>
    /// Adds both comboLevel and timeInSeconds; costInDollars is -1.
    /// </summary>
    public StoreItem(
        StoreCategory.StoreCategories category,
        string sIconSprite,
        string sDisplayName, string sShortDescription,
        string sDescription,
        int iKeysRequired,
        int iComboLevel,
        float fTimeInSeconds,
        int iSoftCurrencyCost,
        int iHardCurrencyCost,
        string sPurchaseString)
    {
        this.storeCategory = category;
        this.iconSprite = sIconSprite;
        this.displayName = sDisplayName; ;
        this.description = sDescription;
        this.shortDescription = sShortDescription;
        this.keysRequired = iKeysRequired;
        this.softCurrencyCost = iSoftCurrencyCost;
        this.hardCurrencyCost = iHardCurrencyCost;
        this.costInDollars = -1;
        this.purchaseString = sPurchaseString;
        this.comboLevel = iComboLevel;
        this.timeInSeconds = fTimeInSeconds;
    }
    public StoreCategory.StoreCategories storeCategory
    {
        get { return mStoreCategory; }
        set { mStoreCategory = value;
        
        // Mirrors the enum name into the base string field each time the category changes.
        productStoreCatgory = mStoreCategory.ToString();
        }
    }
    public string purchaseString
    {
        get { return purchaseID; }
        set { purchaseID = value; }
    }
    public string displayName
    {
        get { return name; }
        set { name = value; }
    }
    /// <summary>
    /// priceAmount must hold at least two entries before either cost is read or set: index 0 is the
    /// soft price and index 1 the hard price.
    /// </summary>
    public int softCurrencyCost
    {
        get { return priceAmount[0]; }
        set { priceAmount[0] = value; }
    }
    public int hardCurrencyCost
    {
        get { return priceAmount[1]; }
        set { priceAmount[1] = value; }
    }

    /**
     * User has the promise of... let's seeee, MONEY?!
     */
    public bool CanAfford()
    {
        // Currency packs always count as affordable and supplies need enough currency; weapons and
        // gauges also pass once owned.
        if (storeCategory == StoreCategory.StoreCategories.Currency)
        {
            return true;
        }
        else if (storeCategory == StoreCategory.StoreCategories.Supplies)
        {
            return this.HasResources();
        }
        else
        {
            return this.HasResources() || this.IsOwned();
        }
    }

    /**
     * Whether the user can buy nothing more of this item.
     */
    public bool IsMaxxed()
    {
        // Only supplies can be maxed: health upgrades when the purchased count reaches the total,
        // and other supplies when 99 or more are held. For example, holding 99 of a supply makes
        // this true, and StoreGUI then refuses to open the overlay.
        if (this.storeCategory == StoreCategory.StoreCategories.Supplies)
        {
            if (this.purchaseString == "UpgradeHealth")
            {
                return Inventory.Instance.NumPurchasedHealthUpgrades >= Inventory.Instance.NumTotalHealthUpgrades;

            }
            else
            {
                //non health supplies
                return Inventory.Instance.GetConsumableQuantity(this.purchaseString) >= 99;
            }
        }
        else
        {
            return false;
        }
    }

    public bool IsWeapon()
    {
        return this.storeCategory == StoreCategory.StoreCategories.Melee 
            || this.storeCategory == StoreCategory.StoreCategories.HeavyWeapons;
    }

    /**
     * THIS IS MY GUN!
     */
    public bool IsOwned()
    {
        // Currency packs are never owned. A supply is checked by passing 1 to
        // ConsumableContainsQuantity, and gauges and weapons are looked up in Inventory by
        // purchaseString.
        if (this.storeCategory == StoreCategory.StoreCategories.Currency)
        {
            return false;
        }
        else if (this.storeCategory == StoreCategory.StoreCategories.Supplies)
        {
            return Inventory.Instance.ConsumableContainsQuantity(this.purchaseString, 1);
        }
        else if (this.storeCategory == StoreCategory.StoreCategories.Gauge)
        {
            return Inventory.Instance.IsSmartBombOwned(this.purchaseString);
        }
        else
        {
            return Inventory.Instance.IsWeaponOwned(this.purchaseString);
        }

    }

    /**
     * Whether this item is currently equipped.
     */
    public bool IsEquipped()
    {
        // Items outside gauge, melee and heavy weapons are never equipped; a gauge is equipped
        // when it is the current smart bomb.
        if (!this.CanBeEquipped())
            return false;

        if (this.storeCategory == StoreCategory.StoreCategories.Gauge)
        {
            return this.purchaseString == Inventory.Instance.GetCurrentSmartBomb();
        }
        else
        {
            return Inventory.Instance.IsWeaponEquiped(this.purchaseString);
        }
    }

    /**
     * Does the user have, like, a bag of bills or a sack full o' teeth?
     */
    private bool HasResources()
    {
        // The soft cost is checked first, then the hard cost. A cost of 0 or -1 never counts, so
        // an item with neither cost above 0 returns false. For example, a hard cost of 10 with 12
        // hard currency returns true.
        if (this.softCurrencyCost > 0 && User.MainUser().GetSoftCurrency() >= this.softCurrencyCost)
        {
            return true;
        }
        else if (this.hardCurrencyCost > 0 && User.MainUser().GetHardCurrency() >= this.hardCurrencyCost)
        {
            return true;
        }
        return false;
    }


    /**
     * Controls when certain items are locked/unlocked.
     */
    public bool IsGaugeLocked()
    {
        return false;
    }

    public bool CanBeEquipped()
    {
        // Gauge, melee and heavy weapons are the only equippable categories; supplies and currency
        // are not.
        return (this.storeCategory == StoreCategory.StoreCategories.Gauge ||
            this.storeCategory == StoreCategory.StoreCategories.Melee ||
            this.storeCategory == StoreCategory.StoreCategories.HeavyWeapons);
    }
}
