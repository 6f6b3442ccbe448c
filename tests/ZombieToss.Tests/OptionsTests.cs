/*
 * Drives the options screen over the chapter menu by tapping screen points. The local Tap waits
 * five frames after each tap so the menu has reacted before the next tap or check. One test turns
 * music off and checks that the setting survives a relaunch. The other opens the credits, watches
 * them scroll and leaves with Escape.
 */
using UnityEngine;
using Xunit;

// The options screen over the chapter menu, as the player taps it.
public class OptionsTests : GameTest
{
	static void Tap(float x, float y)
	{
		HeadlessPlayer.Tap(x, y);
		HeadlessPlayer.Frames(5);
	}

	[Fact]
	public void TheMusicToggleSilencesTheMusicAndTheSettingOutlivesARelaunch()
	{
		BootToMenu();
		Tap(64, 48);	// options
		Tap(608, 384);	// music
		Tap(480, 128);	// close
		Assert.False(AudioManager.IsMusicEnabled);
		Assert.True(AudioManager.IsSFXEnabled);
		Assert.Equal(GUIManager.OverlayStates.None, GUIManager.Instance.activeOverlay);

		// Relaunch keeps the same save folder, so the music setting can only come from what was
		// stored there.
		Relaunch();
		BootToMenu();
		Assert.False(AudioManager.IsMusicEnabled);
		Assert.True(AudioManager.Instance.GetComponent<AudioSource>().mute);
	}

	[Fact]
	public void TheCreditsScrollByThemselvesAndTheBackKeyReturnsToTheChapterMenu()
	{
		BootToMenu();
		Tap(64, 48);	// options
		Tap(480, 256);	// credits
		Assert.Equal(GUIManager.MenuStates.Credits, GUIManager.Instance.menuState);
		CreditsScreen credits = (CreditsScreen)Object.FindObjectOfType(typeof(CreditsScreen));
		Assert.Contains("LEAD PROGRAMMER", credits.creditsText.text);
		float y = credits.creditsText.transform.position.y;
		HeadlessPlayer.Frames(60);
		// A larger y means the text has moved up the screen.
		Assert.True(credits.creditsText.transform.position.y > y);

		HeadlessPlayer.Key(KeyCode.Escape);
		HeadlessPlayer.Frames(5);
		Assert.Equal(GUIManager.MenuStates.ChapterSelect, GUIManager.Instance.menuState);
	}
}
