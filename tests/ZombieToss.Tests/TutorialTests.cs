using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The first-launch tutorial, started with --tutorial as the scene's UIPreferences would start it.
public class TutorialTests : GameTest
{
	static string State { get { return ZombieTossTutorial.Instance.GetCurrentStateID().GetStringID(); } }

	void BootWithTutorial()
	{
		// The third argument turns the tutorial on; 300 frames bring it to its first message.
		Player.Boot(Player.FindDataPath(), save, true);
		HeadlessPlayer.Frames(300);
	}

	// chapter 1 and level 1, where the arrows point, up to the level's first message
	static void PickChapter1Level1()
	{
		HeadlessPlayer.Tap(480, 300);
		HeadlessPlayer.Frames(30);
		HeadlessPlayer.Tap(192, 352);
		Assert.True(LevelTests.Until(() => State == "StartFirstLevel", 600));
	}

	[Fact]
	public void TheChefLeadsToTheFirstLevelARelaunchResumesAtTheSavedSectionAndLevel2HoldsThreeZombiesForOneComboStroke()
	{
		BootWithTutorial();
		Assert.Equal("ChaptersScrollInFinished", State);
		Assert.Equal("先生你好，我是你的厨师投手！", TutorialDisplay.Instance.tutorialTextMesh.text);

		// a tap closes each message; then chapter 1 and level 1, where the arrows point
		HeadlessPlayer.Tap(480, 600);
		// The first tap changes state at once, with no frames between.
		Assert.Equal("ChaptersScrollInFinishedTwo", State);
		HeadlessPlayer.Frames(30);
		HeadlessPlayer.Tap(480, 600);
		Assert.True(LevelTests.Until(() => State == "ShowFirstChapterState", 90));
		PickChapter1Level1();
		Assert.Equal("看！前面一群疯狂的亡灵！", TutorialDisplay.Instance.tutorialTextMesh.text);

		// leaving saves the section, and the next launch waits for the first level again
		HeadlessPlayer.Quit();
		Relaunch();
		BootWithTutorial();
		Assert.Equal("WaitForFirstLevel", State);
		Assert.False(TutorialDisplay.Instance.isTutorialOpen);

		// level 1 won (its two messages closed, the end one too), then Next: level 2 holds its first wave at the peak
		PickChapter1Level1();
		HeadlessPlayer.Tap(480, 600);
		HeadlessPlayer.Frames(30);
		HeadlessPlayer.Tap(480, 600);
		Assert.True(LevelTests.SwipeUntil(() => GUIManager.Instance.activeOverlay == GUIManager.OverlayStates.GameOverSuccess, 150));
		HeadlessPlayer.Frames(60);
		HeadlessPlayer.Tap(480, 600);
		HeadlessPlayer.Frames(60);
		HeadlessPlayer.Tap(672, 128);
		Assert.True(LevelTests.Until(() => State == "CutForFirstCombo", 900));
		// Only live targets inside the camera view count as the held wave.
		List<Target> held = GameFactory.Instance.activeTargets.FindAll(t => !t.IsDead() && t.targetModel.isInFrustrum());
		Assert.Equal(3, held.Count);

		// one stroke through the three, as they stand on the screen, is the combo the lesson asks for
		List<Vector3> points = held.ConvertAll(t => Camera.main.WorldToScreenPoint(t.Transform_Ref.position));
		// Sorted by screen x so the first and last points are the ends of the row.
		points.Sort((a, b) => a.x.CompareTo(b.x));
		// Starting 120 px left of the leftmost and ending 120 px right of the rightmost, the
		// eight-step swipe crosses all three.
		HeadlessPlayer.Swipe(points[0].x - 120, points[0].y, points[2].x + 120, points[2].y, 8);
		Assert.True(LevelTests.Until(() => State == "FirstComboSuccess", 90));
		CutManager cuts = Game.Instance.cutManager;
		// Combo counts are indexed from the smallest registered size, so size 3 is at 3 minus that
		// size.
		Assert.Equal(1, cuts.GetComboCount(3 - cuts.MinComboToRegister()));
	}
}
