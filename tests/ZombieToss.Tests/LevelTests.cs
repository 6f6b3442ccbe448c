using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Chapter 1 levels played from the start, as the player's commands drive it: taps, swipes and keys on the 960x640 screen.
public class LevelTests : GameTest
{
	static Game Game { get { return Game.Instance; } }
	static GUIManager Gui { get { return GUIManager.Instance; } }

	// the chapter menu, chapter 1, level 1, then the load and the intro countdown
	void PlayLevel1(int? seed = null)
	{
		BootToMenu();
		// StateMachine seeds Random with the launch time, here always 0: another seed stands for a launch at another time
		if (seed != null)
			UnityEngine.Random.seed = seed.Value;
		StartChapter1Level(0);
		Assert.True(Game.GameStarted);
	}

	// level n of chapter 1 (from 0), relaunched on a save where the ones before it were won (recorded as GameOverSuccess.ApplyRewards
	// does, with too little meat for a key, so no chapter unlocks and the menu stays on chapter 1; saved on leaving the game)
	void PlayChapter1Level(int level)
	{
		BootToMenu();
		for (int i = 0; i < level; i++)
		{
			ChapterTests.Win(ChapterManager.Instance, 0, i, 0);
		}
		HeadlessPlayer.Quit();
		Relaunch();
		BootToMenu();
		StartChapter1Level(level);
		Assert.Equal(level, ChapterManager.Instance.GetCurrentLevelID());
	}

	// from the chapter menu: chapter 1, level n (from 0), then the load and the intro countdown
	internal static void StartChapter1Level(int level)
	{
		HeadlessPlayer.Tap(480, 300);
		HeadlessPlayer.Frames(30);
		HeadlessPlayer.Tap(192 * (level + 1), 352);
		Assert.True(Until(InLevel, 600));
	}

	// frames until done, at most max
	internal static bool Until(Func<bool> done, int max)
	{
		for (int i = 0; i < max && !done(); i++)
			HeadlessPlayer.Step();
		return done();
	}

	// blade strokes across the screen, right then left, until done
	internal static bool SwipeUntil(Func<bool> done, int max)
	{
		for (int i = 0; i < max && !done(); i++)
		{
			HeadlessPlayer.Swipe(40, 300, 920, 340, 6);
			HeadlessPlayer.Frames(3);
			HeadlessPlayer.Swipe(920, 420, 40, 380, 6);
			HeadlessPlayer.Frames(3);
		}
		return done();
	}

	// the level loaded and its intro countdown over
	internal static bool InLevel()
	{
		return Game.isInitialized && !Game.InIntroCountdown;
	}

	internal static bool InMenu()
	{
		return !StateMachine.MainInstance().isInGameState() && Gui.menuState == GUIManager.MenuStates.ChapterSelect && Gui.menuLoaded;
	}

	[Fact]
	public void CuttingEveryWaveWinsTheLevelAndTheRewardsAreSaved()
	{
		PlayLevel1();
		Assert.True(SwipeUntil(() => Gui.activeOverlay == GUIManager.OverlayStates.GameOverSuccess, 150));
		Assert.True(Game.CurrentScore > 0);
		Assert.Equal(0, Game.RemainingWaves);
		Assert.Equal((3, 50), (ChapterManager.Instance.KeysEarned(), User.MainUser().GetSoftCurrency()));
		Assert.True(ChapterManager.Instance.GetLevelUnlocked(0, 1));
		// the kills of each kind of target are added up in the settings
		Assert.NotEmpty(Game.cutManager.numTargetsKilledForType);
		foreach (System.Collections.DictionaryEntry kills in Game.cutManager.numTargetsKilledForType)
			Assert.Equal(kills.Value, PlayerPrefs.GetInt(kills.Key + "TargetKills"));

		// the won screen's store, whose Back goes on to the next level
		HeadlessPlayer.Frames(60);
		HeadlessPlayer.Tap(864, 80);
		Assert.True(Until(() => Gui.menuLoaded && !StateMachine.MainInstance().isInGameState(), 300));
		Assert.Equal(GUIManager.MenuStates.Store, Gui.menuState);
		HeadlessPlayer.Frames(30);
		HeadlessPlayer.Tap(64, 48);
		Assert.True(Until(InLevel, 600));
		Assert.Equal((1, 0), (ChapterManager.Instance.GetCurrentLevelID(), Game.CurrentScore));

		// GameEnded saves before the screen's first Start applies the rewards; leaving the game saves them
		HeadlessPlayer.Quit();
		Relaunch();
		BootToMenu();
		Assert.Equal((3, 50), (ChapterManager.Instance.KeysEarned(), User.MainUser().GetSoftCurrency()));
		Assert.True(ChapterManager.Instance.GetLevelUnlocked(0, 1));
		Assert.True(ChapterManager.Instance.BestScoreInLevel(0, 0) > 0);
		// the first win's time is the level's best
		Assert.True(ChapterManager.Instance.BestTimeInLevel(0, 0) > 0);
	}

