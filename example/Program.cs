// Stand-in host (example): the program that plays the engine's host part. It builds the scene (Scene.cs,
// World.cs), runs frames with the wall clock and plays the player's typed commands from standard input
// (class Host, shared with the tests).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

public static class Program {
	static volatile bool inputEnded;

	public static int Main(string[] args) {
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		string tracker = "http://127.0.0.1:8765/", prefs = "example.prefs";
		bool editor = false;
		for (int i = 0; i < args.Length; i++) {
			if (args[i] == "--tracker" && i + 1 < args.Length) tracker = args[++i];
			else if (args[i] == "--prefs" && i + 1 < args.Length) prefs = args[++i];
			else if (args[i] == "--editor") editor = true;
			else {
				Console.Error.WriteLine("usage: dotnet run --project example [-- --tracker URL] [--editor] [--prefs FILE]");
				return 2;
			}
		}

		Engine.Reset();
		Engine.PrefsPath = prefs;
		Engine.IsEditor = editor;
		Engine.Platform = editor ? RuntimePlatform.WindowsEditor : RuntimePlatform.WindowsWebPlayer;
		Engine.SetScreen(1024, 768);
		SceneBuilder.Build(tracker);
		Console.WriteLine("Game started (tracker " + tracker + ", prefs " + prefs + ").");

		// Commands are read on their own thread and played one a frame.
		ConcurrentQueue<string> commands = new ConcurrentQueue<string>();
		Thread reader = new Thread(() => {
			string line;
			while ((line = Console.In.ReadLine()) != null) commands.Enqueue(line);
			inputEnded = true;
		});
		reader.IsBackground = true;
		reader.Start();

		Stopwatch clock = Stopwatch.StartNew();
		double last = 0, waitUntil = 0;
		int calls = 0;
		Host.Frame = () => {
			Thread.Sleep(16);
			double now = clock.Elapsed.TotalSeconds;
			Engine.Step((float)Math.Min(now - last, 0.1));
			last = now;
		};
		while (!Engine.QuitRequested) {
			string command;
			if (clock.Elapsed.TotalSeconds >= waitUntil) {
				if (commands.TryDequeue(out command)) {
					try {
						float wait = Host.Do(command);
						if (wait > 0) waitUntil = clock.Elapsed.TotalSeconds + wait;
					} catch (Exception e) {
						Console.Error.WriteLine(command + ": " + e.Message);
					}
				} else if (inputEnded && commands.IsEmpty) {
					break;
				}
			}
			if (!Engine.QuitRequested) Host.Frame();
			// What the hosting page receives (statistics), as it arrives.
			for (; calls < Engine.ExternalCalls.Count; calls++) Console.Error.WriteLine("page: " + Engine.ExternalCalls[calls]);
		}

		// Unity writes the preferences when the player quits.
		PlayerPrefs.Save();
		Console.Error.WriteLine("engine errors: " + Engine.ErrorCount);
		if (Engine.ErrorCount > 0)
			for (int i = Math.Max(0, Engine.Log.Count - 40); i < Engine.Log.Count; i++)
				Console.Error.WriteLine(Engine.Log[i]);
		return 0;
	}
}

// The player's commands, played into the engine stand-in (also used by the tests).
public static class Host {
	// One frame. Tests keep this fixed step; Program.cs steps with the wall clock.
	public static Action Frame = () => Engine.Step(1f / 60f);

	// The GUI camera: MenuCube's.
	public static Camera GuiCamera {
		get {
			GameObject g = GameObject.Find("MenuCube");
			return g ? g.camera : null;
		}
	}

	// Where the named active object shows on the screen through the GUI camera, in pixels.
	public static Vector3 ScreenPoint(string name) {
		GameObject g = GameObject.Find(name);
		if (!g) throw new ArgumentException("no active object named " + name);
		Vector3 v = GuiCamera.WorldToViewportPoint(g.transform.position);
		if (v.z <= 0 || v.x < 0 || v.x > 1 || v.y < 0 || v.y > 1)
			throw new ArgumentException(name + " is not on the screen");
		return new Vector3(v.x * Screen.width, v.y * Screen.height, 0);
	}

	// Points the mouse at the object (a frame), presses the left button (a frame) and releases it (a frame),
	// following the object if the camera is still moving.
	public static void Click(string name) {
		for (int step = 0; step < 3; step++) {
			Vector3 p = ScreenPoint(name);
			Engine.SetMousePosition(p.x, p.y);
			if (step > 0) Engine.SetMouseButton(0, step == 1);
			Frame();
		}
	}

	// A key down for one frame: Unity's lower-case names ("space", "escape", "f1", "a", "0", "up").
	public static void Key(string name) {
		Engine.PressKey(ParseKey(name));
		Frame();
	}

