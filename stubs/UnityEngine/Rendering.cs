// Stand-in for Unity's rendering, physics and effect components as plain data: nothing is drawn or
// simulated. Shader, Material, Texture, Texture2D (real pixels), Mesh, Renderer, MeshRenderer,
// SkinnedMeshRenderer, MeshFilter, Collider, BoxCollider, Collision, OffMeshLink, Animation, ParticleSystem,
// AnimationCurve, Gizmos, Graphics and UnityEngine.UI.CanvasScaler.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	public sealed partial class Shader : Object
	{
		static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();
		static readonly Dictionary<string, int> queues = new Dictionary<string, int> { { "Background", 1000 }, { "Geometry", 2000 }, { "AlphaTest", 2450 }, { "Transparent", 3000 }, { "Overlay", 4000 } };
		internal string source;
		// From the source's "Queue" tag, e.g. "Transparent+3" is 3003; Geometry when there is none.
		public int renderQueue { get; private set; } = 2000;

		// A shader is known once a material's source has declared it.
		public static Shader Find(string name) { return known.TryGetValue(name, out Shader s) ? s : null; }

		internal static Shader Declare(string source)
		{
			Match m = Regex.Match(source, "Shader\\s*\"([^\"]*)\"");
			var shader = new Shader { name = m.Success ? m.Groups[1].Value : "", source = source };
			Match q = Regex.Match(source, "\"Queue\"\\s*=\\s*\"(\\w+)([+-]\\d+)?\"");
			if (q.Success && queues.ContainsKey(q.Groups[1].Value))
				shader.renderQueue = queues[q.Groups[1].Value] + (q.Groups[2].Success ? int.Parse(q.Groups[2].Value) : 0);
			known[shader.name] = shader;
			return shader;
		}
	}

	public partial class Material : Object
	{
		Dictionary<string, Color> colors = new Dictionary<string, Color>();
		Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
		Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();
		public Shader shader;
		int queue = -1;
		// -1 (the default) follows the shader's queue, as in Unity.
		public int renderQueue { get { return queue >= 0 ? queue : shader != null ? shader.renderQueue : 2000; } set { queue = value; } }

		public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
		public Material(string contents) : this(Shader.Declare(contents)) { }
		public Material(Material source)
		{
			shader = source.shader;
			queue = source.queue;
			name = source.name;
			colors = new Dictionary<string, Color>(source.colors);
			textures = new Dictionary<string, Texture>(source.textures);
			offsets = new Dictionary<string, Vector2>(source.offsets);
			scales = new Dictionary<string, Vector2>(source.scales);
		}
		internal override Object CloneObject() { return new Material(this); }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		/// <summary>
		/// Always 1, whatever the shader; in Unity this is the number of passes the shader has.
		/// </summary>
		public int passCount { get { return 1; } }
		/// <summary>
		/// Unity activates the pass for rendering; this stub only reports whether pass is below
		/// passCount.
		/// </summary>
		public bool SetPass(int pass) { return pass < passCount; }

		public void SetColor(string name, Color value) { colors[name] = value; }
		public Color GetColor(string name) { return colors.TryGetValue(name, out Color c) ? c : new Color(0, 0, 0, 0); }
		public void SetTexture(string name, Texture value) { textures[name] = value; }
		public Texture GetTexture(string name) { return textures.TryGetValue(name, out Texture t) ? t : null; }
		public void SetTextureOffset(string name, Vector2 value) { offsets[name] = value; }
		public Vector2 GetTextureOffset(string name) { return offsets.TryGetValue(name, out Vector2 v) ? v : Vector2.zero; }
		public void SetTextureScale(string name, Vector2 value) { scales[name] = value; }
		public Vector2 GetTextureScale(string name) { return scales.TryGetValue(name, out Vector2 v) ? v : Vector2.one; }
	}

	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public partial class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
	}

	// Pixels are kept row by row from the bottom row up, as Unity's GetPixels returns them.
	public sealed partial class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}
		internal override Object CloneObject()
		{
			var copy = (Texture2D)base.CloneObject();
			copy.pixels = (Color[])pixels.Clone();
			return copy;
		}

		/// <summary>
		/// Unity clamps or wraps out-of-range coordinates according to the wrap mode; this stub
		/// indexes the array directly, so such coordinates throw or read a pixel from another row.
		/// </summary>
		public Color GetPixel(int x, int y) { return pixels[y * width + x]; }
		public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			var block = new Color[blockWidth * blockHeight];
			for (int row = 0; row < blockHeight; row++)
				Array.Copy(pixels, (y + row) * width + x, block, row * blockWidth, blockWidth);
			return block;
		}
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			for (int row = 0; row < blockHeight; row++)
				Array.Copy(colors, row * blockWidth, pixels, (y + row) * width + x, blockWidth);
		}
		/// <summary>
		/// Empty in this stub: Unity uploads the pixels to the GPU, while reads here come straight
		/// from the array.
		/// </summary>
		public void Apply() { }
	}

	public sealed partial class Mesh : Object
	{
		List<int[]> submeshes = new List<int[]> { new int[0] };
		/// <summary>
		/// These are public arrays, not copying properties as in Unity, so changing an element
		/// changes the mesh at once, and a cloned mesh shares these arrays with its source.
		/// </summary>
		public Vector3[] vertices = new Vector3[0];
		public Vector3[] normals = new Vector3[0];
		public Vector2[] uv = new Vector2[0];

		internal override Object CloneObject()
		{
			var copy = (Mesh)base.CloneObject();
			copy.submeshes = submeshes.Select(s => (int[])s.Clone()).ToList();
			return copy;
		}

		public int[] triangles
		{
			get { return submeshes.SelectMany(s => s).ToArray(); }
			set { submeshes = new List<int[]> { value }; }
		}
		public int subMeshCount
		{
			get { return submeshes.Count; }
			set { while (submeshes.Count < value) submeshes.Add(new int[0]); if (submeshes.Count > value) submeshes.RemoveRange(value, submeshes.Count - value); }
		}
		public int vertexCount { get { return vertices.Length; } }
		public int[] GetTriangles(int submesh) { return (int[])submeshes[submesh].Clone(); }
		public void SetTriangles(int[] triangles, int submesh)
		{
			if (submesh >= subMeshCount) subMeshCount = submesh + 1;
			submeshes[submesh] = triangles;
		}

		// Each vertex gets the normalised sum of the normals of the triangles that use it.
		public void RecalculateNormals()
		{
			var sums = new Vector3[vertices.Length];
			int[] t = triangles;
			for (int i = 0; i + 2 < t.Length; i += 3)
			{
				Vector3 n = Vector3.Cross(vertices[t[i + 1]] - vertices[t[i]], vertices[t[i + 2]] - vertices[t[i]]);
				sums[t[i]] += n; sums[t[i + 1]] += n; sums[t[i + 2]] += n;
			}
			normals = sums.Select(n => n.normalized).ToArray();
		}
	}

	public partial class Renderer : Component
	{
		Material[] _materials = new Material[0];
		bool ownMaterials;
		public bool enabled = true;

		public Material sharedMaterial
		{
			get { return _materials.Length > 0 ? _materials[0] : null; }
			set { sharedMaterials = new[] { value }; }
		}
		public Material[] sharedMaterials
		{
			get { return (Material[])_materials.Clone(); }
			set { _materials = (Material[])value.Clone(); ownMaterials = false; }
		}
		// The first read gives this renderer copies of its materials, as Unity's renderer.material does.
		public Material[] materials
		{
			get
			{
				if (!ownMaterials)
				{
					// The copies come from Instantiate, so their names end in "(Clone)"; Unity's
					// copies end in " (Instance)".
					_materials = _materials.Select(m => m == null ? null : Instantiate(m)).ToArray();
					ownMaterials = true;
				}
				return (Material[])_materials.Clone();
			}
			set { _materials = (Material[])value.Clone(); ownMaterials = true; }
		}
		public Material material
		{
			get
			{
				if (_materials.Length == 0) return null;
				return materials[0];
			}
			set { _materials = new[] { value }; ownMaterials = true; }
		}
		internal override Object CloneObject()
		{
			var copy = (Renderer)base.CloneObject();
			copy._materials = (Material[])_materials.Clone();
			copy.ownMaterials = false;
			return copy;
		}
	}

	public partial class MeshRenderer : Renderer { }

	public partial class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
	}

	public sealed partial class MeshFilter : Component
	{
		Mesh _mesh;
		bool ownMesh;
		public Mesh sharedMesh { get { return _mesh; } set { _mesh = value; ownMesh = false; } }
		public Mesh mesh
		{
			get
			{
				// With no mesh assigned this stub returns null; Unity creates a new mesh and
				// assigns it.
				if (_mesh != null && !ownMesh) { _mesh = Instantiate(_mesh); ownMesh = true; }
				return _mesh;
			}
			set { _mesh = value; ownMesh = true; }
		}
	}

	public partial class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
	}

	public partial class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;
	}

	// A contact the host reports with SendMessage("OnCollisionEnter", new Collision(other)).
	public partial class Collision
	{
		readonly GameObject other;
		public Collision(GameObject other) { this.other = other; }
		public GameObject gameObject { get { return other; } }
		public Transform transform { get { return other.transform; } }
		/// <summary>
		/// This is the first Collider on the other object, which need not be the one Unity would
		/// report as hit.
		/// </summary>
		public Collider collider { get { return other.GetComponent<Collider>(); } }
	}

	public sealed partial class OffMeshLink : Component
	{
		public Transform startTransform;
		public Transform endTransform;
	}

	public sealed partial class Animation : Behaviour
	{
		public bool playAutomatically = true;
		public bool isPlaying { get; private set; }
		/// <summary>
		/// Plays nothing and always returns true; Unity returns false when there is no clip to
		/// play.
		/// </summary>
		public bool Play() { isPlaying = true; return true; }
		public void Stop() { isPlaying = false; }
	}

	public sealed partial class ParticleSystem : Component
	{
		public bool enableEmission = true;
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	[Serializable]
	public partial class AnimationCurve { }

	// Editor drawing: the calls are accepted and draw nothing.
	public static partial class Gizmos
	{
		public static Color color { get; set; }
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}

	public static partial class Graphics
	{
		public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
	}
}

namespace UnityEngine.UI
{
	public partial class CanvasScaler : MonoBehaviour
	{
		public float matchWidthOrHeight;
	}
}
