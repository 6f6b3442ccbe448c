// The start: plays the Unity player's part for the "Game" scene, headless; commands on standard input, one a line.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class Player
{
	public static int Main(string[] args)
	{
		// Without --save, the prefs and saves go to ".zombietoss" in the user's home folder. This
		// path becomes Application.persistentDataPath.
		string save = Option(args, "--save") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".zombietoss");
		// Without --server, ServerHost keeps its default.
		HeadlessPlayer.ServerHost = Option(args, "--server") ?? HeadlessPlayer.ServerHost;
		// The tutorial is disabled unless "--tutorial" appears anywhere in the arguments.
		Boot(FindDataPath(), save, Array.IndexOf(args, "--tutorial") >= 0);
		string line;
		// HasQuit is tested before each read, so a "quit" command or the game's own quit ends the
		// loop without waiting for another line. End of input also ends it.
		while (!HeadlessPlayer.HasQuit && (line = Console.ReadLine()) != null)
			Command(line);
		// This also runs after a "quit" command. Quit returns at once when HasQuit is already set,
		// so the quit steps never run twice.
		HeadlessPlayer.Quit();
		return 0;
	}

	static string Option(string[] args, string name)
	{
		int i = Array.IndexOf(args, name);
		// A name given as the last argument, with no value after it, counts as absent.
		return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
	}

	// src/, as Unity's Assets folder: looked for above the working directory, then above the program.
	public static string FindDataPath()
	{
		// The working directory is searched first, so a src tree above it wins over one above the
		// program.
		foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
			for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
				if (Directory.Exists(Path.Combine(d.FullName, "src", "Resources")))
					return Path.Combine(d.FullName, "src");
		throw new DirectoryNotFoundException("src/Resources not found above " + Directory.GetCurrentDirectory());
	}

	// The root objects of the "Game" scene that the code reaches by Instance, tag or FindObjectOfType.
	public static void Boot(string dataPath, string persistentDataPath, bool tutorial = false)
	{
		Directory.CreateDirectory(persistentDataPath);
		HeadlessPlayer.SetPaths(dataPath, persistentDataPath);
		// UIPreferences with its inspector fields set before its Awake copies them into the statics the boot steps read
		GameObject preferences = new GameObject("UIPreferences");
		preferences.active = false;
		preferences.AddComponent<UIPreferences>().DisableTutorial = !tutorial;
		preferences.active = true;
		GameObject main = new GameObject("Main Camera");
		main.tag = "MainCamera";
		// At z = -10 the camera sits in front of the z = 0 plane, where the spawn points are.
		main.transform.position = new Vector3(0f, 0f, -10f);
		Camera camera = main.AddComponent<Camera>();
		camera.orthographic = true;
		camera.orthographicSize = 5f;
		// Every layer except GUI. Leave GUI out, or the main camera would draw the UI too.
		camera.cullingMask = ~(1 << LayerMask.NameToLayer("GUI"));
		_ = GUIManager.Instance; // the "UI Camera", from its Resources prefab; InputManager's Awake looks for it
		new GameObject("AssetManager").AddComponent<AssetManager>();
		new GameObject("AudioManager").AddComponent<AudioManager>();
		new GameObject("InputManager").AddComponent<InputManager>();
		new GameObject("Instantiate_Loading").AddComponent<Instantiate_Loading>();
		new GameObject("ParticleEffectFactory").AddComponent<ParticleEffectFactoryInterface>();
		new GameObject("RateMeListener").AddComponent<RateMeListener>(); // answers the native rate-me dialog
		// Spawn points as the wave and smart-bomb data name them: below the view, forward (up) = launch direction.
		SpawnPointManager spawns = new GameObject("SpawnPointManager").AddComponent<SpawnPointManager>();
		// The names and xs arrays pair by index, so both must stay the same length. The two
		// smart-bomb points sit outside the five lanes, at x = -6 and x = 6.
		string[] names = { "SpawnLeft", "SpawnMidLeft", "SpawnCenter", "SpawnMidRight", "SpawnRight", "SmartBomb_Spawn", "SmartBomb_Return" };
		float[] xs = { -5f, -2.5f, 0f, 2.5f, 5f, -6f, 6f };
		spawns.spawnPoints = new SpawnPointManager.SpawnPoint[names.Length];
		for (int i = 0; i < names.Length; i++)
		{
			Transform point = new GameObject(names[i]).transform;
			point.parent = spawns.transform;
			// y = -6.5 is just below the view: orthographicSize 5 with the camera at y 0 shows y
			// from -5 to 5.
			point.position = new Vector3(xs[i], -6.5f, 0f);
			// Up = -z makes each point's up face the camera.
			point.rotation = Quaternion.LookRotation(Vector3.up, -Vector3.forward);
			spawns.spawnPoints[i] = new SpawnPointManager.SpawnPoint { transform = point };
		}
	}

	// One input line, applied between frames.
	public static void Command(string line)
	{
		List<string> a = Split(line);
		if (a.Count == 0)
			return;
		try
		{
			switch (a[0])
			{
				// A missing argument makes a[1] throw ArgumentOutOfRangeException. The catch below
				// reports it as a bad command.
				case "frames": HeadlessPlayer.Frames(int.Parse(a[1])); break;
				case "tap": HeadlessPlayer.Tap(F(a[1]), F(a[2])); break;
				// With no sixth argument there are 5 move frames, so 7 frames run in all.
				case "swipe": HeadlessPlayer.Swipe(F(a[1]), F(a[2]), F(a[3]), F(a[4]), a.Count > 5 ? int.Parse(a[5]) : 5); break;
				// Key names are case-insensitive. An unknown name throws ArgumentException, which
				// prints "bad command".
				case "key": HeadlessPlayer.Key((KeyCode)Enum.Parse(typeof(KeyCode), a[1], true)); break;
				// Without a fourth word, the method gets null as its argument.
				case "send": HeadlessPlayer.SendMessage(a[1], a[2], a.Count > 3 ? a[3] : null); break;
				case "suspend": HeadlessPlayer.Pause(true); break;
				case "resume": HeadlessPlayer.Pause(false); break;
				case "quit": HeadlessPlayer.Quit(); break;
				default: Console.WriteLine("unknown command: " + line); break;
			}
		}
		catch (Exception e) when (e is FormatException || e is ArgumentException || e is ArgumentOutOfRangeException)
		{
			Console.WriteLine("bad command: " + line);
		}
	}

	/// <summary>
	/// InvariantCulture makes "1.5" parse the same on every system locale.
	/// </summary>
	static float F(string s) { return float.Parse(s, System.Globalization.CultureInfo.InvariantCulture); }

	// Words split at spaces; "a quoted name" stays one word.
	static List<string> Split(string line)
	{
		List<string> words = new List<string>();
		// After splitting at quotes, the odd pieces are the quoted ones. For `send "Main Camera"
		// Go`, the pieces are "send ", "Main Camera" and " Go", giving three words. An unclosed
		// quote keeps the rest of the line as one word.
		string[] parts = line.Trim().Split('"');
		for (int i = 0; i < parts.Length; i++)
		{
			if (i % 2 == 1)
				words.Add(parts[i]);
			else
				words.AddRange(parts[i].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
		}
		return words;
	}
}
