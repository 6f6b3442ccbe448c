/*
 * Draws one store row: the StoreItem's name, description, icon, stamp count, and either its price
 * or its equip state. It also re-raises its ScrollableButton's presses as events that carry that
 * item. SetContent does all of the drawing. It commits text meshes only when their text changes,
 * and it switches renderers between the price display and the equip/using sprite. OnEnable makes
 * the stamp's active state match the last item again, because the list turns whole rows on and
 * off.
 */
using System;
using UnityEngine;

public class StoreListItem : ContainedObject
{
	public delegate void SongButtonHandlerDelegate(StoreItem selection);
	public event SongButtonHandlerDelegate ButtonPressedEvent;
	public event SongButtonHandlerDelegate ButtonPressedDoneEvent;

	#region public
	public ScrollableButton button;
	public tk2dSprite background;
	public tk2dTextMesh displayName;
	public tk2dTextMesh descriptorText;
	public tk2dSprite icon;
	public tk2dSprite moneyBacking;
	public tk2dSprite moneyIcon;
	public tk2dTextMesh moneyText;
	public tk2dSprite stamp;
	public tk2dTextMesh stampText;
	public tk2dSprite usingEquipSprite;
	#endregion public
	
	private StoreItem myStoreItem;
	private static string softCurrencyIcon = "icon_bills_sm";
	private static string hardCurrencyIcon = "icon_tooth_sm";
	private static string keyIcon = "icon_keys_sm";
	private static string equipIcon = "btn_equip";
	private static string usingIcon = "btn_using";

	private Vector3 normalTextScale;
	private Vector3 freeTeethScale;
	
	private void Awake()
	{
		// The lambdas drop the button argument and raise the events with whatever item SetContent
		// stored last; before the first call that item is null.
		button.ButtonPressedDoneEvent += (ScrollableButton b) => {
			ButtonPressedDone(); return;
		};
		
		button.ButtonPressedEvent += (ScrollableButton b) => {
			ButtonPressed(); return;
		};
		
		// Both scales start from the name's scale in the prefab, and freeTeethScale is made 20%
		// larger, e.g. (1,1,1) becomes (1.2,1.2,1).
		normalTextScale = freeTeethScale = displayName.transform.localScale;
		freeTeethScale *= 1.2f;
	}
	
	public void SetContent(StoreItem storeItem) {
		// A null item leaves the previous item and all visuals unchanged; StoreList hides the row
		// itself in that case.
		if(storeItem == null) return;
		myStoreItem = storeItem;
		
		// Commit rebuilds the text mesh, so it is skipped when the text is already the same.
		if(displayName.text != myStoreItem.displayName) {
			displayName.text = myStoreItem.displayName;
			displayName.Commit();
		}
		
		if(descriptorText.text != myStoreItem.shortDescription) {
			descriptorText.text = myStoreItem.shortDescription;
			descriptorText.Commit();		
		}
		
		Vector3 namePosition = displayName.transform.localPosition;
		// The name's height and scale are reset on every call because rows are reused for
		// different items; the "777" branch then overrides both.
		namePosition.y = 0.2320583f;
		displayName.transform.localScale = normalTextScale;
		
		if(storeItem.purchaseID.Equals("777"))
		{
			namePosition.y = 0.1f;
			displayName.transform.localScale = freeTeethScale;
			moneyBacking.gameObject.SetActiveRecursively(false);
			moneyIcon.gameObject.SetActiveRecursively(false);
			moneyText.gameObject.SetActiveRecursively(false);
		}
		displayName.transform.localPosition = namePosition;
		
		if(storeItem.storeCategory == StoreCategory.StoreCategories.Supplies) {
			if(!stamp.gameObject.active) {
				stamp.gameObject.SetActiveRecursively(true);
			}

			// GetStampText also sets the stamp sprite as a side effect, so it runs for this
			// comparison even when the text already matches.
			if(stampText.text != GetStampText(storeItem)) {
				stampText.text = GetStampText(storeItem);
				stampText.Commit();
			}
		} else if(stamp.gameObject.active) {
			stamp.gameObject.SetActiveRecursively(false);
		}
	
		string moneyString = string.Empty;
		// If the user has too few total keys, the row shows a lock icon, a key icon and the number
		// of keys required, and it greys the background to 145/255 (about 0.57).
		if(myStoreItem.keysRequired > User.MainUser().GetTotalUserKeys()) {
			icon.spriteId = icon.GetSpriteIdByName("icon_locked");
			moneyIcon.spriteId = moneyIcon.GetSpriteIdByName(keyIcon);
			moneyString = myStoreItem.keysRequired.ToString();
			float c = 145f/255f;
			background.color = new Color(c,c,c,255);			
			ShowMoney();
		} else {
			icon.spriteId = icon.GetSpriteIdByName(myStoreItem.iconSprite);
			background.color = Color.white;
			// An owned item that can be equipped hides its price and shows either the "using"
			// sprite or the "equip" sprite.
			if(myStoreItem.CanBeEquipped() && myStoreItem.IsOwned()) {
				HideMoney();
				if(myStoreItem.IsEquipped()) {
					usingEquipSprite.spriteId = usingEquipSprite.GetSpriteIdByName(usingIcon);
				} else {
					usingEquipSprite.spriteId = usingEquipSprite.GetSpriteIdByName(equipIcon);
				}
			} else {
				ShowMoney();
				// The price follows a priority order. A real-money cost comes first, shown with no
				// icon and a suffix. Then comes the soft currency cost. Otherwise the hard
				// currency cost is shown, even when it is zero.
				if(storeItem.costInDollars > 0f) {
					moneyIcon.renderer.enabled = false;
					moneyString = string.Format("{0}元", storeItem.costInDollars);
				} else if(storeItem.softCurrencyCost > 0) {
					moneyIcon.renderer.enabled = true;
					moneyIcon.spriteId = moneyIcon.GetSpriteIdByName(softCurrencyIcon);
					moneyString = storeItem.softCurrencyCost.ToString();
				} else {
					moneyIcon.renderer.enabled = true;
					moneyIcon.spriteId = moneyIcon.GetSpriteIdByName(hardCurrencyIcon);
					moneyString = storeItem.hardCurrencyCost.ToString();
				}
			}
		}
		
		// On the owned-equippable path moneyString stays empty, so the price text is cleared.
		if(moneyString != moneyText.text) {
			moneyText.text = moneyString;
			moneyText.Commit();
		}
	}	

