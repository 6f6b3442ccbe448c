/*
 * Sets up the store's catalogue and purchase rules through callbacks handed to PurchaseManager.
 * RegisterPurchases fills five categories named after StoreCategories members and adds items in a
 * fixed order. CanPurchaseItem lets any non-currency StoreItem through and gates currency items on
 * one application setting. HandleRestore only writes a log line.
 */
using System;
using UnityEngine;
using MTools;

public static class ZombieRegisters
{
	/// <summary>
	/// Purchase ID of the free-teeth currency entry; CanPurchaseItem refuses this ID, so that entry
	/// never passes as a purchase.
	/// </summary>
	private const string FreeTeethID = "777";
	
	// PurchaseManager.LoadDelegate: runs inside the PurchaseManager constructor, so only the instance handed in may be used
	public static void RegisterPurchases(object o) {
		// A direct cast, so anything other than a PurchaseManager throws InvalidCastException.
		PurchaseManager pm = (PurchaseManager)o;
		
		// Each category name is the enum member's ToString text, so a lookup by name must use that
		// same spelling.
		MArray melee = pm.CreatePurchaseCategory(StoreCategory.StoreCategories.Melee.ToString());
		melee.addObject(new StoreItem(StoreCategory.StoreCategories.Melee, "icon_butcherknife", "屠夫刀", "趁手的老伙计", "屠夫刀：从厨房里带出来的第一把武器。", 0, 0, 0, "ButcherKnife"));
		melee.addObject(new StoreItem(StoreCategory.StoreCategories.Melee, "icon_machete", "砍刀", "又长又快", "砍刀：砍起僵尸来又快又远。", 3, 75, 0, "Machete"));
		melee.addObject(new StoreItem(StoreCategory.StoreCategories.Melee, "icon_axe", "斧头", "一斧两半", "斧头：沉重的一击，僵尸一分为二。", 6, 200, 0, "Axe"));
		melee.addObject(new StoreItem(StoreCategory.StoreCategories.Melee, "icon_claymore", "双手大剑", "横扫一片", "双手大剑：一挥就是一大片。", 10, 400, 0, "Claymore"));
		melee.addObject(new StoreItem(StoreCategory.StoreCategories.Melee, "icon_katana", "武士刀", "快如闪电", "武士刀：刀光一闪，僵尸落地。", 15, 0, 40, "Katana"));
		
		MArray heavy = pm.CreatePurchaseCategory(StoreCategory.StoreCategories.HeavyWeapons.ToString());
		heavy.addObject(new StoreItem(StoreCategory.StoreCategories.HeavyWeapons, "icon_chainsaw", "电锯", "无视格挡", "电锯：连盾牌一起锯开。", 0, 0, 0, "Chainsaw"));
		heavy.addObject(new StoreItem(StoreCategory.StoreCategories.HeavyWeapons, "icon_shotgun", "霰弹枪", "一枪炸飞", "霰弹枪：近距离把僵尸炸成碎片。", 5, 300, 0, "Shotgun"));
		heavy.addObject(new StoreItem(StoreCategory.StoreCategories.HeavyWeapons, "icon_machinegun", "机关枪", "火力全开", "机关枪：无视格挡，扫射一切。", 10, 600, 0, "MachineGun"));
		heavy.addObject(new StoreItem(StoreCategory.StoreCategories.HeavyWeapons, "icon_flamethrower", "火焰喷射器", "烧光光", "火焰喷射器：把僵尸烤得外焦里嫩。", 20, 0, 60, "Flamethrower"));
		
		MArray gauge = pm.CreatePurchaseCategory(StoreCategory.StoreCategories.Gauge.ToString());
		gauge.addObject(new StoreItem(StoreCategory.StoreCategories.Gauge, "icon_blade_boomerang", "回旋刀", "飞去又飞回", "回旋刀：能量满时扔出，来回切开僵尸。", 0, 0, 0, "Blade_Boomerang"));
		gauge.addObject(new StoreItem(StoreCategory.StoreCategories.Gauge, "icon_molotovcocktail", "燃烧瓶", "一片火海", "燃烧瓶：能量满时点燃整个屏幕。", 3, 125, 0, "MolotovCocktail"));
		gauge.addObject(new StoreItem(StoreCategory.StoreCategories.Gauge, "icon_tank", "坦克", "碾压一切", "坦克：能量满时开进来碾平僵尸。", 8, 300, 0, "Tank"));
		gauge.addObject(new StoreItem(StoreCategory.StoreCategories.Gauge, "icon_helicopter", "直升机", "空中支援", "直升机：能量满时从天上扫射。", 12, 0, 30, "Helicopter"));
		gauge.addObject(new StoreItem(StoreCategory.StoreCategories.Gauge, "icon_cybershark", "机械鲨鱼", "终极武器", "机械鲨鱼：能量满时吞掉所有僵尸。", 20, 0, 60, "CyberShark"));
		
		MArray supplies = pm.CreatePurchaseCategory(StoreCategory.StoreCategories.Supplies.ToString());
		// Supplies items take their last argument from Inventory constants, while weapons and
		// gauge items pass string literals.
		supplies.addObject(new StoreItem(StoreCategory.StoreCategories.Supplies, "icon_gauge_boost", "能量饮料", "能量槽立刻充满", "能量饮料：关卡中使用，能量槽立刻充满。", 0, 25, 0, Inventory.GaugeBoost));
		supplies.addObject(new StoreItem(StoreCategory.StoreCategories.Supplies, "icon_health_pack", "急救包", "恢复一点生命", "急救包：关卡中使用，恢复一点生命。", 0, 20, 0, Inventory.HealthPack));
		supplies.addObject(new StoreItem(StoreCategory.StoreCategories.Supplies, "icon_secondary_ammo", "重武器弹药", "换上重武器", "重武器弹药：关卡中使用，换上重武器并进入奖励波。", 0, 40, 0, Inventory.SecondaryAmmo));
		supplies.addObject(new StoreItem(StoreCategory.StoreCategories.Supplies, "icon_slow_motion", "慢动作", "时间变慢", "慢动作：关卡中使用，时间变慢几秒钟。", 0, 15, 0, Inventory.SlowMotion));
		supplies.addObject(new StoreItem(StoreCategory.StoreCategories.Supplies, "icon_resurrect", "疫苗", "死后复活", "疫苗：被僵尸咬死后可以复活一次。", 0, 0, 5, Inventory.Resurrect));
		// UpgradeHealth is the only supplies item given a string literal instead of an Inventory
		// constant.
		supplies.addObject(new StoreItem(StoreCategory.StoreCategories.Supplies, "icon_upgrade_health", "生命升级", "永久增加一点生命", "生命升级：每关开始时多一点生命。", 0, 250, 0, "UpgradeHealth"));
		
		MArray currency = pm.CreatePurchaseCategory(StoreCategory.StoreCategories.Currency.ToString());
		// Currency entries use another StoreItem overload, which ends in a float and then a
		// purchase ID string; this free entry passes FreeTeethID and 0f.
		currency.addObject(new StoreItem(StoreCategory.StoreCategories.Currency, "icon_tooth", "免费金牙", "", "", 0, 0f, FreeTeethID));
		currency.addObject(new StoreItem(StoreCategory.StoreCategories.Currency, "icon_teeth_1", "一把金牙", "10颗金牙", "10颗金牙", 10, 2f, "30000000000001"));
		currency.addObject(new StoreItem(StoreCategory.StoreCategories.Currency, "icon_teeth_2", "一袋金牙", "30颗金牙", "30颗金牙", 30, 5f, "30000000000002"));
		currency.addObject(new StoreItem(StoreCategory.StoreCategories.Currency, "icon_teeth_3", "一罐金牙", "70颗金牙", "70颗金牙", 70, 10f, "30000000000003"));
		currency.addObject(new StoreItem(StoreCategory.StoreCategories.Currency, "icon_teeth_4", "一箱金牙", "150颗金牙", "150颗金牙", 150, 20f, "30000000000004"));
	}
	
