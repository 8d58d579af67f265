// Stand-in for the Unity engine: colliders (oriented boxes), rigidbodies, raycasts and the per-frame physics step.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class Collider : Component {
		public bool isTrigger { get; set; }

		// The collider as a world-space oriented box.
		internal virtual OrientedBox GetBox() {
			Quaternion r = transform.rotation;
			return new OrientedBox {
				center = transform.position,
				axes = new Vector3[] { r * new Vector3(1f, 0f, 0f), r * new Vector3(0f, 1f, 0f), r * new Vector3(0f, 0f, 1f) },
				half = new float[3]
			};
		}

		public Bounds bounds {
			get {
				OrientedBox b = GetBox();
				Vector3 size = new Vector3(0f, 0f, 0f);
				for (int i = 0; i < 3; i++) {
					Vector3 a = b.axes[i];
					size.x += 2f * Math.Abs(a.x) * b.half[i];
					size.y += 2f * Math.Abs(a.y) * b.half[i];
					size.z += 2f * Math.Abs(a.z) * b.half[i];
				}
				return new Bounds(b.center, size);
			}
		}

		public Vector3 ClosestPointOnBounds(Vector3 position) {
			Bounds b = bounds;
			Vector3 min = b.min, max = b.max;
			return new Vector3(Math.Clamp(position.x, min.x, max.x), Math.Clamp(position.y, min.y, max.y),
				Math.Clamp(position.z, min.z, max.z));
		}

		// The rigidbody this collider moves with: on its own object or the nearest ancestor.
		internal Rigidbody attachedRigidbody {
			get {
				for (Transform t = transform; t != null; t = t.parent) {
					Rigidbody rb = t.gameObject.rigidbody;
					if (rb) return rb;
				}
				return null;
			}
		}
	}

	public class BoxCollider : Collider {
		public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);

		internal override OrientedBox GetBox() {
			OrientedBox b = base.GetBox();
			// The box is always centred on the transform, because this stub's BoxCollider has no
			// center offset; Unity's BoxCollider has a center property that shifts the box in
			// local space.
			b.center = transform.position;
			Vector3 s = Vector3.Scale(size, transform.lossyScale);
			b.half = new float[] { Math.Abs(s.x) / 2f, Math.Abs(s.y) / 2f, Math.Abs(s.z) / 2f };
			return b;
		}
	}

	// A world-space oriented box: centre, unit axes and the half extents along them.
	internal struct OrientedBox {
		internal Vector3 center;
		internal Vector3[] axes;
		internal float[] half;

		internal float radius {
			get { return (float)Math.Sqrt(half[0] * half[0] + half[1] * half[1] + half[2] * half[2]); }
		}
	}

	/// <summary>
	/// Only velocity and angularVelocity exist here, and Step applies no gravity, mass, drag or
	/// collision response, so bodies pass through each other; in Unity a rigidbody falls under
	/// gravity by default and solid colliders push apart.
	/// </summary>
	public class Rigidbody : Component {
		[field: NonSerialized] public Vector3 velocity { get; set; }
		[field: NonSerialized] public Vector3 angularVelocity { get; set; }
	}

	/// <summary>
	/// Carries only the other collider, while Unity's Collision also gives contact points, relative
	/// velocity and the other rigidbody.
	/// </summary>
	public class Collision {
		readonly Collider _collider;

		internal Collision(Collider collider) {
			_collider = collider;
		}
		public Collider collider { get { return _collider; } }
	}

	public struct RaycastHit {
		internal Vector3 _point;
		internal float _distance;
		internal Collider _collider;

		public Vector3 point { get { return _point; } }
		public Transform transform { get { return _collider != null ? _collider.transform : null; } }
	}

	public static class Physics {
		const int IgnoreRaycastLayer = 2;
		static readonly HashSet<int> ignoredLayers = new HashSet<int>();
		// Pairs touching at the last step, in the order they were found.
		static readonly List<Contact> contacts = new List<Contact>();

		internal struct Contact : IEquatable<Contact> {
			public Collider a, b;
			public bool trigger;

			public bool Equals(Contact o) {
				return trigger == o.trigger && ((ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b))
					|| (ReferenceEquals(a, o.b) && ReferenceEquals(b, o.a)));
			}
			public override bool Equals(object o) { return o is Contact && Equals((Contact)o); }
			public override int GetHashCode() {
				return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(a)
					^ System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(b);
			}
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo) {
			return Raycast(ray.origin, ray.direction, out hitInfo, float.PositiveInfinity);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance) {
			hitInfo = new RaycastHit();
			float len = direction.magnitude;
			if (len <= 0f) return false;
			Vector3 dir = direction / len;
			bool found = false;
			foreach (Collider c in Queried()) {
				float t;
				if (RayBox(c.GetBox(), origin, dir, out t) && t <= distance && (!found || t < hitInfo._distance)) {
					found = true;
					hitInfo._collider = c;
					hitInfo._distance = t;
					hitInfo._point = origin + dir * t;
				}
			}
			return found;
		}

		public static bool Linecast(Vector3 start, Vector3 end) {
			RaycastHit hit;
			return Linecast(start, end, out hit);
		}

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo) {
			Vector3 d = end - start;
			return Raycast(start, d, out hitInfo, d.magnitude);
		}

		public static bool CheckSphere(Vector3 position, float radius) {
			foreach (Collider c in Queried())
				if (SphereBox(position, radius, c.GetBox())) return true;
			return false;
		}

		public static void IgnoreLayerCollision(int layer1, int layer2) {
			ignoredLayers.Add(LayerPair(layer1, layer2));
		}

		internal static void ResetState() {
			ignoredLayers.Clear();
			contacts.Clear();
		}

		static int LayerPair(int a, int b) {
			return Math.Min(a, b) * 32 + Math.Max(a, b);
		}

		// Colliders that queries see: on active live objects, not on the "Ignore Raycast" layer.
		static IEnumerable<Collider> Queried() {
			foreach (Collider c in Engine.Live<Collider>())
				if (c.gameObject.layer != IgnoreRaycastLayer) yield return c;
		}

		// Slab test in the box's own frame. A ray starting inside the box does not hit it.
		static bool RayBox(OrientedBox b, Vector3 origin, Vector3 dir, out float t) {
			Vector3 p = origin - b.center;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			t = 0f;
			for (int i = 0; i < 3; i++) {
				float o = Vector3.Dot(p, b.axes[i]), d = Vector3.Dot(dir, b.axes[i]), h = b.half[i];
				if (Math.Abs(d) < 1e-9f) {
					if (o < -h || o > h) return false;
					continue;
				}
				float t1 = (-h - o) / d, t2 = (h - o) / d;
				if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
				if (t1 > tmin) tmin = t1;
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax) return false;
			}
			if (tmin < 0f) return false;
			t = tmin;
			return true;
		}

		static bool SphereBox(Vector3 position, float radius, OrientedBox b) {
			Vector3 p = position - b.center;
			float sq = 0f;
			for (int i = 0; i < 3; i++) {
				float o = Math.Abs(Vector3.Dot(p, b.axes[i])) - b.half[i];
				if (o > 0f) sq += o * o;
			}
			return sq <= radius * radius;
		}

		// One physics frame: move rigidbodies, then find touching pairs and send enter/exit messages.
		internal static void Step() {
			float dt = Time.deltaTime;
			List<Rigidbody> bodies = new List<Rigidbody>(Engine.Live<Rigidbody>());
			foreach (Rigidbody rb in bodies) {
				if (!rb) continue;
				Transform t = rb.transform;
				t.position = t.position + rb.velocity * dt;
				float w = rb.angularVelocity.magnitude;
				if (w > 0f)
					t.rotation = Quaternion.AngleAxis(w * dt * 180f / (float)Math.PI, rb.angularVelocity / w) * t.rotation;
			}

			List<Collider> all = new List<Collider>(Engine.Live<Collider>());
			HashSet<Collider> live = new HashSet<Collider>(all, ReferenceEqualityComparer.Instance);
			List<Rigidbody> owners = new List<Rigidbody>();
			List<OrientedBox> boxes = new List<OrientedBox>();
			foreach (Collider c in all) {
				owners.Add(c.attachedRigidbody);
				boxes.Add(c.GetBox());
			}

			// A moving collider's bounding sphere against every other collider's box.
			List<Contact> now = new List<Contact>();
			HashSet<Contact> seen = new HashSet<Contact>();
			for (int i = 0; i < all.Count; i++) {
				if (owners[i] == null) continue;
				Collider c = all[i];
				float radius = boxes[i].radius;
				for (int j = 0; j < all.Count; j++) {
					Collider o = all[j];
					if (ReferenceEquals(owners[j], owners[i]) || ReferenceEquals(o.gameObject, c.gameObject)) continue;
					if (ignoredLayers.Contains(LayerPair(c.gameObject.layer, o.gameObject.layer))) continue;
					// Only the mover's bounding sphere is tested, not its exact box, so contacts
					// are reported that Unity's exact shape tests would not find.
					if (!SphereBox(boxes[i].center, radius, boxes[j])) continue;
					Contact k = new Contact { a = c, b = o, trigger = c.isTrigger || o.isTrigger };
					if (seen.Add(k)) now.Add(k);
				}
			}

			List<Contact> before = new List<Contact>(contacts);
			HashSet<Contact> beforeSet = new HashSet<Contact>(before);
			contacts.Clear();
			contacts.AddRange(now);

			// Ended trigger pairs that moved apart; as in Unity, deactivating or destroying a side sends no exit.
			foreach (Contact k in before) {
				if (seen.Contains(k) || !k.trigger || !live.Contains(k.a) || !live.Contains(k.b)) continue;
				if (k.a) k.a.gameObject.SendMessage("OnTriggerExit", k.b, SendMessageOptions.DontRequireReceiver);
				if (k.b) k.b.gameObject.SendMessage("OnTriggerExit", k.a, SendMessageOptions.DontRequireReceiver);
			}
			// Collisions get only enter messages and triggers only enter and exit; Unity also
			// sends OnCollisionStay, OnCollisionExit and OnTriggerStay.
			foreach (Contact k in now) {
				if (beforeSet.Contains(k)) continue;
				if (k.trigger) {
					if (k.a) k.a.gameObject.SendMessage("OnTriggerEnter", k.b, SendMessageOptions.DontRequireReceiver);
					if (k.b) k.b.gameObject.SendMessage("OnTriggerEnter", k.a, SendMessageOptions.DontRequireReceiver);
				} else {
					if (k.a) k.a.gameObject.SendMessage("OnCollisionEnter", new Collision(k.b), SendMessageOptions.DontRequireReceiver);
					if (k.b) k.b.gameObject.SendMessage("OnCollisionEnter", new Collision(k.a), SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}
}
