using UnityEngine;
using Xunit;

public class ChapterTests : GameTest
{
	[Fact]
	public void TheShippedChaptersUnlockLevelByLevelAndTheSecondChapterAtSixKeys()
	{
		BootToMenu();
		ChapterManager chapters = ChapterManager.Instance;
		// three chapters of 4, 4 and 1 levels; chapter and level indices count from 0
		Assert.Equal((3, 4, 4, 1), (chapters.GetNumberOfChapters(), chapters.GetLevelsInChapters(0), chapters.GetLevelsInChapters(1), chapters.GetLevelsInChapters(2)));
		// so LevelFile(1, 3) is the second chapter's fourth level
		Assert.Equal(("Chapter1Level1", "Chapter2Level4"), (chapters.LevelFile(0, 0), chapters.LevelFile(1, 3)));
		Assert.Equal(6, chapters.GetChapterKeysRequired(1));

		// a new game: the first level only
		Assert.True(chapters.GetLevelUnlocked(0, 0));
		// a locked level can't be played: PlayLevel answers false and starts nothing
		Assert.False(chapters.GetLevelUnlocked(0, 1));
		Assert.False(chapters.GetChapterUnlocked(1));
		Assert.False(chapters.PlayLevel(0, 1));

		Win(chapters, 0, 0, 3);
		Assert.True(chapters.GetLevelUnlocked(0, 1));
		Assert.False(chapters.GetLevelUnlocked(0, 2));
		Assert.False(chapters.GetChapterUnlocked(1));
		// replaying with fewer keys keeps the best: still 3, not 3 + 1 = 4
		Win(chapters, 0, 0, 1);
		Assert.Equal(3, chapters.KeysEarned());

		// 3 + 3 = 6 keys, the second chapter's requirement, so it unlocks with the next level
		Win(chapters, 0, 1, 3);
		Assert.Equal(6, chapters.KeysEarned());
		Assert.True(chapters.GetLevelUnlocked(0, 2));
		Assert.True(chapters.GetChapterUnlocked(1));
	}

	[Fact]
	public void TheBackgroundsLayersAreBuiltFromTilesStillOnTheMenuUnlessTheChaptersMoveAndScrollInALevelAtTheirSpeeds()
	{
		BootToMenu();
		Transform[] tiles = RightmostTiles();
		float[] x = X(tiles);
		Assert.Equal(3, tiles.Length);
		HeadlessPlayer.Frames(30);
		// exact float equality: the menu's layers don't drift at all while idle
		Assert.Equal(x, X(tiles));
		// a flick to the next chapter carries them along, then they rest again
		HeadlessPlayer.Swipe(540, 300, 420, 300, 3);
		HeadlessPlayer.Frames(60);
		// every layer moved left with the flick
		for (int i = 0; i < tiles.Length; i++)
			Assert.True(tiles[i].position.x < x[i]);
		// back to chapter 1, so StartChapter1Level's tap at the centre picks chapter 1
		HeadlessPlayer.Swipe(420, 300, 540, 300, 3);
		HeadlessPlayer.Frames(60);

		// chapter 1 plays in the graveyard, whose layers scroll left each at its own speed
		LevelTests.StartChapter1Level(0);
		Assert.Equal("Graveyard", ChapterManager.Instance.CurrentLevelBackground().backgroundName);
		tiles = RightmostTiles();
		x = X(tiles);
		HeadlessPlayer.Frames(15);
		// 15 frames are half a second of play, so the nearest layer moves 1.2 * 0.5 = 0.6 to the
		// left
		float[] speeds = { 0.2f, 0.5f, 1.2f };
		for (int i = 0; i < tiles.Length; i++)
			Assert.Equal(x[i] - speeds[i] * 0.5f, tiles[i].position.x, 3);
	}

