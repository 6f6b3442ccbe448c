using System;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

public class StoreTests : GameTest
{
	// The store screen as the menu bundle would hold it: the list with its row prefab, the item overlay and its buttons.
	const string StoreBundle = @"
Store @GUI ; StoreGUI categoryTransform=&Store/Categories itemsTransform=&Store/Items detachItemsTransform=&Store/Items/Detach storeItemOverlay=&Store/Overlay
Store/Categories @GUI
Store/Items @GUI
Store/Items/Detach @GUI
Store/Items/Detach/List @GUI ; StoreList store=&Store containedObjectPrefab=&Row
Store/Overlay @GUI ; StoreItemOverlay displayName=&Store/Overlay/Name description=&Store/Overlay/Text icon=&Store/Overlay/Icon cost=&Store/Overlay/Cost costText=&Store/Overlay/Price buyButton=&Store/Overlay/Buy goldPurchaseButton=&Store/Overlay/Teeth equipButton=&Store/Overlay/Equip
Store/Overlay/Name @GUI ; tk2dTextMesh
Store/Overlay/Text @GUI ; tk2dTextMesh
Store/Overlay/Icon @GUI ; tk2dSprite
Store/Overlay/Cost @GUI ; tk2dSprite
Store/Overlay/Price @GUI ; tk2dTextMesh
Store/Overlay/Buy @GUI ; tk2dSprite ; BoxCollider ; tk2dButton targetObject=&Store messageName=""BuyItem""
Store/Overlay/Teeth @GUI ; tk2dSprite ; BoxCollider ; tk2dButton targetObject=&Store messageName=""BuyMoney""
Store/Overlay/Equip @GUI ; tk2dSprite ; BoxCollider ; tk2dButton targetObject=&Store messageName=""EquipItem""
Row @GUI ; tk2dSprite ; ScrollableButton ; StoreListItem button=&Row background=&Row displayName=&Row/Name descriptorText=&Row/Text icon=&Row/Icon moneyBacking=&Row/Backing moneyIcon=&Row/MoneyIcon moneyText=&Row/Money stamp=&Row/Stamp stampText=&Row/Stamp/Count usingEquipSprite=&Row/Using
Row/Name @GUI ; tk2dTextMesh
Row/Text @GUI ; tk2dTextMesh
Row/Icon @GUI ; tk2dSprite
Row/Backing @GUI ; tk2dSprite
Row/MoneyIcon @GUI ; tk2dSprite
Row/Money @GUI ; tk2dTextMesh
Row/Stamp @GUI ; tk2dSprite
Row/Stamp/Count @GUI ; tk2dTextMesh
Row/Using @GUI ; tk2dSprite
";

	static void BootToMenu(string save)
	{
		Player.Boot(Player.FindDataPath(), save);
		HeadlessPlayer.Frames(300);
	}

	static StoreGUI OpenStore()
	{
		AssetBundle bundle = AssetBundle.CreateFromMemory(Encoding.UTF8.GetBytes(StoreBundle)).assetBundle;
		GameObject store = (GameObject)UnityEngine.Object.Instantiate(bundle.Load("Store"));
		store.name = "Store";
		HeadlessPlayer.Frames(10);
		return store.GetComponent<StoreGUI>();
	}

	static StoreItem Item(string id)
	{
		return (StoreItem)PurchaseManager.Instance.FindPurchaseDataWithID(id);
	}

	static (bool, bool) Buttons(StoreGUI store)
	{
		return (store.storeItemOverlay.buyButton.gameObject.active, store.storeItemOverlay.goldPurchaseButton.gameObject.active);
	}

	[Fact]
	public void BuyingWithBillsTakesThePriceAndAddsTheItemAndTheBuyButtonNeedsTheBills()
	{
		BootToMenu(save);
		StoreGUI store = OpenStore();
		User.MainUser().AdjustSoftCurrency(1000);

		store.DisplayItemOverlay(Item(Inventory.HealthPack));
		Assert.Equal((true, false), Buttons(store));
		store.SendMessage("BuyItem");
		Assert.Equal(600, User.MainUser().GetSoftCurrency());
		Assert.Equal(1, Inventory.Instance.GetConsumableQuantity(Inventory.HealthPack));
		Assert.False(store.storeItemOverlay.gameObject.active);

		// 5000 bills for a health upgrade: no buy button, the gold teeth button instead
		store.DisplayItemOverlay(Item("UpgradeHealth"));
		Assert.Equal((false, true), Buttons(store));
	}

	[Fact]
	public void GoldTeethAreCreditedOnlyByTheStoresAnswer()
	{
		BootToMenu(save);
		StoreGUI store = OpenStore();
		HeadlessPlayer.SendMessage("Store", "iap_callback", "0");
		Assert.Equal(8, User.MainUser().GetHardCurrency());

		store.DisplayItemOverlay(Item("30000000000001"));
		Assert.Equal((true, false), Buttons(store));
		StringWriter log = new StringWriter();
		TextWriter stdout = Console.Out;
		Console.SetOut(log);
		try { store.SendMessage("BuyItem"); }
		finally { Console.SetOut(stdout); }
		Assert.Contains("ZombieTossActivity.CallStatic pay(30000000000001)", log.ToString());
		HeadlessPlayer.Frames(30);
		Assert.Equal(8, User.MainUser().GetHardCurrency());
		Assert.True(store.storeItemOverlay.gameObject.active);
		Assert.False(File.Exists(Path.Combine(save, "Data", "Saves", "UserSave.dat")));

		HeadlessPlayer.SendMessage("Store", "iap_callback", "0");
		Assert.Equal(18, User.MainUser().GetHardCurrency());
		Assert.False(store.storeItemOverlay.gameObject.active);
		Assert.True(File.Exists(Path.Combine(save, "Data", "Saves", "UserSave.dat")));
	}

	[Fact]
	public void ThePurchaseServiceFailsAndAPurchaseLeftPendingRestoresNothing()
	{
		Directory.CreateDirectory(Path.Combine(save, "system"));
		File.WriteAllText(Path.Combine(save, "system", "products.json"), "{\"store_type\":\"google\",\"products\":[{\"key0\":\"30000000000001\"}]}");
		PlayerPrefs.SetString("Purchase", "30000000000001:10");
		PlayerPrefs.Save();
		BootToMenu(save);
		Assert.Equal(8, User.MainUser().GetHardCurrency());
		Assert.Equal("", PlayerPrefs.GetString("Purchase"));

		PurchaseManager.PurchaseStatus? answer = null;
		PurchaseManager.Instance.PurchaseProduct("30000000000001", (status, data) => answer = status);
		Assert.Equal(PurchaseManager.PurchaseStatus.eFailed, answer);
		Assert.False(PurchaseManager.Instance.IsPurchasing);
		Assert.Equal("", PlayerPrefs.GetString("Purchase"));
		Assert.Equal(8, User.MainUser().GetHardCurrency());
	}
}
