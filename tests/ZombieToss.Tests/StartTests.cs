/*
 * Boots the game headless and checks where it ends up: on the chapter select menu with three
 * chapters and menu music playing. It also checks that a bundle requested late in the preload
 * still finishes loading and the menu is still reached.
 */
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
	[Fact]
	public void BootReachesTheChapterMenuWithTheChapters()
	{
		BootToMenu();

		Assert.True(StateMachine.GameWasInited);
		Assert.True(Game.Instance.menuLoaded);
		Assert.False(LoadingScreen.IsLoadingScreenUp());
		Assert.Equal(GUIManager.MenuStates.ChapterSelect, GUIManager.Instance.menuState);
		Assert.Equal(3, ChapterManager.Instance.GetNumberOfChapters());
		Assert.Equal("墓地惊魂", ChapterManager.Instance.GetChapterName(0));
		Assert.Equal("menu_music", AudioManager.Instance.musicSource.clip.name);
	}

	[Fact]
	public void ABundleAskedForWhileThePreloadEndsStillLoads()
	{
		Player.Boot(Player.FindDataPath(), save);
		// The test waits up to 300 frames for the preload to pass 60%, so that the Weapons request
		// below arrives while the preload is still running.
		Assert.True(LevelTests.Until(() => AssetManager.Instance.GetPercentLoaded() >= 0.6f, 300));
		AssetManager.Instance.LoadBundle("Weapons");
		HeadlessPlayer.Frames(300);

		Assert.True(AssetManager.Instance.FinishedLoading());
		Assert.Equal(GUIManager.MenuStates.ChapterSelect, GUIManager.Instance.menuState);
	}
}