	[Fact]
	public void TheBackKeyTakesTheWonScreensStoreToTheMenuWhoseOwnStoreBackStaysThere()
	{
		PlayLevel1();
		Assert.True(SwipeUntil(() => Gui.activeOverlay == GUIManager.OverlayStates.GameOverSuccess, 150));
		HeadlessPlayer.Frames(60);
		HeadlessPlayer.Tap(864, 80);
		Assert.True(Until(() => Gui.menuLoaded && !StateMachine.MainInstance().isInGameState(), 300));
		HeadlessPlayer.Frames(30);
		// the back key leaves the won screen's store for the menu; the menu's own store then goes back to the menu, not to a level
		HeadlessPlayer.Key(KeyCode.Escape);
		Assert.True(Until(InMenu, 300));
		// the menu says what the win unlocked; a tap closes it
		HeadlessPlayer.Frames(300);
		HeadlessPlayer.Tap(480, 600);
		Assert.True(Until(() => !TutorialDisplay.Instance.isTutorialOpen, 300));
		HeadlessPlayer.Tap(896, 48);
		Assert.True(Until(() => Gui.menuState == GUIManager.MenuStates.Store, 60));
		HeadlessPlayer.Frames(30);
		HeadlessPlayer.Tap(64, 48);
		HeadlessPlayer.Frames(60);
		Assert.True(InMenu());
	}

	[Fact]
	public void UncutZombiesCostHealthUntilTheLevelIsLostAndMenuGoesBackToTheChapters()
	{
		PlayLevel1();
		int health = Game.CurrentHealth;
		Assert.True(Until(() => Game.CurrentHealth < health, 900));
		Assert.True(Until(() => Gui.activeOverlay == GUIManager.OverlayStates.GameOverFailure, 1500));
		Assert.Equal((0, GUIManager.OverlayStates.None), (Game.CurrentHealth, Gui.lastOverlay));

		HeadlessPlayer.Tap(352, 128);
		Assert.True(Until(InMenu, 300));
		Assert.False(ChapterManager.Instance.GetLevelUnlocked(0, 1));
		Assert.Equal(0, User.MainUser().GetSoftCurrency());
	}

	[Fact]
	public void AVaccineRevivesWithFullHealthOnceAndGivingUpLosesTheLevel()
	{
		PlayLevel1();
		Inventory.Instance.AddConsumableQuantity(Inventory.Resurrect, 2);
		Assert.True(Until(() => Gui.activeOverlay == GUIManager.OverlayStates.GameOverVaccine, 1500));
		Assert.Equal(0, Game.CurrentHealth);

		HeadlessPlayer.Tap(352, 160);
		Assert.Equal(GUIManager.OverlayStates.None, Gui.activeOverlay);
		Assert.Equal(Game.TotalHealth, Game.CurrentHealth);
		Assert.Equal(1, Inventory.Instance.GetConsumableQuantity(Inventory.Resurrect));
		Assert.True(Game.GameStarted);

		// play goes on until the next death; giving up then ends the level, the vaccine kept
		Assert.True(Until(() => Gui.activeOverlay == GUIManager.OverlayStates.GameOverVaccine, 1500));
		HeadlessPlayer.Tap(608, 160);
		HeadlessPlayer.Frames(2);
		Assert.Equal(GUIManager.OverlayStates.GameOverFailure, Gui.activeOverlay);
		Assert.Equal(1, Inventory.Instance.GetConsumableQuantity(Inventory.Resurrect));
	}

