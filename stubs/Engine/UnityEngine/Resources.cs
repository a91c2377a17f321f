// Stand-in for UnityEngine.Resources and the asset types: text assets read from the build output's Resources folder, blank placeholders for the rest.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly string[] textExtensions = { ".xml", ".txt", ".json", ".bytes" };
		static Dictionary<string, Object> cache = new Dictionary<string, Object>();

		public static Object Load(string path)
		{
			return Load(path, null);
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		// A type-less load guesses from the path: a text file is a TextAsset, a "Textures/" or "Sprites/" path
		// a Texture2D, an "Audio/", "Music/" or "Sounds/" path an AudioClip, a "Materials/" path a Material, the rest a prefab.
		public static Object Load(string path, Type type)
		{
			string key = path + "|" + (type != null ? type.FullName : "");
			Object found;
			if (cache.TryGetValue(key, out found) && found) return found;

			string file = TextFile(path);
			if (file != null && (type == null || type == typeof(Object) || type == typeof(TextAsset)))
			{
				found = new TextAsset(File.ReadAllText(file), File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(path) };
			}
			else
			{
				if (type == null || type == typeof(Object)) type = GuessType(path);
				string name = Path.GetFileName(path);
				if (type == typeof(GameObject)) found = Prefab(path, name);
				else found = Blank(type, name);
			}
			cache[key] = found;
			return found;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			return new T[0];
		}

		public static Object[] LoadAll(string path)
		{
			return new Object[0];
		}

		internal static void ClearCache()
		{
			cache.Clear();
		}

		static string TextFile(string path)
		{
			string baseName = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			foreach (string ext in textExtensions)
			{
				if (File.Exists(baseName + ext)) return baseName + ext;
			}
			return null;
		}

		static Type GuessType(string path)
		{
			string p = path.ToLowerInvariant();
			if (p.StartsWith("textures/") || p.StartsWith("sprites/") || p.Contains("/textures/") || p.Contains("/sprites/")) return typeof(Texture2D);
			if (p.StartsWith("audio/") || p.StartsWith("music/") || p.StartsWith("sounds/")) return typeof(AudioClip);
			if (p.StartsWith("materials/")) return typeof(Material);
			return typeof(GameObject);
		}

		// A prefab: an inactive placeholder asset that never updates; Instantiate makes real scene copies of it.
		static GameObject Prefab(string path, string name)
		{
			GameObject go = new GameObject(name, true, false);
			go.isPlaceholder = true;
			go.placeholderDepth = 1;
			Action<GameObject> build = Engine.PrefabBuilder(path);
			if (build != null)
			{
				go.isPlaceholder = false;
				go.placeholderDepth = 0;
				build(go);
			}
			return go;
		}

		// A blank asset of the asked type (a Texture is a white 256x256 Texture2D).
		internal static Object Blank(Type type, string name)
		{
			if (type == typeof(Texture)) type = typeof(Texture2D);
			if (type.IsAbstract || typeof(Component).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) == null && type != typeof(Sprite)) return null;
			Object o = type == typeof(Sprite) ? Sprite.Create(new Texture2D(256, 256), new Rect(0, 0, 256, 256), new Vector2(0.5f, 0.5f)) : (Object)Activator.CreateInstance(type);
			o.name = name;
			return o;
		}
	}

	public class TextAsset : Object
	{
		string m_text;
		byte[] m_bytes;

		public TextAsset() : this("") { }

		public TextAsset(string text)
		{
			m_text = text;
			m_bytes = System.Text.Encoding.UTF8.GetBytes(text);
		}

		internal TextAsset(string text, byte[] bytes)
		{
			m_text = text;
			m_bytes = bytes;
		}

		public string text { get { return m_text; } }

		public byte[] bytes { get { return m_bytes; } }

		public override string ToString()
		{
			return m_text;
		}
	}

	public class Texture : Object
	{
		protected int m_width = 256;
		protected int m_height = 256;

		public virtual int width { get { return m_width; } set { m_width = value; } }
		public virtual int height { get { return m_height; } set { m_height = value; } }
	}

	// A blank texture: every pixel reads white.
	public class Texture2D : Texture
	{
		public Texture2D() { }

		public Texture2D(int width, int height)
		{
			m_width = width;
			m_height = height;
		}

		public Color GetPixel(int x, int y)
		{
			return Color.white;
		}

		public Color GetPixelBilinear(float u, float v)
		{
			return Color.white;
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture != null ? texture.name : "" };
		}
	}

	public class Shader : Object
	{
		public static Shader Find(string name)
		{
			return new Shader { name = name };
		}
	}

	// A material keeps its shader, main texture and colours; its main texture starts as a white Texture2D.
	public class Material : Object
	{
		Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public Shader shader;
		public Texture mainTexture = new Texture2D(256, 256);

		public Material() { }

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public void SetColor(string name, Color value)
		{
			colors[name] = value;
		}

		public Color GetColor(string name)
		{
			Color c;
			return colors.TryGetValue(name, out c) ? c : Color.white;
		}
	}
}
