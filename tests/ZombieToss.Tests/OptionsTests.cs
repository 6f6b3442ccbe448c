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

		Relaunch();
		BootToMenu();
		Assert.False(AudioManager.IsMusicEnabled);
		Assert.True(AudioManager.Instance.GetComponent<AudioSource>().mute);
	}
}