	public static KeyCode ParseKey(string name) {
		KeyCode k;
		if (name.Length == 1 && char.IsDigit(name[0])) return (KeyCode)Enum.Parse(typeof(KeyCode), "Alpha" + name);
		if (name == "up" || name == "down" || name == "left" || name == "right") name += "arrow";
		if (!char.IsDigit(name[0]) && Enum.TryParse(name, true, out k)) return k;
		throw new ArgumentException("unknown key " + name);
	}

	// Characters typed in one frame (Input.inputString); "\b" stands for backspace.
	public static void Type(string text) {
		Engine.Type(text.Replace("\\b", "\b"));
		Frame();
	}

	// Each visible text as "NAME: text" (a button's text under the button's name), then a status line.
	public static List<string> ScreenLines() {
		List<string> lines = new List<string>();
		foreach (TextMesh tm in UnityEngine.Object.FindObjectsOfType(typeof(TextMesh))) {
			Renderer r = tm.renderer;
			if (string.IsNullOrEmpty(tm.text) || r == null || !r.enabled || !r.isVisible || Collapsed(tm.transform)) continue;
			string text = tm.text.Replace("\n", " / ");
			Color c = r.sharedMaterial != null ? r.sharedMaterial.color : Color.white;
			if (c.r == 0 && c.g == 1 && c.b == 0) text += " (green)";
			GameObject owner = tm.gameObject;
			Transform p = tm.transform.parent;
			if (p != null) {
				GUIButton b = p.GetComponent<GUIButton>();
				GUIRadioButton rb = p.GetComponent<GUIRadioButton>();
				if (b != null) text += b.Enabled ? "" : " (disabled)";
				if (rb != null) text = (rb.Value ? "[x] " : "[ ] ") + text;
				if (b != null || rb != null || p.GetComponent<GUIInputBox>() != null) owner = p.gameObject;
			}
			lines.Add(owner.name + ": " + text);
		}
		foreach (GUITexture g in UnityEngine.Object.FindObjectsOfType(typeof(GUITexture)))
			if (g.enabled) lines.Add(g.gameObject.name + ": +");
		Player player = Player.Singleton;
		string where = "none", speed = "0";
		if (player != null) {
			Vector3 v = player.transform.position;
			where = string.Format(CultureInfo.InvariantCulture, "({0:0.0},{1:0.0},{2:0.0})", v.x, v.y, v.z);
			speed = ((float)player.speed).ToString("0.0", CultureInfo.InvariantCulture);
		}
		lines.Add(string.Format(CultureInfo.InvariantCulture, "time={0:0.00}s cursor={1} player={2} speed={3} sound={4}",
			Time.time, Screen.lockCursor ? "locked" : "free", where, speed, AudioListener.pause ? "off" : "on"));
		return lines;
	}

	// Shrunk to nothing by a zero scale on the way up (the menu during a run).
	static bool Collapsed(Transform t) {
		for (; t != null; t = t.parent)
			if (t.localScale.x == 0 || t.localScale.y == 0 || t.localScale.z == 0) return true;
		return false;
	}

	// Runs one command line; returns the seconds to wait before the next ("wait S"), else 0.
	public static float Do(string line) {
		string[] w = line.Trim().Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0 || w[0].StartsWith("#")) return 0;
		string rest = w.Length > 1 ? w[1] : "";
		string[] a = rest.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		switch (w[0]) {
		case "wait": return Num(a[0]);
		case "click": Click(rest); break;
		case "key": Key(rest.ToLowerInvariant()); break;
		case "type": Type(rest); break;
		case "mouse": Engine.SetMousePosition(Num(a[0]), Num(a[1])); break;
		case "button": Engine.SetMouseButton(int.Parse(a[0]), a[1] == "1"); break;
		// The value is the last word: axis names may hold a space ("Mouse X").
		case "axis": Engine.SetAxis(rest.Substring(0, rest.LastIndexOf(' ')), Num(a[a.Length - 1])); break;
		case "page": {
			string[] p = rest.Split(new char[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
			GameObject g = GameObject.Find(p[0]);
			if (!g) throw new ArgumentException("no active object named " + p[0]);
			if (p.Length > 2) g.SendMessage(p[1], p[2]);
			else g.SendMessage(p[1]);
			break;
		}
		case "screen":
			foreach (string s in ScreenLines()) Console.WriteLine(s);
			break;
		default: throw new ArgumentException("unknown command " + w[0]);
		}
		return 0;
	}

	static float Num(string s) {
		return float.Parse(s, CultureInfo.InvariantCulture);
	}
}
