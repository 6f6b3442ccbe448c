using UnityEngine;
using Xunit;

// The first-launch tutorial, started with --tutorial as the scene's UIPreferences would start it.
public class TutorialTests : GameTest
{
	static string State { get { return ZombieTossTutorial.Instance.GetCurrentStateID().GetStringID(); } }

	void BootWithTutorial()
	{
		Player.Boot(Player.FindDataPath(), save, true);
		HeadlessPlayer.Frames(300);
	}

	[Fact]
	public void TheChefLeadsToTheFirstLevelAndARelaunchResumesAtTheSavedSection()
	{
		BootWithTutorial();
		Assert.Equal("ChaptersScrollInFinished", State);
		Assert.Equal("先生你好，我是你的厨师投手！", TutorialDisplay.Instance.tutorialTextMesh.text);

		// a tap closes each message; then chapter 1 and level 1, where the arrows point
		HeadlessPlayer.Tap(480, 600);
		Assert.Equal("ChaptersScrollInFinishedTwo", State);
		HeadlessPlayer.Frames(30);
		HeadlessPlayer.Tap(480, 600);
		Assert.True(LevelTests.Until(() => State == "ShowFirstChapterState", 90));
		HeadlessPlayer.Tap(480, 300);
		HeadlessPlayer.Frames(30);
		HeadlessPlayer.Tap(192, 352);
		Assert.True(LevelTests.Until(() => State == "StartFirstLevel", 600));
		Assert.Equal("看！前面一群疯狂的亡灵！", TutorialDisplay.Instance.tutorialTextMesh.text);

		// leaving saves the section, and the next launch waits for the first level again
		HeadlessPlayer.Quit();
		Relaunch();
		BootWithTutorial();
		Assert.Equal("WaitForFirstLevel", State);
		Assert.False(TutorialDisplay.Instance.isTutorialOpen);
	}
}