	[Fact]
	public void PauseStopsTheLevelResumeGoesOnAndQuitAfterConfirmingGoesToTheMenu()
	{
		PlayLevel1();
		HeadlessPlayer.Tap(921, 512);
		HeadlessPlayer.Frames(2);
		Assert.Equal(GUIManager.OverlayStates.Pause, Gui.activeOverlay);
		Assert.True(Game.isPaused);
		Assert.Equal(0f, GameTime.timeScale);
		float time = Game.currentTime;
		HeadlessPlayer.Frames(60);
		Assert.Equal(time, Game.currentTime);

		HeadlessPlayer.Tap(480, 384);
		Assert.Equal(GUIManager.OverlayStates.None, Gui.activeOverlay);
		Assert.True(Until(() => !Game.isPaused, 60));
		HeadlessPlayer.Frames(10);
		Assert.True(Game.currentTime > time);

		// the back key pauses too; quit asks first, and No stays in the paused level
		HeadlessPlayer.Key(KeyCode.Escape);
		HeadlessPlayer.Frames(2);
		Assert.Equal(GUIManager.OverlayStates.Pause, Gui.activeOverlay);
		HeadlessPlayer.Tap(480, 192);
		HeadlessPlayer.Frames(2);
		Assert.True(Gui.IsConfirmationWindowOpen());
		HeadlessPlayer.Tap(608, 224);
		HeadlessPlayer.Frames(2);
		Assert.False(Gui.IsConfirmationWindowOpen());
		Assert.True(StateMachine.MainInstance().isInGameState() && Game.isPaused);

		HeadlessPlayer.Tap(480, 192);
		HeadlessPlayer.Frames(2);
		HeadlessPlayer.Tap(352, 224);
		Assert.True(Until(InMenu, 300));
	}

	[Fact]
	public void KillsChargeTheGaugeAndTheFullGaugeFiresTheSmartBombThatKillsWhatIsInViewThenEasesTimeBack()
	{
		PlayLevel1();
		ForceGauge gauge = Game.cutManager.forceGauge;
		HeadlessPlayer.SendMessage("UI Camera(Clone)", "ActivateBomb", null);
		Assert.False(gauge.IsInSlowMo);

		Assert.True(SwipeUntil(() => gauge.IsCurrentRewardMaxed(), 150));
		List<Target> inView = null;
		Assert.True(Until(() => (inView = GameFactory.Instance.activeTargets.FindAll(t => !t.IsDead() && t.targetModel.isInFrustrum())).Count > 0, 300));
		int score = Game.CurrentScore;
		HeadlessPlayer.SendMessage("UI Camera(Clone)", "ActivateBomb", null);
		Assert.True(gauge.IsInSlowMo);
		Assert.False(gauge.IsCurrentRewardMaxed());
		List<float> scales = new List<float>();
		Assert.True(Until(() => { scales.Add(GameTime.timeScale); return !gauge.IsInSlowMo; }, 600));
		Assert.True(Game.CurrentScore > score);
		Assert.All(inView, t => Assert.True(t.IsDead()));
		// time eases back from the slow motion, without a jump
		int slowest = scales.IndexOf(scales.Min());
		Assert.Contains(scales.Skip(slowest), s => s > 0.02f && s < 0.99f);
	}

	[Fact]
	public void TheHealthPackButtonGivesBackAHealthPointOnlyWhenOneIsOwned()
	{
		PlayLevel1();
		int health = Game.CurrentHealth;
		Assert.True(Until(() => Game.CurrentHealth < health, 900));

		// the HUD's consumable column, bottom left: none owned, no button
		health = Game.CurrentHealth;
		HeadlessPlayer.Tap(48, 205);
		Assert.Equal(health, Game.CurrentHealth);

		Inventory.Instance.AddConsumableQuantity(Inventory.HealthPack, 1);	// as the store's buy adds it; the button shows at the next frame
		HeadlessPlayer.Step();
		HeadlessPlayer.Tap(48, 205);
		Assert.Equal((health + 1, 0), (Game.CurrentHealth, Inventory.Instance.GetConsumableQuantity(Inventory.HealthPack)));
	}

