// Stand-in for the Unity engine: the static services (Time, Input, Screen, Application, QualitySettings,
// RenderSettings, SystemInfo, AudioListener, PlayerPrefs, Random, Debug) and WWW.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine {
	public static class Time {
		public static float time { get { return (float)Engine.time; } }
		public static float deltaTime { get { return Engine.deltaTime; } }
	}

	public static class Input {
		internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		internal static readonly bool[] held = new bool[3], down = new bool[3], up = new bool[3];
		internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		internal static string typed = string.Empty;
		internal static Vector3 mouse;

		public static Vector3 mousePosition { get { return mouse; } }
		public static string inputString { get { return typed; } }

		public static bool GetKeyDown(KeyCode key) {
			return keysDown.Contains(key);
		}

		// By Unity's lower-case key name: "a", "0", "escape", "space", "f1", "up" ...
		public static bool GetKeyDown(string name) {
			// A name that matches no key gives false here, whereas Unity throws an
			// ArgumentException for an unknown key name.
			foreach (KeyCode k in keysDown) {
				if (KeyName(k) == name) return true;
			}
			return false;
		}

		public static bool GetMouseButton(int button) {
			return button >= 0 && button < held.Length && held[button];
		}

		public static bool GetMouseButtonDown(int button) {
			return button >= 0 && button < down.Length && down[button];
		}

		public static bool GetMouseButtonUp(int button) {
			return button >= 0 && button < up.Length && up[button];
		}

		public static float GetAxis(string axisName) {
			float v;
			return axes.TryGetValue(axisName, out v) ? v : 0f;
		}

		public static float GetAxisRaw(string axisName) {
			// Returns the same value as GetAxis, whereas in Unity GetAxis is smoothed and
			// GetAxisRaw is not.
			return GetAxis(axisName);
		}

		internal static string KeyName(KeyCode k) {
			if (k >= KeyCode.A && k <= KeyCode.Z) return ((char)('a' + (k - KeyCode.A))).ToString();
			if (k >= KeyCode.Alpha0 && k <= KeyCode.Alpha9) return ((char)('0' + (k - KeyCode.Alpha0))).ToString();
			if (k >= KeyCode.F1 && k <= KeyCode.F15) return "f" + (k - KeyCode.F1 + 1);
			switch (k) {
			case KeyCode.UpArrow: return "up";
			case KeyCode.DownArrow: return "down";
			case KeyCode.LeftArrow: return "left";
			case KeyCode.RightArrow: return "right";
			}
			return k.ToString().ToLowerInvariant();
		}

		internal static void EndFrame() {
			keysDown.Clear();
			Array.Clear(down);
			Array.Clear(up);
			typed = string.Empty;
		}

		internal static void Clear() {
			EndFrame();
			Array.Clear(held);
			axes.Clear();
			mouse = new Vector3(0, 0, 0);
		}
	}

	public static class Screen {
		/// <summary>
		/// Starts at 1024 by 768 and follows no real window, unlike Unity's Screen, which reports
		/// the player window's size.
		/// </summary>
		internal static int w = 1024, h = 768;

		public static int width { get { return w; } }
		public static int height { get { return h; } }
		/// <summary>
		/// Both cursor settings are only stored and change nothing, unlike Unity, where they lock
		/// and hide the system cursor.
		/// </summary>
		public static bool lockCursor { get; set; }
		public static bool showCursor { get; set; } = true;
	}

	public static class Application {
		public static bool isEditor { get { return Engine.IsEditor; } }
		public static RuntimePlatform platform { get { return Engine.Platform; } }
		public static bool runInBackground { get; set; }

		public static void Quit() {
			Engine.QuitRequested = true;
		}

		// Kept as the hosting page receives it: fn("text", 1).
		public static void ExternalCall(string functionName, params object[] args) {
			StringBuilder call = new StringBuilder(functionName).Append('(');
			for (int i = 0; args != null && i < args.Length; i++) {
				if (i > 0) call.Append(", ");
				call.Append(Script(args[i]));
			}
			call.Append(')');
			Engine.ExternalCalls.Add(call.ToString());
			Engine.Write("Application.ExternalCall: " + call);
		}

		static string Script(object arg) {
			if (arg == null) return "null";
			string s = arg as string;
			if (s != null) return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r") + "\"";
			if (arg is bool) return (bool)arg ? "true" : "false";
			IFormattable f = arg as IFormattable;
			return f != null ? f.ToString(null, CultureInfo.InvariantCulture) : arg.ToString();
		}
	}

	/// <summary>
	/// The level is only stored and changes no rendering, unlike Unity, where setting it switches
	/// the quality settings.
	/// </summary>
	public static class QualitySettings {
		public static QualityLevel currentLevel { get; set; } = QualityLevel.Good;
	}

	public static class RenderSettings {
		public static float fogEndDistance { get; set; } = 300;
	}

	public static class SystemInfo {
		// Shader model 3.0: image effects run.
		public static int graphicsShaderLevel { get { return 30; } }
	}

	/// <summary>
	/// pause and volume are only stored and no sound is affected, unlike Unity, where they pause
	/// and scale all audio.
	/// </summary>
	public class AudioListener : Behaviour {
		public static bool pause { get; set; }
		public static float volume { get; set; } = 1;
	}

	// A file at Engine.PrefsPath, loaded on first use and written by Save(). One key a line:
	// type<TAB>key<TAB>value, with backslash, tab, CR and LF escaped.
	public static class PlayerPrefs {
		static Dictionary<string, KeyValuePair<char, string>> prefs;

		static Dictionary<string, KeyValuePair<char, string>> Prefs {
			get {
				if (prefs == null) Load();
				return prefs;
			}
		}

		static string Get(string key, char type) {
			KeyValuePair<char, string> v;
			return Prefs.TryGetValue(key, out v) && v.Key == type ? v.Value : null;
		}

		public static int GetInt(string key, int defaultValue = 0) {
			string v = Get(key, 'i');
			return v != null ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue = 0f) {
			string v = Get(key, 'f');
			return v != null ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
		}

		public static string GetString(string key, string defaultValue = "") {
			return Get(key, 's') ?? defaultValue;
		}

		public static void SetInt(string key, int value) {
			Prefs[key] = new KeyValuePair<char, string>('i', value.ToString(CultureInfo.InvariantCulture));
		}

		public static void SetFloat(string key, float value) {
			Prefs[key] = new KeyValuePair<char, string>('f', value.ToString("R", CultureInfo.InvariantCulture));
		}

		public static void SetString(string key, string value) {
			Prefs[key] = new KeyValuePair<char, string>('s', value ?? string.Empty);
		}

		public static void DeleteKey(string key) {
			Prefs.Remove(key);
		}

		public static void Save() {
			StringBuilder text = new StringBuilder();
			foreach (KeyValuePair<string, KeyValuePair<char, string>> p in Prefs) {
				text.Append(p.Value.Key).Append('\t').Append(Escape(p.Key)).Append('\t').Append(Escape(p.Value.Value)).Append('\n');
			}
			File.WriteAllText(Engine.PrefsPath, text.ToString());
		}

		static void Load() {
			prefs = new Dictionary<string, KeyValuePair<char, string>>();
			if (!File.Exists(Engine.PrefsPath)) return;
			foreach (string line in File.ReadAllText(Engine.PrefsPath).Split('\n')) {
				string[] parts = line.Split('\t');
				if (parts.Length == 3 && parts[0].Length == 1) {
					prefs[Unescape(parts[1])] = new KeyValuePair<char, string>(parts[0][0], Unescape(parts[2]));
				}
			}
		}

		internal static void Unload() {
			prefs = null;
		}

		static string Escape(string s) {
			return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");
		}

		static string Unescape(string s) {
			StringBuilder b = new StringBuilder();
			for (int i = 0; i < s.Length; i++) {
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length) {
					c = s[++i];
					if (c == 't') c = '\t'; else if (c == 'r') c = '\r'; else if (c == 'n') c = '\n';
				}
				b.Append(c);
			}
			return b.ToString();
		}
	}

	public static class Random {
		static System.Random rng = new System.Random();

		internal static void Reseed(int? seed) {
			rng = seed.HasValue ? new System.Random(seed.Value) : new System.Random();
		}

		// max is exclusive; Range(a, a) is a.
		public static int Range(int min, int max) {
			if (min == max) return min;
			if (min < max) return (int)rng.NextInt64(min, max);
			return (int)(max + 1 + rng.NextInt64(0, (long)min - max));
		}

		// Both ends included.
		public static float Range(float min, float max) {
			double t = rng.Next(0, (1 << 24) + 1) / (double)(1 << 24);
			return (float)(min + (max - (double)min) * t);
		}

		public static Vector3 insideUnitSphere {
			get {
				while (true) {
					double x = rng.NextDouble() * 2 - 1, y = rng.NextDouble() * 2 - 1, z = rng.NextDouble() * 2 - 1;
					if (x * x + y * y + z * z <= 1) return new Vector3((float)x, (float)y, (float)z);
				}
			}
		}

		public static Vector3 onUnitSphere {
			get {
				while (true) {
					double x = rng.NextDouble() * 2 - 1, y = rng.NextDouble() * 2 - 1, z = rng.NextDouble() * 2 - 1;
					double d = Math.Sqrt(x * x + y * y + z * z);
					if (d <= 1 && d > 1e-4) return new Vector3((float)(x / d), (float)(y / d), (float)(z / d));
				}
			}
		}
	}

	public static class Debug {
		public static void Log(object message) {
			Engine.Write(message == null ? "Null" : message.ToString());
		}

		// Nothing is drawn.
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) {
		}
	}

	// A real HTTP GET, run in the background; a coroutine that yields it resumes once it is done.
	public class WWW {
		static readonly HttpClient client = new HttpClient();
		volatile bool done;
		string body = string.Empty;
		string failure;

		public WWW(string url) {
			Task.Run(() => Fetch(url));
		}

		async Task Fetch(string url) {
			try {
				using (HttpResponseMessage response = await client.GetAsync(url)) {
					body = await response.Content.ReadAsStringAsync();
					if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			} catch (Exception e) {
				failure = e.Message;
			} finally {
				done = true;
			}
		}

		public bool isDone { get { return done; } }
		public string text { get { return done ? body : string.Empty; } }
		public string error { get { return done ? failure : null; } }

		// Form encoding: spaces become '+'.
		public static string EscapeURL(string s) {
			return WebUtility.UrlEncode(s);
		}
	}
}
