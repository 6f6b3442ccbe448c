using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

// the engine's paths, time and scene are one per process: tests run one at a time
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Each test is a launch of the game on an empty save folder: no scene objects, the game's statics as at start.
public abstract class GameTest : IDisposable
{
	/// <summary>
	/// a new folder per test instance, so no two tests share a save
	/// </summary>
	protected readonly string save = Path.Combine(Path.GetTempPath(), "zt-test-" + Guid.NewGuid().ToString("N"));

	protected GameTest()
	{
		Relaunch();
	}

	// Quit and start the game again over the same save folder, as a new process would.
	protected void Relaunch()
	{
		HeadlessPlayer.Reset();
		foreach (KeyValuePair<FieldInfo, object> s in sStatics)
		{
			s.Key.SetValue(null, s.Value);
			// the recorded object is the same one the game filled in the last test, so it is
			// emptied as well; arrays are restored but not cleared
			if (s.Value != null && !(s.Value is Array))
				foreach (string clear in new[] { "Clear", "clear" })
					s.Value.GetType().GetMethod(clear, BindingFlags.Public | BindingFlags.Instance, Type.EmptyTypes)?.Invoke(s.Value, null);
		}
		Directory.CreateDirectory(save);
		HeadlessPlayer.SetPaths(Player.FindDataPath(), save);
	}

	// the start, and the frames it takes to reach the chapter menu
	protected void BootToMenu()
	{
		Player.Boot(Player.FindDataPath(), save);
		HeadlessPlayer.Frames(300);
	}

	public void Dispose()
	{
		Relaunch();
		// Relaunch recreates the folder, so it is removed only after
		Directory.Delete(save, true);
	}

	static readonly Dictionary<FieldInfo, object> sStatics = new Dictionary<FieldInfo, object>();

	// the game's static fields as a launch finds them, recorded before any test runs; the lists and pools among them start empty
	[ModuleInitializer]
	internal static void RecordLaunchStatics()
	{
		// some static initialisers read the paths, so they are set before any value is recorded
		HeadlessPlayer.SetPaths(Player.FindDataPath(), Path.Combine(Path.GetTempPath(), "zt-test-launch"));
		// base types in the game's assembly are walked too; constants and readonly fields are
		// never restored, and a field reached from several types is recorded once
		foreach (Type t in typeof(User).Assembly.GetTypes())
			for (Type b = t; b != null && b.Assembly == t.Assembly; b = b.BaseType)
				if (!b.ContainsGenericParameters)
					foreach (FieldInfo f in b.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (!f.IsLiteral && !f.IsInitOnly && !sStatics.ContainsKey(f))
							sStatics[f] = f.GetValue(null);
	}
}