	[Fact]
	public void ARoundHoldingACurrencyDropCreditsItsAmountWhenItIsCut()
	{
		PlayLevel1(12);	// a launch whose first round holds a drop (Economy.StartRound: half the rounds do)
		List<CurrencyDrop> drops = GameFactory.Instance.activeCurrencyDrops;
		Assert.True(SwipeUntil(() => drops.Count > 0, 150));
		CurrencyDrop drop = drops[0];
		Assert.Equal((1, false, 0), (drop.currencyAmount, drop.isHardCurrency, User.MainUser().GetSoftCurrency()));

		// once it has dropped in, a stroke through it
		HeadlessPlayer.Frames(20);
		Vector3 at = Camera.main.WorldToScreenPoint(drop.transform.position);
		HeadlessPlayer.Swipe(at.x - 100, at.y, at.x + 100, at.y, 6);
		Assert.Empty(drops);
		Assert.Equal(1, User.MainUser().GetSoftCurrency());
	}

	[Fact]
	public void TheBossShowdownStartsAtItsFirstHitEndsWithItsPointsWhenKilledAndATimeoutCostsAHealthPoint()
	{
		PlayChapter1Level(1);	// 1-2: the boss comes alone at the end of the last wave
		BossManager showdown = Game.gameMode.bossManager;
		Assert.True(SwipeUntil(() => showdown.IsInBossMode, 150));
		Target boss = GameFactory.Instance.activeTargets.Find(t => t.isBoss);
		Assert.Equal(Target.TargetStates.eBossHit, boss.targetState);
		// the camera closes in on it and time all but stops; each stroke then hits it
		Assert.True(Until(() => Camera.main.orthographicSize < 0.31f && GameTime.timeScale < 0.013f, 30));
		int score = Game.CurrentScore, health = Game.CurrentHealth;
		float hitPoints = boss.HitPoints;
		HeadlessPlayer.Swipe(40, 300, 920, 340, 6);
		Assert.Equal(hitPoints - 1, boss.HitPoints);
		Assert.True(SwipeUntil(boss.IsDead, 2));
		Assert.True(Game.CurrentScore >= score + boss.MinScorePoints);
		Assert.True(Until(() => !showdown.IsInBossMode, 90));
		Assert.Equal((1f, 5f, health), (GameTime.timeScale, Camera.main.orthographicSize, Game.CurrentHealth));

		// replayed, the boss hit once and then left alone outlasts the showdown: one health point, and nothing more when it falls away
		Assert.True(Until(() => Gui.activeOverlay == GUIManager.OverlayStates.GameOverSuccess, 300));
		HeadlessPlayer.Tap(480, 128);
		Assert.True(Until(() => !Game.InIntroCountdown, 300));
		Assert.True(SwipeUntil(() => showdown.IsInBossMode, 150));
		health = Game.CurrentHealth;
		Assert.True(Until(() => !showdown.IsInBossMode, 300));
		Assert.Equal(health - 1, Game.CurrentHealth);
		Assert.True(Until(() => Gui.activeOverlay == GUIManager.OverlayStates.GameOverSuccess, 300));
		Assert.Equal(health - 1, Game.CurrentHealth);
	}

