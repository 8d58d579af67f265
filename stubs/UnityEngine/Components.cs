// Stand-in for the Unity engine: renderers, meshes, materials, text, audio, GUI elements and textures.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class Renderer : Component {
		Material[] _materials = new Material[0];
		// The materials this renderer copied for itself (Renderer.material / materials).
		[NonSerialized] List<Material> _own;

		public bool enabled { get; set; } = true;

		// Whether a camera saw it in the last render pass.
		[field: NonSerialized] public bool isVisible { get; internal set; }

		// The first material, made this renderer's own copy on first use (as Unity).
		public Material material {
			get { return _materials.Length > 0 ? Own(0) : null; }
			set { sharedMaterial = value; }
		}

		public Material[] materials {
			get {
				Material[] r = new Material[_materials.Length];
				for (int i = 0; i < r.Length; i++) r[i] = Own(i);
				return r;
			}
			set { sharedMaterials = value; }
		}

		public Material sharedMaterial {
			get { return _materials.Length > 0 ? _materials[0] : null; }
			set {
				if (_materials.Length == 0) _materials = new Material[1];
				_materials[0] = value;
			}
		}

		public Material[] sharedMaterials {
			get { return (Material[])_materials.Clone(); }
			set { _materials = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		Material Own(int i) {
			Material m = _materials[i];
			if (_own == null) _own = new List<Material>();
			if (m == null || _own.Contains(m)) return m;
			Material copy = new Material(m);
			copy.name = m.name + " (Instance)";
			_own.Add(copy);
			_materials[i] = copy;
			return copy;
		}

		// The world-space box around the mesh (its local box's eight corners through the transform).
		public Bounds bounds {
			get { return WorldBounds(); }
		}

		internal virtual Bounds WorldBounds() {
			MeshFilter filter = GetComponent<MeshFilter>();
			Mesh mesh = filter != null ? filter.sharedMesh : null;
			if (mesh == null) return new Bounds(transform.position, Vector3.zero);
			Bounds local = mesh.bounds;
			Matrix4x4 m = transform.localToWorldMatrix;
			Vector3 lo = local.min, hi = local.max;
			Bounds b = new Bounds(m.MultiplyPoint3x4(lo), Vector3.zero);
			for (int i = 1; i < 8; i++)
				b.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
			return b;
		}
	}

	public class MeshRenderer : Renderer {
	}

	public class TrailRenderer : Renderer {
	}

	// A line through world-space positions.
	public class LineRenderer : Renderer {
		internal Vector3[] positions = new Vector3[] { new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 1f) };
		internal float startWidth = 1f, endWidth = 1f;

		public void SetVertexCount(int count) {
			Vector3[] p = new Vector3[Math.Max(count, 0)];
			Array.Copy(positions, p, Math.Min(p.Length, positions.Length));
			positions = p;
		}

		// An index outside the vertex count is ignored.
		public void SetPosition(int index, Vector3 position) {
			if (index >= 0 && index < positions.Length) positions[index] = position;
		}

		public void SetWidth(float start, float end) {
			startWidth = start;
			endWidth = end;
		}

		internal override Bounds WorldBounds() {
			if (positions.Length == 0) return new Bounds(transform.position, Vector3.zero);
			Bounds b = new Bounds(positions[0], Vector3.zero);
			foreach (Vector3 p in positions) b.Encapsulate(p);
			return b;
		}
	}

	public class MeshFilter : Component {
		Mesh _mesh;
		[NonSerialized] Mesh _own;

		public Mesh sharedMesh {
			get { return _mesh; }
			set { _mesh = value; }
		}

		// This filter's own copy of the shared mesh, made on first use (a new empty mesh when there is none).
		public Mesh mesh {
			get {
				if (_mesh == null || !ReferenceEquals(_mesh, _own)) {
					_own = _mesh == null ? new Mesh() : _mesh.Copy();
					_mesh = _own;
				}
				return _mesh;
			}
			set { _mesh = value; }
		}
	}

	public class Mesh : Object {
		Vector3[] _vertices = new Vector3[0];
		Vector3[] _normals = new Vector3[0];
		Vector4[] _tangents = new Vector4[0];
		Vector2[] _uv = new Vector2[0];
		Vector2[] _uv1 = new Vector2[0];
		Color[] _colors = new Color[0];
		// Indices per submesh; a submesh set by SetTriangleStrip keeps its strip.
		List<int[]> _indices = new List<int[]>();
		List<bool> _isStrip = new List<bool>();

		public Mesh() {
		}

		// Getters return copies, setters keep copies, as Unity.
		public Vector3[] vertices { get { return (Vector3[])_vertices.Clone(); } set { _vertices = Keep(value); } }
		public Vector3[] normals { get { return (Vector3[])_normals.Clone(); } set { _normals = Keep(value); } }
		public Vector4[] tangents { get { return (Vector4[])_tangents.Clone(); } set { _tangents = Keep(value); } }
		public Vector2[] uv { get { return (Vector2[])_uv.Clone(); } set { _uv = Keep(value); } }
		public Vector2[] uv1 { get { return (Vector2[])_uv1.Clone(); } set { _uv1 = Keep(value); } }
		public Color[] colors { get { return (Color[])_colors.Clone(); } set { _colors = Keep(value); } }

		static T[] Keep<T>(T[] a) {
			return a == null ? new T[0] : (T[])a.Clone();
		}

		public int vertexCount { get { return _vertices.Length; } }
		public int subMeshCount { get { return _indices.Count; } }

		// All submeshes' triangles together; setting makes one submesh.
		public int[] triangles {
			get {
				List<int> all = new List<int>();
				for (int i = 0; i < _indices.Count; i++) all.AddRange(GetTriangles(i));
				return all.ToArray();
			}
			set {
				_indices.Clear();
				_isStrip.Clear();
				_indices.Add(Keep(value));
				_isStrip.Add(false);
			}
		}

		// A submesh's triangle list (a strip is unrolled, skipping degenerate triangles); empty when out of range.
		public int[] GetTriangles(int submesh) {
			if (submesh < 0 || submesh >= _indices.Count) return new int[0];
			int[] s = _indices[submesh];
			if (!_isStrip[submesh]) return (int[])s.Clone();
			List<int> t = new List<int>();
			for (int i = 0; i + 2 < s.Length; i++) {
				int a = s[i], b = s[i + 1], c = s[i + 2];
				if (a == b || b == c || a == c) continue;
				if ((i & 1) == 0) t.AddRange(new int[] { a, b, c });
				else t.AddRange(new int[] { b, a, c });
			}
			return t.ToArray();
		}

		// What SetTriangleStrip stored for the submesh, else an empty array.
		public int[] GetTriangleStrip(int submesh) {
			if (submesh < 0 || submesh >= _indices.Count || !_isStrip[submesh]) return new int[0];
			return (int[])_indices[submesh].Clone();
		}

		public void SetTriangleStrip(int[] triangles, int submesh) {
			while (_indices.Count <= submesh) {
				_indices.Add(new int[0]);
				_isStrip.Add(false);
			}
			_indices[submesh] = Keep(triangles);
			_isStrip[submesh] = true;
		}

		// The box around the vertices.
		public Bounds bounds {
			get {
				if (_vertices.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
				Bounds b = new Bounds(_vertices[0], Vector3.zero);
				foreach (Vector3 v in _vertices) b.Encapsulate(v);
				return b;
			}
		}

		// A copy with its own arrays, named as Unity names a mesh instance.
		internal Mesh Copy() {
			Mesh m = new Mesh();
			m.name = name + " Instance";
			m._vertices = _vertices;
			m._normals = _normals;
			m._tangents = _tangents;
			m._uv = _uv;
			m._uv1 = _uv1;
			m._colors = _colors;
			for (int i = 0; i < _indices.Count; i++) {
				m._indices.Add(_indices[i]);
				m._isStrip.Add(_isStrip[i]);
			}
			return m;
		}
	}

	// A material's colour and float/colour properties; color is the "_Color" property.
	public class Material : Object {
		Dictionary<string, Color> _colors = new Dictionary<string, Color>();
		Dictionary<string, float> _floats = new Dictionary<string, float>();

		public Material() {
			_colors["_Color"] = Color.white;
		}

		public Material(Material source) {
			name = source.name;
			_colors = new Dictionary<string, Color>(source._colors);
			_floats = new Dictionary<string, float>(source._floats);
		}

		public Color color {
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public void SetColor(string propertyName, Color value) {
			_colors[propertyName] = value;
		}
		public void SetFloat(string propertyName, float value) {
			_floats[propertyName] = value;
		}

		// Unset properties read as clear black.
		internal Color GetColor(string propertyName) {
			Color c;
			return _colors.TryGetValue(propertyName, out c) ? c : new Color(0f, 0f, 0f, 0f);
		}
	}

	public class TextMesh : Component {
		public string text { get; set; } = "";
	}

	// Play/Pause/Stop and the settings are kept; no sound is made. Play after Pause resumes from time.
	public class AudioSource : Behaviour {
		float _volume = 1f;

		public AudioClip clip { get; set; }
		public float volume {
			get { return _volume; }
			set { _volume = Mathf.Clamp01(value); }
		}
		public float pitch { get; set; } = 1f;
		[field: NonSerialized] public float time { get; set; }
		[field: NonSerialized] public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }
		public void Pause() { isPlaying = false; }
		public void Stop() {
			isPlaying = false;
			time = 0f;
		}
	}

	public class AudioClip : Object {
		readonly float _length;

		// For the host: a clip of the given length in seconds.
		public AudioClip(float length) {
			_length = length;
		}

		public float length { get { return _length; } }
	}

	public class GUIElement : Behaviour {
	}

	public class GUITexture : GUIElement {
	}

	public class Texture : Object {
	}

	public class Cubemap : Texture {
	}
}
