// Stands in for the Unity engine's rendering types (renderers, materials, meshes, textures, lights).
// Draws nothing; each holds the values set, so code and tests can read them back.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] _materials = new Material[1];
		bool _instanced;

		public bool enabled { get; set; } = true;
		public Material[] sharedMaterials { get { return (Material[])_materials.Clone(); } set { _materials = (Material[])value.Clone(); _instanced = false; } }
		public Material sharedMaterial { get { return _materials.Length > 0 ? _materials[0] : null; } set { _materials = new[] { value }; _instanced = false; } }

		/// <summary>Whether an enabled camera has the renderer's position in its view.</summary>
		public bool isVisible
		{
			get
			{
				if (!enabled || !gameObject.activeInHierarchy)
				{
					return false;
				}
				foreach (Camera camera in FindObjectsOfType<Camera>())
				{
					// Tests only the transform's position, unlike Unity, which uses the renderer's
					// bounds and counts scene-view cameras too.
					Vector3 v = camera.WorldToViewportPoint(transform.position);
					if (camera.isActiveAndEnabled && v.z > 0f && v.x >= 0f && v.x <= 1f && v.y >= 0f && v.y <= 1f)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>The renderer's own copy of its first material, made on first use as in the engine.</summary>
		public Material material
		{
			get
			{
				if (!_instanced && sharedMaterial != null)
				{
					_materials[0] = new Material(_materials[0]) { name = _materials[0].name + " (Instance)" };
					_instanced = true;
				}
				return sharedMaterial;
			}
			set { sharedMaterial = value; _instanced = true; }
		}
	}

	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
	}

	public class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
	}

	public class Shader : Object
	{
		/// <summary>
		/// Any name gives a new shader, never null; Unity returns null for an unknown name.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	/// <summary>Holds its named properties in dictionaries.</summary>
	public class Material : Object
	{
		readonly Dictionary<string, object> _properties;

		public Shader shader { get; set; }

		public Material(Shader shader)
		{
			this.shader = shader;
			_properties = new Dictionary<string, object>();
		}

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			_properties = new Dictionary<string, object>(source._properties);
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		/// <summary>
		/// True only for names set on this material; Unity asks the shader, and unset names here
		/// read as the type's default, not the shader's.
		/// </summary>
		public bool HasProperty(string name) { return _properties.ContainsKey(name); }
		public void SetFloat(string name, float value) { _properties[name] = value; }
		public float GetFloat(string name) { return Get<float>(name); }
		public void SetInt(string name, int value) { _properties[name] = (float)value; }
		public int GetInt(string name) { return (int)Get<float>(name); }
		public void SetColor(string name, Color value) { _properties[name] = value; }
		public Color GetColor(string name) { return Get<Color>(name); }
		public void SetVector(string name, Vector4 value) { _properties[name] = value; }
		public Vector4 GetVector(string name) { return Get<Vector4>(name); }
		public void SetTexture(string name, Texture value) { _properties[name] = value; }
		public Texture GetTexture(string name) { return Get<Texture>(name); }

		T Get<T>(string name)
		{
			object value;
			return _properties.TryGetValue(name, out value) && value is T ? (T)value : default(T);
		}
	}

	public class Mesh : Object
	{
		/// <summary>
		/// Unity's array getters return copies; these return the stored array, so edits write
		/// through, and the copy made by MeshFilter.mesh shares arrays with its source.
		/// </summary>
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector4[] tangents { get; set; } = new Vector4[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector2[] uv2 { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public Color32[] colors32 { get; set; } = new Color32[0];
		public int[] triangles { get; set; } = new int[0];
		public Bounds bounds { get; set; }
	}

	public class MeshFilter : Component
	{
		Mesh _mesh;
		bool _instanced;

		public Mesh sharedMesh { get { return _mesh; } set { _mesh = value; _instanced = false; } }

		/// <summary>The filter's own copy of its mesh, made on first use as in the engine.</summary>
		public Mesh mesh
		{
			get
			{
				if (!_instanced && _mesh != null)
				{
					Mesh m = _mesh;
					_mesh = new Mesh { name = m.name + " Instance", vertices = m.vertices, normals = m.normals, tangents = m.tangents, uv = m.uv, uv2 = m.uv2, colors = m.colors, colors32 = m.colors32, triangles = m.triangles, bounds = m.bounds };
					_instanced = true;
				}
				return _mesh;
			}
			set { _mesh = value; _instanced = true; }
		}
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	/// <summary>Holds its pixels; ReadPixels copies from the active render texture, which nothing draws into.</summary>
	public class Texture2D : Texture
	{
		Color[] _pixels;

		public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipChain = true)
		{
			this.width = width;
			this.height = height;
			// Format and mipChain are ignored; pixels keep full float precision, unlike Unity,
			// which rounds them to the format.
			_pixels = new Color[width * height];
		}

		public Color[] GetPixels() { return (Color[])_pixels.Clone(); }
		public void SetPixels(Color[] colors) { Array.Copy(colors, _pixels, _pixels.Length); }

		public void SetPixel(int x, int y, Color color)
		{
			// Outside pixels are dropped; Unity clamps or wraps them by the texture's wrap mode.
			if (x >= 0 && y >= 0 && x < width && y < height)
			{
				_pixels[y * width + x] = color;
			}
		}

		/// <summary>Uploads to the graphics card; there is none, so the pixels stay as they are.</summary>
		public void Apply() { }

		/// <summary>Copies from the active render texture; nothing draws into one, so the pixels read are clear.</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height; y++)
			{
				for (int x = 0; x < (int)source.width; x++)
				{
					SetPixel(destX + x, destY + y, default(Color));
				}
			}
		}

		/// <summary>Writes the pixels as an 8-bit RGBA PNG file image.</summary>
		public byte[] EncodeToPNG()
		{
			var raw = new MemoryStream();
			for (int y = height - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < width; x++)
				{
					Color c = _pixels[y * width + x];
					raw.Write(new[] { ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a) }, 0, 4);
				}
			}
			var data = new MemoryStream();
			using (var z = new ZLibStream(data, CompressionLevel.Optimal, true))
			{
				raw.WriteTo(z);
			}
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			WriteChunk(png, "IHDR", new byte[] { (byte)(width >> 24), (byte)(width >> 16), (byte)(width >> 8), (byte)width, (byte)(height >> 24), (byte)(height >> 16), (byte)(height >> 8), (byte)height, 8, 6, 0, 0, 0 });
			WriteChunk(png, "IDAT", data.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static byte ToByte(float f) { return (byte)Mathf.RoundToInt(Mathf.Clamp01(f) * 255f); }

		static void WriteChunk(Stream s, string type, byte[] body)
		{
			byte[] head = { (byte)(body.Length >> 24), (byte)(body.Length >> 16), (byte)(body.Length >> 8), (byte)body.Length, (byte)type[0], (byte)type[1], (byte)type[2], (byte)type[3] };
			s.Write(head, 0, 8);
			s.Write(body, 0, body.Length);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < 8 + body.Length; i++)
			{
				crc ^= i < 8 ? head[i] : body[i - 8];
				for (int k = 0; k < 8; k++)
				{
					crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
				}
			}
			crc = ~crc;
			s.Write(new[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc }, 0, 4);
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }
		public int depth { get; private set; }

		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
		}

		public bool Create() { return true; }

		public void Release() { }
	}

	public class Sprite : Object { }

	public class Light : Behaviour { }
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