	[Fact]
	public void SecondaryAmmoRunsTheLevelsBonusWavesWithTheChainsawThenTheMainWavesGoOnWithTheKnife()
	{
		PlayChapter1Level(2);	// 1-3, whose SecondaryFile is Chapter1Level3Bonus
		Inventory.Instance.AddConsumableQuantity(Inventory.SecondaryAmmo, 1);	// as the store's buy adds it
		HeadlessPlayer.Step();
		List<Target> targets = GameFactory.Instance.activeTargets;
		int mainTargets = targets.Count;
		HeadlessPlayer.Tap(48, 205);
		Assert.Equal(("Chainsaw", 0), (Armory.Instance.GetCurrentWeapon().name, Inventory.Instance.GetConsumableQuantity(Inventory.SecondaryAmmo)));
		HeadlessPlayer.Step();
		Assert.True(Game.SecondaryWeaponWavesUpdating && Game.gameMode.IsLastWave);
		// a bonus wave's targets beside the main wave's, which cost no health when missed
		Assert.True(targets.Count > mainTargets && targets.TrueForAll(t => t.dontDoDamageOnMiss));
		int remaining = Game.RemainingWaves, health = Game.CurrentHealth;

		// the chainsaw cuts the bonus waves for meat while the main waves wait; nothing costs health
		Assert.True(SwipeUntil(() => Game.CurrentScore > 0, 20));
		Assert.True(Until(() => Armory.Instance.GetCurrentWeapon().name == "ButcherKnife", 400));
		Assert.Equal((remaining, health), (Game.RemainingWaves, Game.CurrentHealth));
		HeadlessPlayer.Step();
		Assert.False(Game.SecondaryWeaponWavesUpdating || Game.gameMode.IsLastWave);
		Assert.True(Until(() => Game.RemainingWaves < remaining, 600));
	}

	[Fact]
	public void ABalloonCarriesItsZombieUpACutKillsItAndTheBalloonFloatsOnWhileABurstBalloonDropsItsZombie()
	{
		PlayChapter1Level(3);	// 1-4 opens with a zombie hanging from a balloon
		Target zombie = GameFactory.Instance.activeTargets.Find(t => t.balloon != null);
		Transform balloon = zombie.balloon.transform;
		// launched, the balloon rises at its steady speed, the zombie hanging below it
		Assert.True(Until(() => zombie.transform.position.y > -4f, 150));
		Vector3 hang = balloon.position - zombie.transform.position;
		float y = balloon.position.y;
		HeadlessPlayer.Frames(15);
		Assert.InRange(balloon.position.y - y, 1.1f, 1.4f);
		Assert.True((balloon.position - zombie.transform.position - hang).magnitude < 0.01f && hang.y > 1f);

		// a stroke through the zombie kills it for its points; the balloon floats on, slower
		Vector3 at = Camera.main.WorldToScreenPoint(zombie.transform.position);
		HeadlessPlayer.Swipe(at.x - 150, at.y, at.x + 150, at.y, 6);
		Assert.True(zombie.IsDead() && !zombie.balloon.GetBalloonIsKilled());
		Assert.True(Until(() => Game.CurrentScore >= zombie.MinScorePoints, 30));
		y = balloon.position.y;
		HeadlessPlayer.Frames(30);
		Assert.InRange(balloon.position.y - y, 0.45f, 0.55f);

		// restarted, a stroke through the balloon bursts it: the zombie, uncut, falls away and costs a health point
		HeadlessPlayer.Key(KeyCode.Escape);
		HeadlessPlayer.Frames(2);
		HeadlessPlayer.Tap(480, 288);
		HeadlessPlayer.Frames(2);
		HeadlessPlayer.Tap(352, 224);
		Assert.True(Until(InLevel, 300));
		zombie = GameFactory.Instance.activeTargets.Find(t => t.balloon != null);
		Assert.True(Until(() => zombie.transform.position.y > -4f, 150));
		int health = Game.CurrentHealth;
		at = Camera.main.WorldToScreenPoint(zombie.balloon.transform.position);
		HeadlessPlayer.Swipe(at.x - 150, at.y, at.x + 150, at.y, 6);
		Assert.True(zombie.balloon.GetBalloonIsKilled());
		Assert.Equal(Target.TargetStates.eFalling, zombie.targetState);
		Assert.True(Until(() => Game.CurrentHealth < health, 30));
		Assert.False(zombie.IsDead());
		Assert.Equal(health - 1, Game.CurrentHealth);
	}

