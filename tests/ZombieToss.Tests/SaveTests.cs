/*
 * Tests the user save file, kept at Data/Saves/UserSave.dat under the save folder. Launch repeats
 * the start: boot, tutorial on and started, user data loaded, then saving allowed. Damage inverts
 * the last byte of a file so it no longer loads. One test saves wallet, inventory, best score and
 * tutorial state, relaunches and reads them back. The other checks that nothing is written before
 * saving is allowed, then that a damaged save falls back to the older copy, then to a new game.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class SaveTests : GameTest
{
	string SavePath { get { return Path.Combine(save, "Data", "Saves", "UserSave.dat"); } }

	// The scene, the tutorial as INIT starts it when it is on, then MENU reading the save and allowing saves.
	void Launch()
	{
		Player.Boot(Player.FindDataPath(), save);
		UIPreferences.IsDisableTutorial = false;
		ZombieTossTutorial.Instance.Load(null);
		ZombieTossTutorial.Instance.Start();
		User.MainUser().LoadUserData();
		User.MainUser().CanSaveUserData();
	}

	/// <summary>
	/// XOR with 0xFF flips every bit of the last byte and keeps the file's length.
	/// </summary>
	static void Damage(string path)
	{
		byte[] bytes = File.ReadAllBytes(path);
		bytes[bytes.Length - 1] ^= 0xFF;
		File.WriteAllBytes(path, bytes);
	}

	[Fact]
	public void AReloadRestoresWalletInventoryProgressAndTutorial()
	{
		Launch();
		User.MainUser().AdjustSoftCurrency(1500);
		// Hard currency starts at 8, as the new-game check shows, so this leaves the 5 asserted
		// after the reload.
		User.MainUser().AdjustHardCurrency(-3);
		Inventory.Instance.AddOwnedWeapon("Axe");
		Inventory.Instance.SetEquipedWeapon("Axe", 0);
		Inventory.Instance.AddConsumableQuantity(Inventory.HealthPack, 2);
		ChapterManager.Instance.UpdateBestScoreForLevel(0, 0, 1234);
		ZombieTossTutorial tutorial = ZombieTossTutorial.Instance;
		// This trigger order, with OnMessageCloseTrigger fired twice, moves the tutorial to the
		// WaitForFirstLevel state checked after the reload.
		foreach (Tutorial.TutorialID trigger in new[] { tutorial.ChaptersScrollFinishedTrigger, tutorial.OnMessageCloseTrigger,
			tutorial.OnMessageCloseTrigger, tutorial.FirstChapterMenuOpenedTrigger, tutorial.Chapter1Level1ChosenTrigger })
			tutorial.Trigger(trigger);
		User.MainUser().SaveUserData();

		Relaunch();
		Launch();
		Assert.Equal((1500, 5), (User.MainUser().GetSoftCurrency(), User.MainUser().GetHardCurrency()));
		Assert.Equal("Axe", Inventory.Instance.GetEquipedWeapons()[0]);
		Assert.True(Inventory.Instance.IsWeaponOwned("Axe"));
		Assert.Equal(2, Inventory.Instance.GetConsumableQuantity(Inventory.HealthPack));
		Assert.Equal(1234, ChapterManager.Instance.BestScoreInLevel(0, 0));
		Assert.Equal("WaitForFirstLevel", ZombieTossTutorial.Instance.GetCurrentStateID().GetStringID());
	}

	[Fact]
	public void NoSaveBeforeLoadingAndADamagedSaveFallsBackToTheLastOneThenToANewGame()
	{
		Player.Boot(Player.FindDataPath(), save);
		User user = User.MainUser();
		user.SaveUserData();
		user.LoadUserData();
		user.SaveUserData();
		// Before CanSaveUserData no save writes the file, not even one after a load.
		Assert.False(File.Exists(SavePath));
		Assert.Equal((0, 8), (user.GetSoftCurrency(), user.GetHardCurrency()));

		user.CanSaveUserData();
		user.AdjustSoftCurrency(100);
		Inventory.Instance.AddOwnedWeapon("Axe");
		user.SaveUserData();
		user.AdjustSoftCurrency(100);
		// The second save leaves 200 in UserSave.dat; the copy with 100 is kept as
		// UserSave.dat.old, which the next check reads.
		user.SaveUserData();
		Damage(SavePath);
		Relaunch();
		Launch();
		Assert.Equal(100, User.MainUser().GetSoftCurrency());

		Damage(SavePath + ".old");
		Relaunch();
		Launch();
		// With both copies damaged, the load starts a new game: 0 and 8 currency, no Axe, tutorial
		// at its first state.
		Assert.Equal((0, 8), (User.MainUser().GetSoftCurrency(), User.MainUser().GetHardCurrency()));
		Assert.False(Inventory.Instance.IsWeaponOwned("Axe"));
		Assert.Equal("WaitForChaptersScrollIn", ZombieTossTutorial.Instance.GetCurrentStateID().GetStringID());
	}
}
