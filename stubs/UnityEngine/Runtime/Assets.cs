// Stand-in for Unity's asset types (Texture, Sprite, AudioClip, Font, Material, Mesh, AnimationClip, TextAsset, AssetBundle) and Resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public enum TextureFormat { RGBA32 = 4 }
	public enum SpriteMeshType { FullRect, Tight }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public sealed class Texture2D : Texture
	{
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { this.width = width; this.height = height; this.format = format; }
		public TextureFormat format { get; private set; }

		// Reads the size from a PNG header; other data gives Unity's 8x8 "could not load" texture.
		internal bool LoadImage(byte[] data)
		{
			// JPEG data also takes the 8x8 path here, although Unity's LoadImage decodes JPEG as
			// well; only the size is kept, never the pixels.
			bool png = data != null && data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
			width = png ? (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19] : 8;
			height = png ? (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23] : 8;
			format = TextureFormat.RGBA32;
			return png;
		}
	}

	public sealed class Sprite : Object
	{
		public Rect rect { get; private set; }
		public float pixelsPerUnit { get; private set; }
		public Vector4 border { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero);
		/// <summary>
		/// The texture, pivot, extrude and mesh type are dropped, so this Sprite keeps no texture
		/// or pivot, unlike Unity's.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border) =>
			new Sprite { rect = rect, pixelsPerUnit = pixelsPerUnit, border = border, name = texture != null ? texture.name : "" };
	}

	public sealed class AudioClip : Object { }
	public sealed class Font : Object { }
	public sealed class Material : Object { }

	public sealed class Mesh : Object
	{
		Vector3[] verts = new Vector3[0];
		// A copy each way, as in Unity.
		public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])value.Clone(); }
		internal Mesh Copy() => new Mesh { verts = (Vector3[])verts.Clone(), name = name };
		/// <summary>
		/// Only vertex positions are merged, because this Mesh has nothing else; Unity also
		/// combines triangles and the other vertex channels.
		/// </summary>
		public void CombineMeshes(CombineInstance[] combine) =>
			verts = combine.Where(c => c.mesh != null).SelectMany(c => c.mesh.verts.Select(v => c.transform.MultiplyPoint3x4(v))).ToArray();
	}

	public struct CombineInstance
	{
		public Mesh mesh { get; set; }
		public Matrix4x4 transform { get; set; }
	}

	public sealed class AnimationClip : Object
	{
		internal float length;
		public bool legacy { get; set; }
		/// <summary>
		/// The curve itself is not stored; only the longest duration seen is kept as the clip's
		/// length, so the clip cannot be sampled.
		/// </summary>
		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) => length = Math.Max(length, curve?.duration ?? 0);
	}

	public class TextAsset : Object
	{
		readonly byte[] data;
		internal TextAsset(string name, byte[] data) { this.name = name; this.data = data; }
		public string text => Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
		public override string ToString() => text;
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	// Holds downloaded bytes; a zip archive's entries are its assets (as TextAssets, found by name or by name without extension).
	public sealed class AssetBundle : Object
	{
		readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
		internal readonly byte[] data;

		internal AssetBundle(byte[] data)
		{
			this.data = data ?? new byte[0];
			try
			{
				using (var zip = new ZipArchive(new MemoryStream(this.data)))
					foreach (ZipArchiveEntry e in zip.Entries.Where(e => e.Name != ""))
					{
						var ms = new MemoryStream();
						using (Stream s = e.Open()) s.CopyTo(ms);
						entries[e.Name] = ms.ToArray();
						entries.TryAdd(Path.GetFileNameWithoutExtension(e.Name), entries[e.Name]);
					}
			}
			catch (InvalidDataException) { }
		}

		public bool Contains(string name) => name != null && entries.ContainsKey(name);
		public Object LoadAsset(string name, Type type) => Contains(name) && type.IsAssignableFrom(typeof(TextAsset)) ? new TextAsset(name, entries[name]) : null;
		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			// The request is complete before it is returned, whereas Unity's finishes on a later
			// frame.
			var r = new AssetBundleRequest { asset = LoadAsset(name, type) };
			r.Complete();
			return r;
		}
		/// <summary>
		/// The flag is ignored.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects) { entries.Clear(); destroyed = true; }
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> placeholders = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

		// A registered prefab, else a text asset file, else a blank placeholder for a missing texture, sprite, sound or font.
		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance;
			GameObject template = Engine.Template(path);
			if (template != null)
				return type.IsAssignableFrom(typeof(GameObject)) ? template : typeof(Component).IsAssignableFrom(type) ? template.GetComponent(type) : null;
			if (type.IsAssignableFrom(typeof(TextAsset)) && TextFile(path) is string file)
				return new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));
			if (!(typeof(Texture).IsAssignableFrom(type) || type == typeof(Sprite) || type == typeof(AudioClip) || type == typeof(Font))) return null;
			// Unity returns null for a path with no asset, but here these four kinds always yield
			// a blank object, cached so that the same path and type give the same instance again.
			string key = Engine.ResourceKey(path) + "|" + type.FullName;
			if (placeholders.TryGetValue(key, out Object o) && o != null) return o;
			string name = Path.GetFileName(Engine.ResourceKey(path));
			if (type == typeof(Sprite)) o = Sprite.Create(new Texture2D(64, 64) { name = name }, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
			else if (type == typeof(Texture) || type == typeof(Texture2D)) o = new Texture2D(64, 64);
			else o = (Object)Activator.CreateInstance(type, true);
			o.name = name;
			return placeholders[key] = o;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			string dir = Path.Combine(Engine.ResourcesPath, Engine.ResourceKey(path));
			if (typeof(T).IsAssignableFrom(typeof(TextAsset)) && Directory.Exists(dir))
				return Directory.GetFiles(dir).Select(f => new TextAsset(Path.GetFileNameWithoutExtension(f), File.ReadAllBytes(f))).OfType<T>().ToArray();
			// Types other than TextAsset give an empty array here, even when Unity would find
			// assets at that path.
			return new T[0];
		}

		static string TextFile(string path)
		{
			string full = Path.Combine(Engine.ResourcesPath, Engine.ResourceKey(path));
			string dir = Path.GetDirectoryName(full), stem = Path.GetFileName(full);
			if (!Directory.Exists(dir)) return null;
			return Directory.GetFiles(dir, stem + ".*").FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == stem && !f.EndsWith(".meta"));
		}
	}
}