	[Fact]
	public void AZombieCarryingASlowMotionUsesItWhenCutAndTheHUDCountsItDown()
	{
		PlayChapter1Level(3);	// 1-4's first wave ends with a zombie carrying a slow motion, used at once
		ConsumableButtonsGUI.ConsumableButton slowMo = ((ConsumableButtonsGUI)UnityEngine.Object.FindObjectOfType(typeof(ConsumableButtonsGUI))).slowMoButton;
		Target carrier = GameFactory.Instance.activeTargets.Find(t => t.ID == "supply_zombie");
		Assert.True(Until(() => carrier.targetState == Target.TargetStates.ePeaking, 450));
		Vector3 at = Camera.main.WorldToScreenPoint(carrier.transform.position);
		HeadlessPlayer.Swipe(at.x - 200, at.y, at.x + 200, at.y, 6);
		Assert.True(carrier.IsDead());
		Assert.True(slowMo.button.gameObject.active && slowMo.TimerUpdating());
		Assert.True(Until(() => GameTime.timeScale < 0.02f, 30));
		Assert.Equal(0, Inventory.Instance.GetConsumableQuantity(Inventory.SlowMotion, false, false));
		// five seconds on, time runs again and the button goes
		Assert.True(Until(() => GameTime.timeScale == 1f && !slowMo.button.gameObject.active, 300));
	}

	[Fact]
	public void AShotgunAndMolotovCocktailsBoughtInTheStoreAreLoadedForLevel1TheCocktailsKillWhatIsInViewAndTheShotgunCuts()
	{
		BootToMenu();
		// the keys and bills of every level of the two chapters won (each key's reward, as GameOverSuccess pays it)
		int bills = 0;
		for (int chapter = 0; chapter < 2; chapter++)
			for (int level = 0; level < 4; level++)
			{
				GameModeEditorData mode = new GameModeEditorData();
				Assert.True(mode.Load(ChapterManager.Instance.LevelFile(chapter, level)));
				foreach (GameMode.WinReward reward in mode.WinRewards)
					bills += reward.currencyReward;
			}
		User.MainUser().GiveUserKeys(24);
		User.MainUser().AdjustSoftCurrency(bills);
		StoreTests.OpenStore();
		StoreTests.Pick(400, 387);	// Heavy weapons, the shotgun: 5 keys, 300 bills
		HeadlessPlayer.Tap(368, 176);
		StoreTests.Pick(320, 387);	// Super attacks, the Molotov cocktails: 3 keys, 125 bills
		HeadlessPlayer.Tap(368, 176);
		Assert.Equal((bills - 425, 2, "MolotovCocktail"), (User.MainUser().GetSoftCurrency(), Inventory.Instance.GetConsumableQuantity(Inventory.SecondaryAmmo), Inventory.Instance.GetCurrentSmartBomb()));
		HeadlessPlayer.Tap(64, 48);
		HeadlessPlayer.Frames(30);
		StartChapter1Level(0);
		Weapon shotgun = Armory.Instance.GetSecondaryWeapon();
		Assert.Equal(("Shotgun", typeof(RangedWeapon)), (shotgun.name, shotgun.GetType()));

		// the full gauge throws a cocktail at each zombie in view, which burns
		ForceGauge gauge = Game.cutManager.forceGauge;
		Assert.True(SwipeUntil(() => gauge.IsCurrentRewardMaxed(), 150));
		List<Target> inView = null;
		Assert.True(Until(() => (inView = GameFactory.Instance.activeTargets.FindAll(t => !t.IsDead() && t.targetModel.isInFrustrum())).Count > 0, 300));
		HeadlessPlayer.SendMessage("UI Camera(Clone)", "ActivateBomb", null);
		Assert.True(gauge.IsInSlowMo);
		Assert.True(Until(() => inView.TrueForAll(t => t.IsDead()), 60));
		Assert.True(Until(() => !gauge.IsInSlowMo, 60));

		// the HUD's ammo button hands over to the shotgun, which cuts
		HeadlessPlayer.Tap(48, 205);
		Assert.Same(shotgun, Armory.Instance.GetCurrentWeapon());
		int score = Game.CurrentScore;
		Assert.True(SwipeUntil(() => Game.CurrentScore > score, 20));
	}
}
