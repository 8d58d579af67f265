// Stand-in for the Unity engine: cameras (perspective, viewport rect, projection), frustum tests and the render pass.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Camera : Behaviour {
		[NonSerialized] bool _customProjection;
		[NonSerialized] Matrix4x4 _projection;

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float depth { get; set; }
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		// Width over height of the camera's part of the screen.
		public float aspect {
			get {
				float w = Screen.width * rect.width, h = Screen.height * rect.height;
				return w > 0f && h > 0f ? w / h : (float)Screen.width / Screen.height;
			}
		}

		// Once set, the matrix is kept until ResetProjectionMatrix; otherwise it follows the fields.
		public Matrix4x4 projectionMatrix {
			get { return _customProjection ? _projection : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane); }
			set {
				_projection = value;
				_customProjection = true;
			}
		}

		public void ResetProjectionMatrix() {
			_customProjection = false;
		}

		// World to camera space; the camera looks down -z there (OpenGL convention, as Unity).
		internal Matrix4x4 worldToCameraMatrix {
			get {
				Matrix4x4 flip = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1f, 1f, -1f));
				return flip * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
			}
		}

		// Pixel position on the screen (z ignored) to a ray from the near plane through that point.
		public Ray ScreenPointToRay(Vector3 position) {
			float w = Math.Max(Screen.width * rect.width, 1e-6f), h = Math.Max(Screen.height * rect.height, 1e-6f);
			float x = (position.x - Screen.width * rect.x) / w * 2f - 1f;
			float y = (position.y - Screen.height * rect.y) / h * 2f - 1f;
			Matrix4x4 inv = (projectionMatrix * worldToCameraMatrix).inverse;
			Vector3 a = Project(inv, new Vector3(x, y, -1f)), b = Project(inv, new Vector3(x, y, 1f));
			return new Ray(a, (b - a).normalized);
		}

		// x, y: 0..1 across the camera's rect; z: distance in front of the camera along its view.
		public Vector3 WorldToViewportPoint(Vector3 position) {
			Matrix4x4 view = worldToCameraMatrix;
			Vector3 p = Project(projectionMatrix * view, position);
			return new Vector3((p.x + 1f) / 2f, (p.y + 1f) / 2f, -view.MultiplyPoint(position).z);
		}

		public bool RenderToCubemap(Cubemap cubemap, int faceMask) {
			return true;
		}

		// The first enabled camera tagged "MainCamera" on an active object.
		public static Camera main {
			get {
				foreach (Camera c in Engine.Live<Camera>())
					if (c.enabled && c.tag == "MainCamera") return c;
				return null;
			}
		}

		// The camera being rendered; null outside the render pass.
		public static Camera current { get; private set; }

		// m * (p, 1) with the divide by w.
		static Vector3 Project(Matrix4x4 m, Vector3 p) {
			float[] c = new float[4];
			for (int r = 0; r < 4; r++)
				c[r] = m[r, 0] * p.x + m[r, 1] * p.y + m[r, 2] * p.z + m[r, 3];
			float w = Math.Abs(c[3]) < 1e-6f ? (c[3] < 0f ? -1e-6f : 1e-6f) : c[3];
			return new Vector3(c[0] / w, c[1] / w, c[2] / w);
		}

		// Each frame after the physics step: every enabled camera by depth marks the renderers in its view
		// visible and sends them OnWillRenderObject.
		internal static void RenderPass() {
			foreach (GameObject go in GameObject.all)
				foreach (Component c in go.components) {
					Renderer r = c as Renderer;
					if (r != null) r.isVisible = false;
				}
			List<Camera> cameras = Engine.Live<Camera>().Where(c => c.enabled).OrderBy(c => c.depth).ToList();
			try {
				foreach (Camera cam in cameras) {
					if (!cam || !cam.enabled || !cam.gameObject.active || cam.rect.width <= 0f || cam.rect.height <= 0f) continue;
					current = cam;
					Plane[] planes = GeometryUtility.CalculateFrustumPlanes(cam);
					foreach (Renderer r in Engine.Live<Renderer>().ToList()) {
						if (!r || !r.enabled || !r.gameObject.active || !GeometryUtility.TestPlanesAABB(planes, r.bounds)) continue;
						r.isVisible = true;
						r.gameObject.SendMessage("OnWillRenderObject", SendMessageOptions.DontRequireReceiver);
					}
				}
			} finally {
				current = null;
			}
		}
	}

	public static class GeometryUtility {
		// Left, right, bottom, top, near, far; normals point into the frustum.
		public static Plane[] CalculateFrustumPlanes(Camera camera) {
			Matrix4x4 m = camera.projectionMatrix * camera.worldToCameraMatrix;
			Plane[] planes = new Plane[6];
			for (int i = 0; i < 6; i++) {
				int row = i / 2;
				float sign = i % 2 == 0 ? 1f : -1f;
				Vector3 n = new Vector3(m[3, 0] + sign * m[row, 0], m[3, 1] + sign * m[row, 1], m[3, 2] + sign * m[row, 2]);
				float d = m[3, 3] + sign * m[row, 3], len = n.magnitude;
				planes[i] = new Plane(n / len, d / len);
			}
			return planes;
		}

		// False when the box lies wholly behind any plane.
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds) {
			Vector3 min = bounds.min, max = bounds.max;
			foreach (Plane p in planes) {
				Vector3 n = p.normal;
				Vector3 far = new Vector3(n.x >= 0f ? max.x : min.x, n.y >= 0f ? max.y : min.y, n.z >= 0f ? max.z : min.z);
				if (Vector3.Dot(n, far) + p.distance < 0f) return false;
			}
			return true;
		}
	}
}
