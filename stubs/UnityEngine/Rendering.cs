// Stand-in for Unity's rendering components and assets (Renderer, MeshRenderer, SkinnedMeshRenderer,
// MeshFilter, Mesh, Material, Shader, Texture, Texture2D, RenderTexture, GL, Graphics,
// QualitySettings): they keep what is set and draw nothing.
namespace UnityEngine
{
	// Starts with one blank material (missing art). Reading `material` first gives the renderer a
	// copy of its shared material of its own, as the engine does; a material assigned to `material`
	// is the renderer's own.
	public class Renderer : Component
	{
		// A renderer of a view has its material, and a material its shader.
		Material[] _materials = { new Material(Shader.Find("Diffuse")) };

		public bool enabled = true;
		public Bounds bounds;

		public Material sharedMaterial
		{
			get { return _materials.Length > 0 ? _materials[0] : null; }
			set
			{
				Material[] m = _materials.Length > 0 ? (Material[])_materials.Clone() : new Material[1];
				m[0] = value;
				_materials = m;
			}
		}
		// A copy of the list; the materials in it are the renderer's own objects.
		public Material[] sharedMaterials
		{
			get { return (Material[])_materials.Clone(); }
			set { _materials = (Material[])value.Clone(); }
		}
		public Material material
		{
			get
			{
				Material shared = sharedMaterial;
				if (shared == null || shared._owner != this)
				{
					Material own = shared != null ? new Material(shared) : new Material(Shader.Find("Diffuse"));
					own._owner = this;
					sharedMaterial = own;
				}
				return _materials[0];
			}
			set
			{
				if (value != null) value._owner = this;
				sharedMaterial = value;
			}
		}
		public bool castShadows = true;
		public bool receiveShadows = true;
		public bool useLightProbes;
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
		public Bounds localBounds;
		public bool updateWhenOffscreen;
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		// The filter's mesh; a blank one is made when it has none.
		public Mesh mesh
		{
			get { if (sharedMesh == null) sharedMesh = new Mesh(); return sharedMesh; }
			set { sharedMesh = value; }
		}
	}

	public class Mesh : Object
	{
		public Bounds bounds;
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public int[] triangles = new int[0];
		public Color32[] colors32 = new Color32[0];

		public void Clear()
		{
			vertices = new Vector3[0];
			uv = new Vector2[0];
			triangles = new int[0];
			colors32 = new Color32[0];
		}

		// The bounds become the smallest box holding every vertex.
		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			Vector3 lo = vertices[0], hi = vertices[0];
			foreach (Vector3 v in vertices) { lo = Vector3.Min(lo, v); hi = Vector3.Max(hi, v); }
			Bounds b = new Bounds();
			b.SetMinMax(lo, hi);
			bounds = b;
		}

