/* Stand-in for UnityEngine's asset types: ScriptableObject, TextAsset, Material, Shader, Sprite, Texture/Texture2D, Font and Mesh. They hold what is set on them; nothing is drawn. */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)Serialization.Make(type, null); }
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
	}

	public class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; }
		public string text { get; }
		public override string ToString() { return text; }
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		public static int PropertyToID(string name)
		{
			if (!ids.TryGetValue(name, out int id))
				ids[name] = id = ids.Count + 1;
			return id;
		}
	}

	public class Material : Object
	{
		Dictionary<int, object> props = new Dictionary<int, object>();
		HashSet<string> keywords = new HashSet<string>();

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { CopyFrom(source); name = source.name; }
		internal Material() { }

		public Shader shader { get; set; }
		public Vector2 mainTextureOffset { get; set; }
		public Vector2 mainTextureScale { get; set; } = new Vector2(1f, 1f);

		T Get<T>(int id) { return props.TryGetValue(id, out object v) && v is T t ? t : default(T); }
		public void SetFloat(int id, float value) { props[id] = value; }
		public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
		public float GetFloat(int id) { return Get<float>(id); }
		public void SetColor(int id, Color value) { props[id] = value; }
		public Color GetColor(int id) { return Get<Color>(id); }
		public void SetVector(int id, Vector4 value) { props[id] = value; }
		public void SetTexture(int id, Texture value) { props[id] = value; }
		public void EnableKeyword(string keyword) { keywords.Add(keyword); }
		public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
		public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }

		void CopyFrom(Material m)
		{
			props = new Dictionary<int, object>(m.props);
			keywords = new HashSet<string>(m.keywords);
			shader = m.shader;
			mainTextureOffset = m.mainTextureOffset;
			mainTextureScale = m.mainTextureScale;
		}

		internal override Object CloneShallow()
		{
			Material m = (Material)base.CloneShallow();
			m.CopyFrom(this);
			return m;
		}
	}

	public class Sprite : Object
	{
		[SerializeField] Vector2 size = new Vector2(1f, 1f);
		public Bounds bounds { get { return new Bounds(new Vector3(0f, 0f, 0f), new Vector3(size.x, size.y, 0f)); } }
	}

	public class Texture : Object { }

	public class Texture2D : Texture
	{
		static Texture2D white;
		byte[] png;

		/// <summary>
		/// Width and height are ignored here.
		/// </summary>
		public Texture2D(int width, int height) { }
		Texture2D() { }

		public static Texture2D whiteTexture { get { return white ??= new Texture2D(4, 4) { name = "white" }; } }
		public byte[] EncodeToPNG() { return png ?? new byte[0]; }
		/// <summary>
		/// Any bytes are kept and true is returned, without decoding them; Unity decodes PNG or JPG
		/// data and returns false when it cannot. EncodeToPNG then gives back these same bytes, or
		/// an empty array before any load, rather than an encoding of pixels.
		/// </summary>
		public bool LoadImage(byte[] data)
		{
			png = data;
			return true;
		}
	}

	public class Font : Object { }

	public class Mesh : Object { }
}
