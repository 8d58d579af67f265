// Stand-in for the Unity engine: the host API (scene build, reset, frame step, input feed, settings, output)
// and the engine's inner loop: lifecycle callbacks, messages and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public static class Engine {
		// Settings the host sets.
		public static bool IsEditor;
		public static RuntimePlatform Platform = RuntimePlatform.WindowsWebPlayer;
		public static string PrefsPath = "PlayerPrefs.txt";

		// Output the host reads.
		public static readonly List<string> Log = new List<string>();
		public static readonly List<string> ExternalCalls = new List<string>();
		public static int ErrorCount { get; private set; }
		public static bool QuitRequested { get; internal set; }

		internal static bool building;
		internal static int frame;
		internal static double time;
		internal static float deltaTime;
		static readonly List<Coroutine> routines = new List<Coroutine>();

		// Destroys every object and puts every static state back as at launch (PrefsPath is kept).
		public static void Reset() {
			foreach (GameObject go in GameObject.all) {
				foreach (Component c in go.components) c.destroyed = true;
				go.destroyed = true;
			}
			GameObject.all.Clear();
			routines.Clear();
			building = false;
			frame = 0;
			time = 0;
			deltaTime = 0;
			Input.Clear();
			Log.Clear();
			ErrorCount = 0;
			ExternalCalls.Clear();
			QuitRequested = false;
			PlayerPrefs.Unload();
			Random.Reseed(null);
			Physics.ResetState();
			SetScreen(1024, 768);
			Screen.lockCursor = false;
			Screen.showCursor = true;
			IsEditor = false;
			Platform = RuntimePlatform.WindowsWebPlayer;
			Application.runInBackground = false;
			QualitySettings.currentLevel = QualityLevel.Good;
			RenderSettings.fogEndDistance = 300;
			AudioListener.pause = false;
			AudioListener.volume = 1;
		}

		// While a scene is built, Awake and OnEnable wait, so inspector references can be set first.
		public static void BeginScene() {
			building = true;
		}

		public static void EndScene() {
			building = false;
			foreach (GameObject go in GameObject.all.ToArray()) {
				if (go.active && !go.destroyed) Activate(go);
			}
		}

		// One frame: Start, Update, coroutines, LateUpdate, physics, rendering; then this frame's input ends.
		public static void Step(float deltaTime) {
			frame++;
			Engine.deltaTime = deltaTime;
			time += deltaTime;
			List<MonoBehaviour> scripts = Starts();
			foreach (MonoBehaviour mb in scripts) {
				if (Runs(mb) && mb.started) Callback(mb, "Update");
			}
			foreach (Coroutine co in routines.ToArray()) {
				if (co.done) continue;
				if (Object.IsNull(co.owner) || !co.owner.gameObject.active) Finish(co);
				else if (Ready(co)) Advance(co);
			}
			// Scripts added during Update start before LateUpdate and the render pass, as in Unity.
			foreach (MonoBehaviour mb in Starts()) {
				if (Runs(mb) && mb.started) Callback(mb, "LateUpdate");
			}
			Physics.Step();
			Camera.RenderPass();
			Input.EndFrame();
		}

		static List<MonoBehaviour> Starts() {
			List<MonoBehaviour> scripts = new List<MonoBehaviour>(Live<MonoBehaviour>());
			foreach (MonoBehaviour mb in scripts) {
				if (Runs(mb) && !mb.started) {
					mb.started = true;
					IEnumerator routine = Callback(mb, "Start") as IEnumerator;
					if (routine != null) StartRoutine(mb, routine, null);
				}
			}
			return scripts;
		}

		static bool Runs(MonoBehaviour mb) {
			return !mb.destroyed && mb.enabledFlag && mb.awake == 2 && mb.go.active && !mb.go.destroyed;
		}

		// Input feed: downs and ups last until the end of the next Step.
		public static void PressKey(KeyCode key) {
			Input.keysDown.Add(key);
		}

		public static void Type(string text) {
			Input.typed += text;
		}

		public static void SetAxis(string name, float value) {
			Input.axes[name] = value;
		}

		public static void SetMouseButton(int button, bool held) {
			if (button < 0 || button >= Input.held.Length || Input.held[button] == held) return;
			Input.held[button] = held;
			if (held) Input.down[button] = true; else Input.up[button] = true;
		}

		public static void SetMousePosition(float x, float y) {
			Input.mouse = new Vector3(x, y, 0);
		}

		public static void SetScreen(int width, int height) {
			Screen.w = width;
			Screen.h = height;
		}

		public static void Seed(int seed) {
			Random.Reseed(seed);
		}

		// Every component of type T on an active, live object, in creation order (disabled ones included).
		internal static IEnumerable<T> Live<T>() where T : class {
			foreach (GameObject go in GameObject.all.ToArray()) {
				for (int i = 0; i < go.components.Count; i++) {
					if (go.destroyed || !go.active) break;
					Component c = go.components[i];
					T t = c as T;
					if (t != null && !c.destroyed) yield return t;
				}
			}
		}

		// Log output: Debug.Log, print and ExternalCall. Standard error only with UNITY_STUB_LOG=1.
		internal static void Write(string line) {
			Log.Add(line);
			if (Environment.GetEnvironmentVariable("UNITY_STUB_LOG") == "1") Console.Error.WriteLine(line);
		}

		internal static void Error(Exception e) {
			TargetInvocationException wrapped = e as TargetInvocationException;
			if (wrapped != null && wrapped.InnerException != null) e = wrapped.InnerException;
			LogError("Exception: " + e);
		}

		internal static void LogError(string message) {
			Log.Add(message);
			Console.Error.WriteLine(message);
			ErrorCount++;
		}

		internal static object Call(object target, MethodInfo method, object[] args) {
			try {
				return method.Invoke(target, args);
			} catch (Exception e) {
				Error(e);
				return null;
			}
		}

		// Lifecycle ------------------------------------------------------------------------------

		static readonly Dictionary<(System.Type, string), MethodInfo> callbacks = new Dictionary<(System.Type, string), MethodInfo>();
		static readonly Dictionary<(System.Type, string), List<MethodInfo>> messages = new Dictionary<(System.Type, string), List<MethodInfo>>();
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// A callback without parameters, of any access, on the script class or a base below MonoBehaviour.
		static object Callback(Behaviour b, string name) {
			MethodInfo m;
			if (!callbacks.TryGetValue((b.GetType(), name), out m)) {
				for (System.Type t = b.GetType(); m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
					m = t.GetMethod(name, Declared, null, System.Type.EmptyTypes, null);
				}
				callbacks[(b.GetType(), name)] = m;
			}
			return m == null ? null : Call(b, m, null);
		}

		internal static void Activate(GameObject go) {
			if (building) return;
			for (int i = 0; i < go.components.Count; i++) Wake(go.components[i]);
		}

		internal static void Deactivate(GameObject go) {
			for (int i = 0; i < go.components.Count; i++) {
				Behaviour b = go.components[i] as Behaviour;
				if (b != null) {
					Refresh(b);
					StopRoutines(b as MonoBehaviour, null);
				}
			}
		}

		// Awake once, when the component first is on an active object; then OnEnable if enabled.
		internal static void Wake(Component c) {
			Behaviour b = c as Behaviour;
			if (b == null || b.destroyed || !b.go.active || building) return;
			if (b.awake == 0) {
				b.awake = 1;
				if (b is MonoBehaviour) Callback(b, "Awake");
				b.awake = 2;
			}
			Refresh(b);
		}

		// Sends OnEnable or OnDisable when the behaviour's on-state changes.
		internal static void Refresh(Behaviour b) {
			bool on = b.awake == 2 && b.enabledFlag && !b.destroyed && b.go != null && b.go.active && !b.go.destroyed;
			if (on == b.on) return;
			b.on = on;
			if (b is MonoBehaviour) Callback(b, on ? "OnEnable" : "OnDisable");
		}

		internal static void Retire(Component c) {
			Behaviour b = c as Behaviour;
			if (b != null && b.on) {
				b.on = false;
				if (b is MonoBehaviour) Callback(b, "OnDisable");
			}
			StopRoutines(c as MonoBehaviour, null);
			c.destroyed = true;
		}

		static readonly Dictionary<string, System.Type> typesByName = new Dictionary<string, System.Type>();

		// A component class by its name, in any loaded assembly.
		internal static System.Type FindType(string name) {
			System.Type found;
			if (typesByName.TryGetValue(name, out found)) return found;
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies()) {
				System.Type[] types;
				try {
					types = asm.GetTypes();
				} catch (ReflectionTypeLoadException e) {
					types = e.Types;
				}
				foreach (System.Type t in types) {
					if (t != null && t.Name == name && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract) {
						typesByName[name] = t;
						return t;
					}
				}
			}
			return null;
		}

		// Messages ---------------------------------------------------------------------------------

		// The method a message or a named coroutine calls on a script class: with an argument, a matching
		// one-parameter method first, else a method without parameters; without one, the other way round.
		internal static MethodInfo FindMessage(System.Type type, string name, object arg) {
			List<MethodInfo> list;
			if (!messages.TryGetValue((type, name), out list)) {
				list = new List<MethodInfo>();
				for (System.Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
					foreach (MethodInfo m in t.GetMethods(Declared)) {
						if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) list.Add(m);
					}
				}
				messages[(type, name)] = list;
			}
			MethodInfo none = null, match = null, other = null;
			foreach (MethodInfo m in list) {
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0) {
					if (none == null) none = m;
				} else if (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg)) {
					if (match == null) match = m;
				} else if (other == null) {
					other = m;
				}
			}
			return arg != null ? match ?? none ?? other : none ?? match ?? other;
		}

		// Calls the method on each of the object's scripts, enabled or not (a returned IEnumerator runs as a
		// coroutine). True if any had it.
		internal static bool Send(GameObject go, string name, object arg) {
			bool received = false;
			foreach (Component c in go.components.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed) continue;
				MethodInfo m = FindMessage(mb.GetType(), name, arg);
				if (m == null) continue;
				received = true;
				IEnumerator routine = Call(mb, m, m.GetParameters().Length == 1 ? new object[] { arg } : null) as IEnumerator;
				if (routine != null) StartRoutine(mb, routine, null);
			}
			return received;
		}

		// Coroutines -------------------------------------------------------------------------------

		// Runs the first step at once; later steps run in the frame loop when what it yields is over.
		internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine, string method) {
			if (routine == null || Object.IsNull(owner)) return null;
			if (!owner.go.active) {
				LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine();
			co.owner = owner;
			co.routine = routine;
			co.method = method;
			routines.Add(co);
			Advance(co);
			return co;
		}

		static void Advance(Coroutine co) {
			bool more;
			try {
				more = co.routine.MoveNext();
			} catch (Exception e) {
				Error(e);
				more = false;
			}
			if (!more || co.done) {
				Finish(co);
				return;
			}
			co.wait = co.routine.Current;
			co.frame = frame;
			WaitForSeconds w = co.wait as WaitForSeconds;
			if (w != null) co.resumeAt = time + w.seconds;
		}

		// Never in the frame it yielded; WaitForSeconds once Time.time has advanced, WWW once done.
		static bool Ready(Coroutine co) {
			if (co.frame >= frame) return false;
			if (co.wait is WaitForSeconds) return time + 1e-5 >= co.resumeAt;
			if (co.wait is WWW) return ((WWW)co.wait).isDone;
			if (co.wait is Coroutine) return ((Coroutine)co.wait).done;
			return true;
		}

		static void Finish(Coroutine co) {
			co.done = true;
			routines.Remove(co);
		}

		// Stops the owner's coroutines started by that name, or all of them when the name is null.
		internal static void StopRoutines(MonoBehaviour owner, string method) {
			if (ReferenceEquals(owner, null)) return;
			foreach (Coroutine co in routines.ToArray()) {
				if (ReferenceEquals(co.owner, owner) && (method == null || co.method == method)) Finish(co);
			}
		}
	}
}