		public void RecalculateNormals() { }
	}

	public class Shader : Object
	{
		static readonly System.Collections.Generic.Dictionary<string, Shader> _found = new System.Collections.Generic.Dictionary<string, Shader>();

		// No shader files stand here: each name finds one shader object of that name.
		public static Shader Find(string name)
		{
			Shader s;
			if (!_found.TryGetValue(name, out s))
			{
				s = new Shader();
				s.name = name;
				_found[name] = s;
			}
			return s;
		}
	}

	public class Material : Object
	{
		readonly System.Collections.Generic.Dictionary<string, object> _props = new System.Collections.Generic.Dictionary<string, object>();
		internal Renderer _owner;	// the renderer whose own copy this is

		Shader _shader;
		// A material left without a shader (a missing one set) renders with the engine's error shader.
		public Shader shader
		{
			get { return _shader; }
			set { _shader = value ?? Shader.Find("Hidden/InternalErrorShader"); }
		}
		public Color color = Color.white;
		public Texture mainTexture;
		public Vector2 mainTextureScale = Vector2.one;
		public Vector2 mainTextureOffset;

		public Material(Shader shader) { this.shader = shader; }
		internal Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			color = source.color;
			mainTexture = source.mainTexture;
			mainTextureScale = source.mainTextureScale;
			mainTextureOffset = source.mainTextureOffset;
			foreach (var p in source._props) _props[p.Key] = p.Value;
		}

		public void SetFloat(string name, float value) { _props[name] = value; }
		public float GetFloat(string name) { object v; return _props.TryGetValue(name, out v) && v is float f ? f : 0f; }
		public void SetColor(string name, Color value) { _props[name] = value; }
		public Color GetColor(string name) { object v; return _props.TryGetValue(name, out v) && v is Color c ? c : new Color(0f, 0f, 0f, 0f); }
		public void SetTexture(string name, Texture value) { _props[name] = value; }
		public void SetVector(string name, Vector4 value) { _props[name] = value; }
		public void SetTextureScale(string name, Vector2 value) { _props[name + "/scale"] = value; }
		public void SetTextureOffset(string name, Vector2 value) { _props[name + "/offset"] = value; }
		public void SetMatrix(string name, Matrix4x4 value) { _props[name] = value; }
		// The main texture and colour are always there; any other property once it has been set.
		public bool HasProperty(string name) { return name == "_MainTex" || name == "_Color" || _props.ContainsKey(name); }
	}

	public enum FilterMode { Point }
	public enum TextureWrapMode { Clamp }
	public enum TextureFormat { ARGB32, RGB24 }
	public enum RenderTextureFormat { ARGB4444 }

	public class Texture : Object
	{
		public int width, height;
		public FilterMode filterMode;
		public TextureWrapMode wrapMode;
	}

	// Keeps its pixels (clear until set) and the image file it was loaded from; nothing is decoded.
	public class Texture2D : Texture
	{
		Color[] _pixels;
		byte[] _image = new byte[0];

		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }

		public Color[] GetPixels()
		{
			if (_pixels == null || _pixels.Length != width * height) _pixels = new Color[width * height];
			return (Color[])_pixels.Clone();
		}
		public void SetPixels(Color[] colors) { _pixels = (Color[])colors.Clone(); }
		// Nothing is drawn on the screen, so there is nothing to copy.
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Apply() { }

		// Keeps the file's bytes; a PNG file also gives the texture its size (from its header).
		public bool LoadImage(byte[] data)
		{
			_image = (byte[])data.Clone();
			_pixels = null;
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
			{
				width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			}
			return true;
		}
		// The image file this texture was loaded from (empty when it was not loaded from one).
		public byte[] EncodeToPNG() { return (byte[])_image.Clone(); }

		// Puts the textures side by side in one row, padding pixels apart, and takes the size that
		// holds them; gives each texture's place as a fraction of that size (a missing texture gets
		// an empty place).
		public Rect[] PackTextures(Texture2D[] textures, int padding)
		{
			Rect[] places = new Rect[textures.Length];
			int x = 0, h = 0;
			for (int i = 0; i < textures.Length; i++)
			{
				int tw = textures[i] != null ? textures[i].width : 0, th = textures[i] != null ? textures[i].height : 0;
				places[i] = new Rect(x, 0, tw, th);
				x += tw + padding;
				h = System.Math.Max(h, th);
			}
			width = System.Math.Max(1, x - padding);
			height = System.Math.Max(1, h);
			_pixels = null;
			for (int i = 0; i < places.Length; i++)
				places[i] = new Rect(places[i].x / width, places[i].y / height, places[i].width / width, places[i].height / height);
			return places;
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }

		public static RenderTexture GetTemporary(int width, int height) { return new RenderTexture(width, height, 0, RenderTextureFormat.ARGB4444); }
		public static void ReleaseTemporary(RenderTexture temp) { }
	}

	public static class GL
	{
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth) { }
	}

	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
	}

	public static class QualitySettings
	{
		public static int vSyncCount;
	}
}
