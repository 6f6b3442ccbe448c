using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

// Play sessions recorded as CSV and uploaded to the game's session server (here the server stand-in on this machine):
// when the app is suspended, and at boot for the snapshots saved while it could not be reached.
public class SessionTests : GameTest, IDisposable
{
	/// <summary>
	/// Kept so Dispose can point the game back at its usual host.
	/// </summary>
	readonly string host = HeadlessPlayer.ServerHost;
	/// <summary>
	/// A fresh folder per test, so a CSV from another test can never be found here.
	/// </summary>
	readonly string received = Path.Combine(Path.GetTempPath(), "zt-server-" + Guid.NewGuid().ToString("N"));
	HttpListener server;

	// a free port on this machine, where the game's server addresses now go; the server is started on it when asked
	int PointAtFreePort()
	{
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		int port = ((IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		HeadlessPlayer.ServerHost = "127.0.0.1:" + port;
		return port;
	}

	// frames, with time for the requests on the wire, until done
	internal static bool Wait(Func<bool> done)
	{
		// At most 300 tries of 10 ms plus a frame; the result is returned so the caller asserts
		// it.
		for (int i = 0; i < 300 && !done(); i++)
		{
			Thread.Sleep(10);
			HeadlessPlayer.Step();
		}
		return done();
	}

	string[] Snapshots()
	{
		return Directory.GetFiles(Path.Combine(save, "Sessions"), "*.ses");
	}

	[Fact]
	public void SuspendingSavesTheUserAndUploadsThePlayedLevelAsCsvWithAComboRowPerComboSize()
	{
		server = GameServer.Start(PointAtFreePort(), received);
		BootToMenu();
		LevelTests.StartChapter1Level(0);
		Assert.True(LevelTests.SwipeUntil(() => GUIManager.Instance.activeOverlay == GUIManager.OverlayStates.GameOverSuccess, 150));
		CutManager cuts = Game.Instance.cutManager;
		string userSave = Path.Combine(save, "Data", "Saves", "UserSave.dat");
		// Deleted so that finding it after the pause proves suspending saved the user.
		File.Delete(userSave);

		HeadlessPlayer.Pause(true);
		Assert.True(File.Exists(userSave));
		// The uploader object exists only while an upload is in progress.
		Assert.True(Wait(() => GameObject.Find("Session Uploader") == null));
		string[] rows = File.ReadAllLines(Assert.Single(Directory.GetFiles(received, "Zombie_*.csv")));
		Assert.Contains("Chapter,1,", rows);
		Assert.Contains("Level,1,", rows);
		Assert.Contains("Score," + Game.Instance.DisplayScore + ",", rows);
		Assert.Contains("Total Combos," + cuts.GetTotalCombos() + ",", rows);
		// Combo rows run from the smallest to the largest registered size and must add up to the
		// total.
		int sum = 0;
		for (int size = cuts.MinComboToRegister(); size <= cuts.MaxComboToRegister(); size++)
			sum += int.Parse(Array.Find(rows, r => r.StartsWith("Combo " + size + ",")).Split(',')[1]);
		Assert.Equal(cuts.GetTotalCombos(), sum);

		// uploaded sessions are not sent again
		HeadlessPlayer.Pause(false);
		// A second suspend after a successful upload creates no uploader.
		HeadlessPlayer.Pause(true);
		Assert.Null(GameObject.Find("Session Uploader"));
	}

	[Fact]
	public void ASnapshotSavedWhileTheServerIsDownIsUploadedAtTheNextBootThatReachesItThenRemoved()
	{
		// Nothing listens on the port yet, so every upload in this part fails.
		int port = PointAtFreePort();
		BootToMenu();
		LevelTests.StartChapter1Level(0);
		HeadlessPlayer.Tap(921, 512);
		HeadlessPlayer.Frames(2);
		HeadlessPlayer.Tap(480, 192);
		HeadlessPlayer.Frames(2);
		HeadlessPlayer.Tap(352, 224);
		HeadlessPlayer.Frames(300);
		// playing again saves what was recorded so far; a failed upload on suspend leaves the level going on
		LevelTests.StartChapter1Level(0);
		string snapshot = Assert.Single(Snapshots());
		HeadlessPlayer.Pause(true);
		Assert.True(Wait(() => GameObject.Find("Session Uploader") == null));
		HeadlessPlayer.Pause(false);
		Assert.True(LevelTests.SwipeUntil(() => GUIManager.Instance.activeOverlay == GUIManager.OverlayStates.GameOverSuccess, 150));

		HeadlessPlayer.Quit();
		Relaunch();
		BootToMenu();
		Assert.True(Wait(() => GameObject.Find("Session Uploader") == null));
		// A boot that cannot reach the server keeps the same snapshot file.
		Assert.Equal(snapshot, Assert.Single(Snapshots()));

		// Started on the port the game was pointed at, so the next boot reaches it.
		server = GameServer.Start(port, received);
		HeadlessPlayer.Quit();
		Relaunch();
		BootToMenu();
		Assert.True(Wait(() => Snapshots().Length == 0));
		// The uploaded CSV takes the snapshot's file name.
		string csv = File.ReadAllText(Path.Combine(received, Path.GetFileNameWithoutExtension(snapshot) + ".csv"));
		Assert.StartsWith("Chapter,1,\nLevel,1,\nGame ID,0,", csv);
	}

	/// <summary>
	/// Hides the base Dispose, so the host, server and received folder are undone before the base
	/// cleanup.
	/// </summary>
	public new void Dispose()
	{
		HeadlessPlayer.ServerHost = host;
		server?.Stop();
		if (Directory.Exists(received))
			Directory.Delete(received, true);
		base.Dispose();
	}
}
