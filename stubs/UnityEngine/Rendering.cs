// Stand-in for UnityEngine (not the engine): rendering data holders, Camera and Screen. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum TextureWrapMode { Repeat, Clamp }
	public enum FilterMode { Point, Bilinear, Trilinear }

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
		public TextureWrapMode wrapMode { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }

		/// <summary>Reads the size from a PNG or JPEG header.</summary>
		internal static Texture2D FromImage(byte[] b)
		{
			if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P')
				return new Texture2D(b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19], b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23]);
			for (int i = 2; i + 9 < b.Length;)
			{
				if (b[i] != 0xFF) { i++; continue; }
				int m = b[i + 1];
				if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
					return new Texture2D(b[i + 7] << 8 | b[i + 8], b[i + 5] << 8 | b[i + 6]);
				if (m == 0xD8 || m == 0x01 || (m >= 0xD0 && m <= 0xD7) || m == 0xFF) { i += m == 0xFF ? 1 : 2; continue; }
				i += 2 + (b[i + 2] << 8 | b[i + 3]);
			}
			return new Texture2D(0, 0);
		}
	}

	public class Shader : Object
	{
		private static readonly Dictionary<string, Shader> shaders_ = new Dictionary<string, Shader>();
		public static Shader Find(string name)
		{
			Shader s;
			// Any name gives a shader in this stub, because one is created and remembered on first
			// request, unlike Unity, which returns null when no shader of that name exists.
			if (!shaders_.TryGetValue(name, out s) || !s) shaders_[name] = s = new Shader { name = name };
			return s;
		}
	}

	public class Material : Object
	{
		private readonly Dictionary<string, Texture> textures_ = new Dictionary<string, Texture>();
		private readonly Dictionary<string, Vector2> offsets_ = new Dictionary<string, Vector2>();
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			shader = source.shader; color = source.color; name = source.name;
			textures_ = new Dictionary<string, Texture>(source.textures_);
			offsets_ = new Dictionary<string, Vector2>(source.offsets_);
		}
		public Shader shader { get; set; }
		public Color color { get; set; } = Color.white;
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Texture GetTexture(string name) { Texture t; return textures_.TryGetValue(name, out t) ? t : null; }
		public void SetTexture(string name, Texture t) { textures_[name] = t; }
		public void SetTextureOffset(string name, Vector2 offset) { offsets_[name] = offset; }
		internal override Object Clone() { return new Material(this); }
	}

	public class Mesh : Object
	{
		private Vector3[] vertices_ = new Vector3[0];
		private Vector2[] uv_ = new Vector2[0];
		private Color[] colors_ = new Color[0];
		private int[] triangles_ = new int[0];
		public Vector3[] vertices { get { return (Vector3[])vertices_.Clone(); } set { vertices_ = (Vector3[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])uv_.Clone(); } set { uv_ = (Vector2[])value.Clone(); } }
		public Color[] colors { get { return (Color[])colors_.Clone(); } set { colors_ = (Color[])value.Clone(); } }
		public int[] triangles
		{
			get { return (int[])triangles_.Clone(); }
			set
			{
				if (value.Any(i => i < 0 || i >= vertices_.Length)) { Debug.LogError("Mesh.triangles is out of bounds."); return; }
				triangles_ = (int[])value.Clone();
			}
		}
		public void Clear() { vertices_ = new Vector3[0]; uv_ = new Vector2[0]; colors_ = new Color[0]; triangles_ = new int[0]; }
		public void MarkDynamic() { }
		public void Optimize() { }
		/// <summary>
		/// These two do nothing in this stub, unlike Unity, where they recompute the mesh's bounds
		/// and vertex normals from its vertices and triangles.
		/// </summary>
		public void RecalculateBounds() { }
		public void RecalculateNormals() { }
		internal override Object Clone()
		{
			Mesh m = new Mesh();
			m.vertices_ = vertices_; m.uv_ = uv_; m.colors_ = colors_; m.triangles_ = triangles_;
			return m;
		}
	}

	public class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
		/// <summary>
		/// Here mesh and sharedMesh are the same reference, unlike Unity, where the first read of
		/// mesh gives the filter its own copy of the shared mesh.
		/// </summary>
		public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
	}

	public class Renderer : Component
	{
		private Material material_;
		private bool owned_;
		public bool enabled { get; set; } = true;
		public Material sharedMaterial { get { return material_; } set { material_ = value; owned_ = false; } }
		/// <summary>As in Unity, the first read gives this renderer its own copy of the shared material.</summary>
		public Material material
		{
			get
			{
				if (material_ && !owned_) { material_ = new Material(material_) { name = material_.name + " (Instance)" }; owned_ = true; }
				return material_;
			}
			set { sharedMaterial = value; }
		}
	}

	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		public Color color { get; set; } = Color.white;
	}

	public class GUIText : Behaviour
	{
		public string text { get; set; } = "";
	}

	public class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }
	}

	/// <summary>Orthographic and perspective projection over the full screen (Screen.width x Screen.height pixels, origin bottom-left).</summary>
	public class Camera : Behaviour
	{
		private float aspect_ = -1;
		public bool orthographic { get; set; } = true;
		public float orthographicSize { get; set; } = 5f;
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float depth { get; set; }
		public float aspect { get { return aspect_ > 0 ? aspect_ : (float)Screen.width / Screen.height; } set { aspect_ = value; } }

		public static Camera main
		{
			get { return Engine.Behaviours<Camera>().Where(c => c && c.isActiveAndEnabled && c.gameObject.tag == "MainCamera").OrderBy(c => c.depth).FirstOrDefault(); }
		}

		public Ray ScreenPointToRay(Vector3 p)
		{
			float nx = p.x / Screen.width * 2f - 1f, ny = p.y / Screen.height * 2f - 1f;
			Quaternion rot = transform.rotation;
			if (orthographic)
			{
				Vector3 local = new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, nearClipPlane);
				return new Ray(transform.position + rot * local, rot * Vector3.forward);
			}
			float tan = (float)Math.Tan(fieldOfView * Math.PI / 360.0);
			Vector3 dir = new Vector3(nx * tan * aspect, ny * tan, 1f);
			return new Ray(transform.position + rot * (dir * nearClipPlane), rot * dir);
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float sx, sy;
			if (orthographic) { sx = l.x / (orthographicSize * aspect); sy = l.y / orthographicSize; }
			else
			{
				float tan = (float)Math.Tan(fieldOfView * Math.PI / 360.0);
				sx = l.x / (l.z * tan * aspect); sy = l.y / (l.z * tan);
			}
			return new Vector3((sx + 1f) * 0.5f * Screen.width, (sy + 1f) * 0.5f * Screen.height, l.z);
		}
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		// The game's layout is worked out for a 1280x800 landscape screen (see GameConst).
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 800;
		public static float dpi { get; set; }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static bool fullScreen { get; set; }
		public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
		internal static void Reset() { width = 1280; height = 800; dpi = 0; sleepTimeout = SleepTimeout.SystemSetting; }
	}
}
