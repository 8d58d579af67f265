// Stand-in for the Unity engine: the object model (Object, GameObject, Component, Behaviour, MonoBehaviour,
// Transform), the coroutine yield types and the SerializeField attribute.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine {
	public class Object {
		internal bool destroyed;
		string objName = string.Empty;

		// A component's name is its GameObject's name, as in Unity.
		public string name {
			get {
				Component c = this as Component;
				return c != null && c.go != null ? c.go.name : objName;
			}
			set {
				Component c = this as Component;
				if (c != null && c.go != null) c.go.name = value; else objName = value;
			}
		}

		internal static bool IsNull(Object o) {
			return ReferenceEquals(o, null) || o.destroyed;
		}

		public static bool operator ==(Object a, Object b) {
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) {
			return !(a == b);
		}

		public static implicit operator bool(Object o) {
			return !IsNull(o);
		}

		/// <summary>
		/// Destruction takes effect at once here. Unity's Object.Destroy waits until after the
		/// current update loop, so code later in the same frame still sees the object.
		/// </summary>
		public static void Destroy(Object obj) {
			if (IsNull(obj)) return;
			GameObject go = obj as GameObject;
			Component c = obj as Component;
			if (go != null) {
				go.transform.SetParentRaw(null);
				DestroyTree(go);
			} else if (c is Transform) {
				Engine.LogError("Can't destroy Transform component of '" + c.name + "'.");
			} else if (c != null) {
				c.go.components.Remove(c);
				Engine.Retire(c);
			} else {
				obj.destroyed = true;
			}
		}

		static void DestroyTree(GameObject go) {
			foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
			foreach (Component c in go.components.ToArray()) Engine.Retire(c);
			go.destroyed = true;
			GameObject.all.Remove(go);
		}

		public static Object Instantiate(Object original) {
			GameObject go = Owner(original);
			if (go == null) return CloneAsset(original);
			return Clone(original, go.transform.position, go.transform.rotation);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			if (Owner(original) == null) return CloneAsset(original);
			return Clone(original, position, rotation);
		}

		public static Object FindObjectOfType(Type type) {
			foreach (Component c in Engine.Live<Component>()) {
				if (type.IsInstanceOfType(c)) return c;
			}
			return null;
		}

		public static Object[] FindObjectsOfType(Type type) {
			List<Component> found = new List<Component>();
			foreach (Component c in Engine.Live<Component>()) {
				if (type.IsInstanceOfType(c)) found.Add(c);
			}
			// The array has the element type asked for, so `as Portal[]` works as in Unity.
			Array result = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
			return (Object[])result;
		}

		static GameObject Owner(Object original) {
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			Component c = original as Component;
			return c != null ? c.go : original as GameObject;
		}

		static Object CloneAsset(Object original) {
			Object copy = (Object)original.MemberwiseClone();
			copy.objName = original.objName + "(Clone)";
			return copy;
		}

		// Clones the whole hierarchy of the original's GameObject; the root goes to the given pose.
		static Object Clone(Object original, Vector3 position, Quaternion rotation) {
			GameObject source = Owner(original);
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			List<GameObject> made = new List<GameObject>();
			GameObject root = CloneTree(source, null, map, made);
			foreach (KeyValuePair<Object, Object> pair in map) {
				Component from = pair.Key as Component;
				if (from != null && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
			}
			root.name = source.name + "(Clone)";
			root.transform.localPosition = position;
			root.transform.localRotation = rotation;
			if (!Engine.building) {
				foreach (GameObject g in made) {
					if (g.active && !g.destroyed) Engine.Activate(g);
				}
			}
			return map[original];
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<GameObject> made) {
			GameObject g = new GameObject(source.name);
			g.isActive = source.isActive;
			g.layer = source.layer;
			g.tag = source.tag;
			Transform st = source.transform, t = g.transform;
			t.localPosition = st.localPosition;
			t.localRotation = st.localRotation;
			t.localScale = st.localScale;
			t.SetParentRaw(parent);
			map[source] = g;
			map[st] = t;
			made.Add(g);
			for (int i = 1; i < source.components.Count; i++) {
				Component c = source.components[i];
				map[c] = g.AddRaw(c.GetType());
			}
			foreach (Transform child in st.children) CloneTree(child.gameObject, t, map, made);
			return g;
		}

		// Scripts: public or [SerializeField] fields. Engine components: every field of their own classes.
		// [NonSerialized] and readonly fields keep the clone's initial values.
		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map) {
			Behaviour b = from as Behaviour;
			if (b != null) ((Behaviour)to).enabledFlag = b.enabledFlag;
			const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = from.GetType(); t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType) {
				bool engineType = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(all)) {
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					if (!engineType && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
					f.SetValue(to, MapValue(f.GetValue(from), map));
				}
			}
		}

		static object MapValue(object value, Dictionary<Object, Object> map) {
			Object o = value as Object;
			if (!ReferenceEquals(o, null)) {
				Object clone;
				return map.TryGetValue(o, out clone) ? clone : o;
			}
			Array a = value as Array;
			if (a != null && a.Rank == 1) {
				Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) copy.SetValue(MapValue(a.GetValue(i), map), i);
				return copy;
			}
			if (value != null && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>)) {
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object e in (IList)value) copy.Add(MapValue(e, map));
				return copy;
			}
			return value;
		}
	}

	public sealed class GameObject : Object {
		internal static List<GameObject> all = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		internal bool isActive = true;
		readonly Transform tr;

		/// <summary>
		/// This stub has only the name constructor. Unity's GameObject also has a parameterless
		/// constructor and one that also takes component types to add.
		/// </summary>
		public GameObject(string name) {
			this.name = name;
			all.Add(this);
			tr = (Transform)AddRaw(typeof(Transform));
		}

		public int layer { get; set; }
		/// <summary>
		/// Any string is accepted as a tag here. Unity throws when the tag is not defined in the
		/// tag manager.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public Transform transform { get { return tr; } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }

		// Unity 3.x: the object's own flag; a parent's flag does not reach its children.
		public bool active {
			get { return isActive; }
			set {
				if (isActive == value) return;
				isActive = value;
				if (value) Engine.Activate(this); else Engine.Deactivate(this);
			}
		}

		public void SetActiveRecursively(bool state) {
			List<GameObject> changed = new List<GameObject>();
			foreach (GameObject g in Tree(this, new List<GameObject>())) {
				if (g.isActive != state) {
					g.isActive = state;
					changed.Add(g);
				}
			}
			foreach (GameObject g in changed) {
				if (g.destroyed || g.isActive != state) continue;
				if (state) Engine.Activate(g); else Engine.Deactivate(g);
			}
		}

		static List<GameObject> Tree(GameObject go, List<GameObject> list) {
			list.Add(go);
			foreach (Transform child in go.tr.children) Tree(child.gameObject, list);
			return list;
		}

		internal Component AddRaw(Type type) {
			Component c;
			try {
				c = (Component)Activator.CreateInstance(type, true);
			} catch (TargetInvocationException e) {
				ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
				throw;
			}
			c.go = this;
			components.Add(c);
			return c;
		}

		public T AddComponent<T>() where T : Component {
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType) {
			if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract) {
				Engine.LogError("AddComponent: '" + componentType + "' is not a component type.");
				return null;
			}
			Component c = AddRaw(componentType);
			if (isActive && !Engine.building) Engine.Wake(c);
			return c;
		}

		public Component AddComponent(string className) {
			Type t = Engine.FindType(className);
			if (t == null) {
				Engine.LogError("AddComponent: no component class named '" + className + "'.");
				return null;
			}
			return AddComponent(t);
		}

		public T GetComponent<T>() where T : Component {
			foreach (Component c in components) {
				if (c is T) return (T)c;
			}
			return null;
		}

		public Component GetComponent(string type) {
			foreach (Component c in components) {
				for (Type t = c.GetType(); t != null; t = t.BaseType) {
					if (t.Name == type) return c;
				}
			}
			return null;
		}

		public Component[] GetComponentsInChildren(Type type) {
			List<Component> list = new List<Component>();
			Collect(this, type, false, list);
			Array result = Array.CreateInstance(type, list.Count);
			for (int i = 0; i < list.Count; i++) result.SetValue(list[i], i);
			return (Component[])result;
		}

		public T[] GetComponentsInChildren<T>() where T : Component {
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component {
			List<Component> list = new List<Component>();
			Collect(this, typeof(T), includeInactive, list);
			T[] result = new T[list.Count];
			for (int i = 0; i < list.Count; i++) result[i] = (T)list[i];
			return result;
		}

		internal static void Collect(GameObject go, Type type, bool includeInactive, List<Component> list) {
			if (includeInactive || go.isActive) {
				foreach (Component c in go.components) {
					if (type.IsInstanceOfType(c)) list.Add(c);
				}
			}
			foreach (Transform child in go.tr.children) Collect(child.gameObject, type, includeInactive, list);
		}

		public void SendMessage(string methodName, SendMessageOptions options) {
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
			if (!Engine.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver) {
				Engine.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options) {
			BroadcastMessage(methodName, null, options);
		}

		// The object itself and every active descendant.
		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
			bool received = false;
			foreach (GameObject g in Tree(this, new List<GameObject>())) {
				if (g.destroyed || (g != this && !g.isActive)) continue;
				received |= Engine.Send(g, methodName, value);
			}
			if (!received && options == SendMessageOptions.RequireReceiver) {
				Engine.LogError("BroadcastMessage " + methodName + " has no receiver!");
			}
		}

		// Only active objects are found.
		public static GameObject Find(string name) {
			// The name must match exactly here. Unity's GameObject.Find also treats a name
			// containing '/' as a path through the hierarchy.
			foreach (GameObject g in all) {
				if (g.isActive && !g.destroyed && g.name == name) return g;
			}
			return null;
		}
	}

	public class Component : Object {
		internal GameObject go;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public Renderer renderer { get { return go.renderer; } }
		public Collider collider { get { return go.collider; } }
		public Rigidbody rigidbody { get { return go.rigidbody; } }
		public Camera camera { get { return go.camera; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }

		public T GetComponent<T>() where T : Component {
			return go.GetComponent<T>();
		}

		public T GetComponentInChildren<T>() where T : Component {
			List<Component> list = new List<Component>();
			GameObject.Collect(go, typeof(T), false, list);
			return list.Count > 0 ? (T)list[0] : null;
		}

		public T[] GetComponentsInChildren<T>() where T : Component {
			return go.GetComponentsInChildren<T>();
		}

		public void SendMessage(string methodName, SendMessageOptions options) {
			go.SendMessage(methodName, null, options);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options) {
			go.BroadcastMessage(methodName, null, options);
		}
	}

	public class Behaviour : Component {
		internal bool enabledFlag = true;
		internal int awake;	// 0 not yet, 1 in Awake, 2 done
		internal bool on;	// OnEnable delivered and OnDisable not since

		public bool enabled {
			get { return enabledFlag; }
			set {
				enabledFlag = value;
				Engine.Refresh(this);
			}
		}
	}

	public class MonoBehaviour : Behaviour {
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine) {
			return Engine.StartRoutine(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName) {
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value) {
			MethodInfo m = Engine.FindMessage(GetType(), methodName, value);
			if (m == null) {
				Engine.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			IEnumerator routine = Engine.Call(this, m, m.GetParameters().Length == 1 ? new object[] { value } : null) as IEnumerator;
			return Engine.StartRoutine(this, routine, methodName);
		}

		// Stops only the coroutines started by this name.
		public void StopCoroutine(string methodName) {
			Engine.StopRoutines(this, methodName);
		}

		public void StopAllCoroutines() {
			Engine.StopRoutines(this, null);
		}

		public static void print(object message) {
			Debug.Log(message);
		}
	}

	public class Transform : Component {
		Vector3 lp;
		Quaternion lr = Quaternion.identity;
		Vector3 ls = new Vector3(1, 1, 1);
		Transform p;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get { return lp; } set { lp = value; } }
		public Quaternion localRotation { get { return lr; } set { lr = value; } }
		public Vector3 localScale { get { return ls; } set { ls = value; } }

		public Vector3 position {
			get { return p == null ? lp : p.TransformPoint(lp); }
			set { lp = p == null ? value : p.InverseTransformPoint(value); }
		}

		public Quaternion rotation {
			get { return p == null ? lr : p.rotation * lr; }
			set { lr = p == null ? value : Quaternion.Inverse(p.rotation) * value; }
		}

		/// <summary>
		/// lossyScale is internal here, while Unity's Transform exposes it as public.
		/// </summary>
		internal Vector3 lossyScale {
			get { return p == null ? ls : Vector3.Scale(p.lossyScale, ls); }
		}

		public Vector3 forward { get { return rotation * new Vector3(0, 0, 1); } }
		public Vector3 up { get { return rotation * new Vector3(0, 1, 0); } }
		public Vector3 right { get { return rotation * new Vector3(1, 0, 0); } }

		// Setting the parent keeps the world position, rotation and scale.
		public Transform parent {
			get { return p; }
			set {
				for (Transform t = value; t != null; t = t.p) {
					if (t == this) {
						Engine.LogError("Can't make '" + name + "' a child of itself or of its own child.");
						return;
					}
				}
				Vector3 pos = position, scale = lossyScale;
				Quaternion rot = rotation;
				SetParentRaw(value);
				position = pos;
				rotation = rot;
				localScale = value == null ? scale : Divide(scale, value.lossyScale, ls);
			}
		}

		internal void SetParentRaw(Transform value) {
			if (p != null) p.children.Remove(this);
			p = value;
			if (p != null) p.children.Add(this);
		}

		public Vector3 TransformPoint(Vector3 position) {
			Vector3 q = lp + lr * Vector3.Scale(ls, position);
			return p == null ? q : p.TransformPoint(q);
		}

		/// <summary>
		/// InverseTransformPoint is internal here, while Unity's Transform exposes it as public.
		/// </summary>
		internal Vector3 InverseTransformPoint(Vector3 position) {
			Vector3 q = p == null ? position : p.InverseTransformPoint(position);
			return Divide(Quaternion.Inverse(lr) * (q - lp), ls, new Vector3(0, 0, 0));
		}

		// Component-wise a / b; where b is 0 the fallback's component is kept.
		static Vector3 Divide(Vector3 a, Vector3 b, Vector3 fallback) {
			return new Vector3(b.x != 0 ? a.x / b.x : fallback.x, b.y != 0 ? a.y / b.y : fallback.y, b.z != 0 ? a.z / b.z : fallback.z);
		}

		public Matrix4x4 localToWorldMatrix {
			get {
				Matrix4x4 m = Matrix4x4.TRS(lp, lr, ls);
				return p == null ? m : p.localToWorldMatrix * m;
			}
		}

		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

		// Local space, as Unity's Rotate(eulerAngles).
		public void Rotate(Vector3 eulerAngles) {
			lr = lr * Quaternion.Euler(eulerAngles.x, eulerAngles.y, eulerAngles.z);
		}

		// A child by name, or a path of names separated by '/'; inactive children are found too.
		public Transform FindChild(string name) {
			Transform t = this;
			foreach (string part in name.Split('/')) {
				Transform next = null;
				foreach (Transform c in t.children) {
					if (c.name == part) {
						next = c;
						break;
					}
				}
				if (next == null) return null;
				t = next;
			}
			return t;
		}
	}

	public class YieldInstruction {
	}

	public sealed class WaitForSeconds : YieldInstruction {
		internal readonly float seconds;

		public WaitForSeconds(float seconds) {
			this.seconds = seconds;
		}
	}

	// Also the running state of one coroutine.
	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string method;
		internal object wait;
		internal int frame;
		internal double resumeAt;
		internal bool done;

		internal Coroutine() {
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute {
	}
}