	private void ButtonPressed()
	{
		if(ButtonPressedEvent != null) {
			ButtonPressedEvent(myStoreItem);
		}
	}
	
	private void ButtonPressedDone()
	{
		if(ButtonPressedDoneEvent != null) {
			ButtonPressedDoneEvent(myStoreItem);
		}
	}
	
	private string GetStampText(StoreItem item)
	{
		switch(item.storeCategory) {
		case StoreCategory.StoreCategories.Supplies:
			// For supplies, the stamp shows a max sprite once the item is maxed, and the normal
			// stamp otherwise.
			if(item.IsMaxxed()) {
				stamp.spriteId = stamp.GetSpriteIdByName("item_max");
			} else {
				stamp.spriteId = stamp.GetSpriteIdByName("item_stamp");
			}
			
			// Health upgrades show purchased over total, such as "2/5". Other supplies show the
			// quantity currently held.
			if(item.purchaseString == "UpgradeHealth") {
				return Inventory.Instance.NumPurchasedHealthUpgrades.ToString()+"/"+Inventory.Instance.NumTotalHealthUpgrades.ToString();
			}
			return Inventory.Instance.GetConsumableQuantity(item.purchaseString, false, false).ToString();
		}
		
		return string.Empty;
	}
	
	private void HideMoney()
	{
		EnableRenderers(new Renderer[]{moneyText.renderer, moneyBacking.renderer, moneyIcon.renderer}, false);
		EnableRenderers(new Renderer[]{usingEquipSprite.renderer}, true);
	}
	
	private void ShowMoney()
	{
		EnableRenderers(new Renderer[]{moneyText.renderer, moneyBacking.renderer, moneyIcon.renderer}, true);
		EnableRenderers(new Renderer[]{usingEquipSprite.renderer}, false);
	}
	
	private void EnableRenderers(Renderer[] renderers, bool toEnable)
	{
		foreach (Renderer r in renderers)
		{
			// A renderer is written only when its state actually differs.
			if (r.enabled != toEnable)
			{
				r.enabled = toEnable;
			}
		}
	}
	
	private void OnEnable()
	{
		if(myStoreItem != null) {
			// Reactivating a row with SetActiveRecursively also turns the stamp on, so stamp
			// visibility is reapplied here for supplies only.
			if(stamp.gameObject.active != (myStoreItem.storeCategory == StoreCategory.StoreCategories.Supplies)) {
				stamp.gameObject.SetActiveRecursively(myStoreItem.storeCategory == StoreCategory.StoreCategories.Supplies);
			}
		}
	}
}