	// PurchaseManager.CanPurchaseDelegate: teeth are sold through the MM store unless in-app purchases are off
	public static bool CanPurchaseItem(object o) {
		// The "as" cast gives null for null input or for anything that is not a StoreItem, and
		// such input is refused.
		StoreItem item = o as StoreItem;
		if (item == null) {
			return false;
		}
		if (item.storeCategory == StoreCategory.StoreCategories.Currency) {
			// Traced: the FreeTeethID entry gives false. Any other currency entry gives false when
			// the IAPIsDisabled setting is true, and true otherwise.
			return item.purchaseID != FreeTeethID && !ApplicationSettings.Instance.BoolWithKey("IAPIsDisabled");
		}
		// Melee, heavy weapon, gauge and supplies items are never blocked by the IAPIsDisabled
		// setting.
		return true;
	}
	
	// PurchaseManager.HandlePurchaseRestored: a purchase left pending from a past session was never confirmed by the store
	public static void HandleRestore(object o) {
		// Input that is null or not PurchaseData is skipped without any log.
		PurchaseManager.PurchaseData data = o as PurchaseManager.PurchaseData;
		if (data != null) {
			// Only logs the ID; no currency is adjusted here.
			Debug.Log("ZombieRegisters: purchase " + data.purchaseID + " was not confirmed by the store, nothing credited");
		}
	}
}
