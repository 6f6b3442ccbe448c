using UnityEngine;
using Xunit;

// The survival chapter from the start: unlocked by 1-1's three keys, its one level plays at once and loops its waves until death.
public class SurvivalTests : GameTest
{
	static Game Game { get { return Game.Instance; } }
	static GUIManager Gui { get { return GUIManager.Instance; } }

	[Fact]
	public void TheSurvivalChapterPlaysAtOnceLoopsItsWavesUntilDeathAndKeepsTheBestScore()
	{
		// 1-1 won with its three keys, recorded as GameOverSuccess.ApplyRewards does and saved on leaving the game
		BootToMenu();
		Assert.False(ChapterManager.Instance.GetChapterUnlocked(2));
		// Chapter 0, level 0 won with three keys.
		ChapterTests.Win(ChapterManager.Instance, 0, 0, 3);
		// Quitting is what saves the win, so the relaunch sees chapter 2 unlocked.
		HeadlessPlayer.Quit();
		Relaunch();
		BootToMenu();

		// the menu turns to the chapter just unlocked and says so; a tap closes the message, the next one plays it
		Assert.True(TutorialDisplay.Instance.isTutorialOpen);
		Assert.Contains("生存模式", TutorialDisplay.Instance.tutorialTextMesh.text);
		HeadlessPlayer.Tap(480, 300);
		HeadlessPlayer.Frames(45);
		Assert.False(TutorialDisplay.Instance.isTutorialOpen);
		HeadlessPlayer.Tap(480, 300);
		Assert.Equal((GUIManager.MenuStates.InGame, 2), (Gui.menuState, ChapterManager.Instance.GetCurrentChapterID()));
		Assert.True(LevelTests.Until(LevelTests.InLevel, 600));

		// past the last wave sequence the waves start again from the looped one
		GameMode mode = Game.gameMode;
		// Reaching index 2 first makes the next match a wrap back to the looped start, not the
		// opening wave.
		Assert.True(LevelTests.SwipeUntil(() => mode.currentWaveSequenceIndex == 2, 150));
		Assert.True(LevelTests.SwipeUntil(() => mode.currentWaveSequenceIndex == mode.loopedWaveStartIndex, 150));
		int score = Game.CurrentScore;
		Assert.True(score > 0 && Game.CurrentHealth > 0);

		// left alone, the zombies win: the survival screen tallies the round as the best
		Assert.True(LevelTests.Until(() => Gui.activeOverlay == GUIManager.OverlayStates.GameOverSurvival, 1500));
		// The round ends at zero health, and its score becomes the chapter's best.
		Assert.Equal((0, score), (Game.CurrentHealth, ChapterManager.Instance.BestScoreInChapter(2)));
		GameOverSurvival screen = (GameOverSurvival)Object.FindObjectOfType(typeof(GameOverSurvival));
		// Fifty frames for the screen to fill in its texts.
		HeadlessPlayer.Frames(50);
		Assert.Equal((score.ToString(), "CURRENT BEST " + score + " lbs."), (screen.ScoreForRoundText.text, screen.BestScoreText.text));
		HeadlessPlayer.Tap(352, 128);
		Assert.True(LevelTests.Until(LevelTests.InMenu, 300));

		// relaunched, two flicks lead to it, and the next round starts with that best
		HeadlessPlayer.Quit();
		Relaunch();
		BootToMenu();
		Assert.Equal(score, ChapterManager.Instance.BestScoreInChapter(2));
		// Each right-to-left flick moves the menu one chapter, from chapter 0 to chapter 2; 60
		// frames let it settle.
		HeadlessPlayer.Swipe(540, 300, 420, 300, 3);
		HeadlessPlayer.Frames(60);
		HeadlessPlayer.Swipe(540, 300, 420, 300, 3);
		HeadlessPlayer.Frames(60);
		HeadlessPlayer.Tap(480, 300);
		Assert.True(LevelTests.Until(LevelTests.InLevel, 600));
		Assert.Equal("BEST: " + score, ((InGameHUD)Object.FindObjectOfType(typeof(InGameHUD))).bestScoreText.text);
	}
}
