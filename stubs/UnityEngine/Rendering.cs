// Stand-in for Unity's rendering types. Nothing is drawn: meshes, materials and renderers hold what
// the scripts give them, and textures hold plain pixels so that blits and captures can be seen.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		private float m_aspect = -1f;

		public float fieldOfView = 60f;

		/// <summary>
		/// The first enabled camera on an active object tagged MainCamera.
		/// </summary>
		public static Camera main
		{
			get
			{
				foreach (Camera camera in Object.FindObjectsOfType(typeof(Camera)))
				{
					if (camera.enabled && camera.gameObject.tag == "MainCamera")
					{
						return camera;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// The screen's width over height until a value is set.
		/// </summary>
		public float aspect
		{
			get { return (m_aspect > 0f) ? m_aspect : (float)Screen.width / Screen.height; }
			set { m_aspect = value; }
		}
	}

	public class Light : Behaviour
	{
		public Color color = Color.white;
		public float intensity = 1f;
		public float range = 10f;
		public float spotAngle = 30f;
	}

	public class Mesh : Object
	{
		private Vector3[] m_vertices = new Vector3[0];
		private int[] m_triangles = new int[0];
		private Vector2[] m_uv = new Vector2[0];
		private Vector2[] m_uv2 = new Vector2[0];
		private Color[] m_colors = new Color[0];
		private Vector3[] m_normals = new Vector3[0];
		private Vector4[] m_tangents = new Vector4[0];

		public Bounds bounds;

		public Mesh()
		{
			name = string.Empty;
		}

		public Vector3[] vertices { get { return (Vector3[])m_vertices.Clone(); } set { m_vertices = (Vector3[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])m_uv.Clone(); } set { m_uv = (Vector2[])value.Clone(); } }
		public Vector2[] uv2 { get { return (Vector2[])m_uv2.Clone(); } set { m_uv2 = (Vector2[])value.Clone(); } }
		public Color[] colors { get { return (Color[])m_colors.Clone(); } set { m_colors = (Color[])value.Clone(); } }
		public Vector3[] normals { get { return (Vector3[])m_normals.Clone(); } set { m_normals = (Vector3[])value.Clone(); } }
		public Vector4[] tangents { get { return (Vector4[])m_tangents.Clone(); } set { m_tangents = (Vector4[])value.Clone(); } }
		public int vertexCount { get { return m_vertices.Length; } }

		public Color32[] colors32
		{
			get
			{
				Color32[] colours = new Color32[m_colors.Length];
				for (int i = 0; i < colours.Length; ++i)
				{
					colours[i] = m_colors[i];
				}
				return colours;
			}
			set
			{
				m_colors = new Color[value.Length];
				for (int i = 0; i < value.Length; ++i)
				{
					m_colors[i] = value[i];
				}
			}
		}

		/// <summary>
		/// As Unity does, indices outside the vertices are refused with an error.
		/// </summary>
		public int[] triangles
		{
			get
			{
				return (int[])m_triangles.Clone();
			}
			set
			{
				foreach (int index in value)
				{
					if (index < 0 || index >= m_vertices.Length)
					{
						Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
						return;
					}
				}
				m_triangles = (int[])value.Clone();
			}
		}

		public void RecalculateBounds()
		{
			if (m_vertices.Length == 0)
			{
				bounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			Bounds result = new Bounds(m_vertices[0], Vector3.zero);
			foreach (Vector3 vertex in m_vertices)
			{
				result.Encapsulate(vertex);
			}
			bounds = result;
		}

		/// <summary>
		/// Each vertex gets the area-weighted sum of the normals of the triangles that use it.
		/// </summary>
		public void RecalculateNormals()
		{
			Vector3[] normals = new Vector3[m_vertices.Length];
			for (int i = 0; i + 2 < m_triangles.Length; i += 3)
			{
				int a = m_triangles[i];
				int b = m_triangles[i + 1];
				int c = m_triangles[i + 2];
				Vector3 normal = Vector3.Cross(m_vertices[b] - m_vertices[a], m_vertices[c] - m_vertices[a]);
				normals[a] += normal;
				normals[b] += normal;
				normals[c] += normal;
			}
			for (int i = 0; i < normals.Length; ++i)
			{
				normals[i] = normals[i].normalized;
			}
			m_normals = normals;
		}

		/// <summary>
		/// Reorders for the GPU's cache in Unity; there is no GPU here, so the order stays.
		/// </summary>
		public void Optimize()
		{
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;

		public Mesh mesh
		{
			get
			{
				if (sharedMesh == null)
				{
					sharedMesh = new Mesh();
				}
				return sharedMesh;
			}
			set
			{
				sharedMesh = value;
			}
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial;
		public bool castShadows = true;
		public bool receiveShadows = true;
		public int lightmapIndex = -1;
		public Vector4 lightmapTilingOffset = new Vector4(1f, 1f, 0f, 0f);

		public Material material
		{
			get { return sharedMaterial; }
			set { sharedMaterial = value; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class Shader : Object
	{
		private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

		public bool isSupported
		{
			get { return true; }
		}

		/// <summary>
		/// The stand-in compiles any shader it is asked for.
		/// </summary>
		public static Shader Find(string _name)
		{
			Shader shader;
			if (!s_shaders.TryGetValue(_name, out shader))
			{
				shader = new Shader();
				shader.name = _name;
				s_shaders[_name] = shader;
			}
			return shader;
		}

		public static void WarmupAllShaders()
		{
			Debug.Log(string.Format("Shader: warmed up {0} shaders", s_shaders.Count));
		}
	}

	public class Material : Object
	{
		public Shader shader;

		public Material(Shader _shader)
		{
			shader = _shader;
			name = (_shader != null) ? _shader.name : string.Empty;
		}
	}

	public enum TextureFormat
	{
		Alpha8 = 1,
		RGB24 = 3,
		ARGB32 = 5
	}

	public class Texture : Object
	{
		internal Color[] m_pixels;

		public int width { get; protected set; }
		public int height { get; protected set; }

		protected Texture(int _width, int _height)
		{
			width = _width;
			height = _height;
			m_pixels = new Color[_width * _height];
		}

		internal Color Sample(int _x, int _y)
		{
			return m_pixels[Mathf.Clamp(_y, 0, height - 1) * width + Mathf.Clamp(_x, 0, width - 1)];
		}
	}

	public class Texture2D : Texture
	{
		public TextureFormat format { get; private set; }

		public Texture2D(int _width, int _height, TextureFormat _format, bool _mipmap) : base(_width, _height)
		{
			format = _format;
		}

		/// <summary>
		/// Copies the rectangle of the active render texture (or the screen) into this texture; a
		/// format without alpha keeps alpha at 1.
		/// </summary>
		public void ReadPixels(Rect _source, int _destX, int _destY)
		{
			Texture source = (RenderTexture.active != null) ? (Texture)RenderTexture.active : Graphics.ScreenBuffer;
			for (int y = 0; y < (int)_source.height; ++y)
			{
				for (int x = 0; x < (int)_source.width; ++x)
				{
					Color colour = source.Sample((int)_source.x + x, (int)_source.y + y);
					if (format == TextureFormat.RGB24)
					{
						colour.a = 1f;
					}
					if (_destX + x < width && _destY + y < height)
					{
						m_pixels[(_destY + y) * width + _destX + x] = colour;
					}
				}
			}
		}

		public void Apply()
		{
		}

		public Color GetPixel(int _x, int _y)
		{
			return Sample(_x, _y);
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;

		public RenderTexture(int _width, int _height, int _depth) : base(_width, _height)
		{
		}

		public static RenderTexture GetTemporary(int _width, int _height)
		{
			return new RenderTexture(_width, _height, 0);
		}

		public static void ReleaseTemporary(RenderTexture _temp)
		{
			_temp.m_destroyed = true;
		}

		internal void Fill(System.Func<int, int, Color> _image)
		{
			for (int y = 0; y < height; ++y)
			{
				for (int x = 0; x < width; ++x)
				{
					m_pixels[y * width + x] = _image(x, y);
				}
			}
		}
	}

	public static class Graphics
	{
		/// <summary>
		/// What a null destination means: the screen.
		/// </summary>
		internal static RenderTexture ScreenBuffer
		{
			get
			{
				if (s_screen == null || s_screen.width != Screen.width || s_screen.height != Screen.height)
				{
					s_screen = new RenderTexture(Screen.width, Screen.height, 24);
				}
				return s_screen;
			}
		}

		private static RenderTexture s_screen;

		/// <summary>
		/// Copies source into destination, scaling with nearest sampling.
		/// </summary>
		public static void Blit(Texture _source, RenderTexture _destination)
		{
			RenderTexture destination = (_destination != null) ? _destination : ScreenBuffer;
			for (int y = 0; y < destination.height; ++y)
			{
				for (int x = 0; x < destination.width; ++x)
				{
					destination.m_pixels[y * destination.width + x] = _source.Sample(x * _source.width / destination.width, y * _source.height / destination.height);
				}
			}
		}

		/// <summary>
		/// Each destination pixel is the mean of the source pixels at the given texel offsets from
		/// its nearest source pixel.
		/// </summary>
		public static void BlitMultiTap(Texture _source, RenderTexture _destination, Material _material, params Vector2[] _offsets)
		{
			RenderTexture destination = (_destination != null) ? _destination : ScreenBuffer;
			for (int y = 0; y < destination.height; ++y)
			{
				for (int x = 0; x < destination.width; ++x)
				{
					int sourceX = x * _source.width / destination.width;
					int sourceY = y * _source.height / destination.height;
					Color sum = Color.clear;
					foreach (Vector2 offset in _offsets)
					{
						sum += _source.Sample(sourceX + (int)offset.x, sourceY + (int)offset.y);
					}
					destination.m_pixels[y * destination.width + x] = sum * (1f / _offsets.Length);
				}
			}
		}
	}

	public static class SystemInfo
	{
		public static bool supportsImageEffects
		{
			get { return true; }
		}
	}

	public class LightmapData
	{
	}

	/// <summary>
	/// No lightmaps are baked here.
	/// </summary>
	public static class LightmapSettings
	{
		public static LightmapData[] lightmaps = new LightmapData[0];
	}

	/// <summary>
	/// No art ships with the scripts, so every load answers null.
	/// </summary>
	public static class Resources
	{
		public static Object Load(string _path)
		{
			return null;
		}
	}
}
