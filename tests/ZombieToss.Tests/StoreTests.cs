/*
 * Drives the store screen with simulated taps at fixed screen coordinates, then checks currencies,
 * inventory, equipped weapons and save files. OpenStore expects the booted chapter menu, and Pick
 * expects the open store, because each one taps positions on the screen that the step before it
 * leaves up. Gold teeth are credited only when an iap_callback message arrives.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class StoreTests : GameTest
{
	// the chapter menu's store button (bottom right)
	internal static StoreGUI OpenStore()
	{
		HeadlessPlayer.Tap(896, 48);
		HeadlessPlayer.Frames(30);
		// Waits 30 frames for the store to open, then returns the first StoreGUI found, which is
		// null if none opened.
		return (StoreGUI)UnityEngine.Object.FindObjectOfType(typeof(StoreGUI));
	}

	// a category tab (left column), then a row of the list
	internal static void Pick(float categoryY, float rowY)
	{
		HeadlessPlayer.Tap(112, categoryY);
		HeadlessPlayer.Frames(10);
		HeadlessPlayer.Tap(700, rowY);
		HeadlessPlayer.Frames(10);
	}

	static StoreItem Item(string id)
	{
		return (StoreItem)PurchaseManager.Instance.FindPurchaseDataWithID(id);
	}

	static (bool, bool) Buttons(StoreGUI store)
	{
		// The first flag is the bills buy button and the second is the gold teeth button, so
		// (true, false) means only the bills button shows.
		return (store.storeItemOverlay.buyButton.gameObject.active, store.storeItemOverlay.goldPurchaseButton.gameObject.active);
	}

	[Fact]
	public void BuyingWithBillsTakesThePriceAndAddsTheItemAndTheBuyButtonNeedsTheBills()
	{
		BootToMenu();
		StoreGUI store = OpenStore();
		User.MainUser().AdjustSoftCurrency(200);

		Pick(240, 387);	// Supplies, the health pack
		Assert.Equal((true, false), Buttons(store));
		HeadlessPlayer.Tap(368, 176);
		// The grant of 200 minus the health pack's price leaves 180. The purchase takes effect on
		// the tap itself, with no frame advanced.
		Assert.Equal(180, User.MainUser().GetSoftCurrency());
		Assert.Equal(1, Inventory.Instance.GetConsumableQuantity(Inventory.HealthPack));
		Assert.False(store.storeItemOverlay.gameObject.active);

		// 250 bills for a health upgrade: no buy button, the gold teeth button instead
		store.DisplayItemOverlay(Item("UpgradeHealth"));
		Assert.Equal((false, true), Buttons(store));
	}

	[Fact]
	public void TheEquipButtonMakesAnOwnedWeaponThePrimaryAndItIsKeptAfterARelaunch()
	{
		BootToMenu();
		// the machete bought as BuyWeapon does it, owned and equipped, and saved; a weapon bought with bills leaves the list
		Inventory.Instance.AddOwnedWeapon("Machete");
		Inventory.Instance.SetEquipedWeapon("Machete", 0);
		User.MainUser().SaveUserData();
		StoreGUI store = OpenStore();

		Pick(480, 513);	// Melee, the butcher knife
		Assert.True(store.storeItemOverlay.equipButton.gameObject.active);
		Assert.Equal((false, false), Buttons(store));
		HeadlessPlayer.Tap(368, 176);
		// A tap at the same spot as the buy button equips the knife, replacing the machete in slot
		// 0.
		Assert.Equal("ButcherKnife", Inventory.Instance.GetEquipedWeapons()[0]);
		Assert.False(store.storeItemOverlay.gameObject.active);

		HeadlessPlayer.Quit();
		Relaunch();
		BootToMenu();
		Assert.Equal(new[] { "ButcherKnife", "Chainsaw" }, Inventory.Instance.GetEquipedWeapons());
	}

	[Fact]
	public void GoldTeethAreCreditedOnlyByTheStoresAnswer()
	{
		BootToMenu();
		StoreGUI store = OpenStore();
		// A store answer that arrives with no purchase under way credits nothing, so the balance
		// stays at its starting 8.
		HeadlessPlayer.SendMessage("Store", "iap_callback", "0");
		Assert.Equal(8, User.MainUser().GetHardCurrency());

		Pick(160, 513);	// Gold teeth, 10 for 2 yuan
		Assert.Equal((true, false), Buttons(store));
		StringWriter log = new StringWriter();
		TextWriter stdout = Console.Out;
		Console.SetOut(log);
		try { HeadlessPlayer.Tap(368, 176); }
		finally { Console.SetOut(stdout); }
		// The tap only writes the platform pay call, with the product id, to the console, which is
		// captured here. Console.Out is restored in finally so that a failing tap cannot swallow
		// later output.
		Assert.Contains("ZombieTossActivity.CallStatic pay(30000000000001)", log.ToString());
		HeadlessPlayer.Frames(30);
		Assert.Equal(8, User.MainUser().GetHardCurrency());
		Assert.True(store.storeItemOverlay.gameObject.active);
		Assert.False(File.Exists(Path.Combine(save, "Data", "Saves", "UserSave.dat")));

		HeadlessPlayer.SendMessage("Store", "iap_callback", "0");
		// The answer now matches a pending purchase, so 8 plus the 10 teeth bought gives 18. The
		// overlay closes and the save file is written.
		Assert.Equal(18, User.MainUser().GetHardCurrency());
		Assert.False(store.storeItemOverlay.gameObject.active);
		Assert.True(File.Exists(Path.Combine(save, "Data", "Saves", "UserSave.dat")));

		HeadlessPlayer.Tap(64, 48);
		HeadlessPlayer.Frames(30);
		Assert.Equal(GUIManager.MenuStates.ChapterSelect, GUIManager.Instance.menuState);
	}

	[Fact]
	public void TheRateMeDialogsAnswerGivesTwoGoldTeeth()
	{
		BootToMenu();
		Player.Command("send RateMeListener OnRateMeSuccess ok");
		// Success adds 2 to the starting 8, and a cancel afterwards adds nothing.
		Assert.Equal(10, User.MainUser().GetHardCurrency());
		Player.Command("send RateMeListener OnRateMeCancel ok");
		Assert.Equal(10, User.MainUser().GetHardCurrency());
	}

	[Fact]
	public void ThePurchaseServiceFailsAndAPurchaseLeftPendingRestoresNothing()
	{
		Directory.CreateDirectory(Path.Combine(save, "system"));
		// A product list naming the gold teeth id, and a pending purchase record for 10 of them,
		// are put in place before boot.
		File.WriteAllText(Path.Combine(save, "system", "products.json"), "{\"store_type\":\"google\",\"products\":[{\"key0\":\"30000000000001\"}]}");
		PlayerPrefs.SetString("Purchase", "30000000000001:10");
		PlayerPrefs.Save();
		BootToMenu();
		// Boot drops the pending record without crediting it: the balance stays 8 and the record
		// is emptied.
		Assert.Equal(8, User.MainUser().GetHardCurrency());
		Assert.Equal("", PlayerPrefs.GetString("Purchase"));

		PurchaseManager.PurchaseStatus? answer = null;
		PurchaseManager.Instance.PurchaseProduct("30000000000001", (status, data) => answer = status);
		// The answer is already set when PurchaseProduct returns, so the failure is reported
		// synchronously and no purchase is left pending.
		Assert.Equal(PurchaseManager.PurchaseStatus.eFailed, answer);
		Assert.False(PurchaseManager.Instance.IsPurchasing);
		Assert.Equal("", PlayerPrefs.GetString("Purchase"));
		Assert.Equal(8, User.MainUser().GetHardCurrency());
	}
}