	// each background layer's rightmost tile in view (the view is 15 wide about x 0)
	static Transform[] RightmostTiles()
	{
		BackgroundLayer[] layers = GameObject.Find("BackgroundLayers").GetComponentsInChildren<BackgroundLayer>();
		Transform[] tiles = new Transform[layers.Length];
		for (int i = 0; i < layers.Length; i++)
			foreach (BackgroundTile tile in layers[i].GetComponentsInChildren<BackgroundTile>())
				if (tile.transform.position.x - tile.width / 2 < 7.5f && (tiles[i] == null || tile.transform.position.x > tiles[i].position.x))
					tiles[i] = tile.transform;
		return tiles;
	}

	static float[] X(Transform[] tiles)
	{
		// the positions are copied now, so later moves don't change the returned array
		return System.Array.ConvertAll(tiles, t => t.position.x);
	}

	[Fact]
	public void ASwipeOnTheChapterMenuMovesToTheSecondChapterWhoseLockedButtonAsksForKeysButTheUnlockedFirstDoesNot()
	{
		BootToMenu();
		ChapterSelectScreen screen = (ChapterSelectScreen)Object.FindObjectOfType(typeof(ChapterSelectScreen));
		// a short flick leftwards: the drag alone would stay on chapter 1, the swipe moves on
		HeadlessPlayer.Swipe(540, 300, 420, 300, 3);
		// the selection changes within the swipe, before the 60 frames that let the menu settle
		Assert.Equal(1, screen.selectedChapter);
		HeadlessPlayer.Frames(60);

		// the centre button is now the locked second chapter's
		HeadlessPlayer.Tap(480, 300);
		HeadlessPlayer.Frames(30);
		Assert.True(TutorialDisplay.Instance.isTutorialOpen);
		// no keys earned yet, so the message asks for all six the chapter needs
		Assert.Contains("还需要6个", TutorialDisplay.Instance.tutorialTextMesh.text);
		Assert.Equal(GUIManager.MenuStates.ChapterSelect, GUIManager.Instance.menuState);

		// its two messages closed, the unlocked first chapter beside the centred second asks for no keys
		HeadlessPlayer.Frames(60);
		// one tap per message, with time for the second to show
		HeadlessPlayer.Tap(480, 600);
		HeadlessPlayer.Frames(60);
		HeadlessPlayer.Tap(480, 600);
		Assert.True(LevelTests.Until(() => !TutorialDisplay.Instance.isTutorialOpen, 300));
		// the first chapter's button, left of the centred second; tapping it doesn't move the
		// selection
		HeadlessPlayer.Tap(100, 300);
		HeadlessPlayer.Frames(30);
		Assert.False(TutorialDisplay.Instance.isTutorialOpen);
		Assert.Equal(1, screen.selectedChapter);
	}

	[Fact]
	public void TheBackKeyOnTheChapterMenuAsksBeforeQuittingTheGame()
	{
		BootToMenu();
		HeadlessPlayer.Key(KeyCode.Escape);
		HeadlessPlayer.Frames(5);
		Assert.True(GUIManager.Instance.IsConfirmationWindowOpen());
		HeadlessPlayer.Tap(608, 224);	// No
		HeadlessPlayer.Frames(5);
		Assert.False(GUIManager.Instance.IsConfirmationWindowOpen() || HeadlessPlayer.HasQuit);

		// asked again, the back key answers yes
		HeadlessPlayer.Key(KeyCode.Escape);
		HeadlessPlayer.Frames(5);
		// the back key with the window open counts as Yes
		HeadlessPlayer.Key(KeyCode.Escape);
		HeadlessPlayer.Frames(5);
		Assert.True(HeadlessPlayer.HasQuit);
	}

	// a level played and won, recorded as GameOverSuccess.ApplyRewards does
	internal static void Win(ChapterManager chapters, int chapter, int level, int keys)
	{
		// a locked level fails here, so wins must come in unlock order
		Assert.True(chapters.PlayLevel(chapter, level));
		chapters.GiveKeysEarnedInLevel(keys, false);
		chapters.GiveTimeInLevel(60f, false);
		chapters.GiveLevelCompleted();
	}
}
