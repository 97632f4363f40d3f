// Stand-in for Unity's Color, Color32, Rect, Bounds, Ray, RaycastHit, LayerMask, Keyframe and AnimationCurve.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public struct Color : IEquatable<Color>
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color(float r, float g, float b) : this(r, g, b, 1) { }
		public static Color white => new Color(1, 1, 1, 1);
		public static Color black => new Color(0, 0, 0, 1);
		public static Color red => new Color(1, 0, 0, 1);
		public static Color green => new Color(0, 1, 0, 1);
		public static Color blue => new Color(0, 0, 1, 1);
		public static Color yellow => new Color(1, 0.92156863f, 0.015686275f, 1);
		public static Color grey => new Color(0.5f, 0.5f, 0.5f, 1);
		public static Color magenta => new Color(1, 0, 1, 1);
		public static bool operator ==(Color x, Color y) => Math.Abs(x.r - y.r) < 1e-5f && Math.Abs(x.g - y.g) < 1e-5f && Math.Abs(x.b - y.b) < 1e-5f && Math.Abs(x.a - y.a) < 1e-5f;
		public static bool operator !=(Color x, Color y) => !(x == y);
		public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
		public bool Equals(Color o) => r == o.r && g == o.g && b == o.b && a == o.a;
		public override bool Equals(object o) => o is Color c && Equals(c);
		public override int GetHashCode() => HashCode.Combine(r, g, b, a);
		public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
	}

	[Serializable]
	public struct Color32
	{
		public byte r, g, b, a;
		public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
	}

	[Serializable]
	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
		public float xMin => Math.Min(x, x + width);
		public float xMax => Math.Max(x, x + width);
		public float yMin => Math.Min(y, y + height);
		public float yMax => Math.Max(y, y + height);
		public bool Contains(Vector2 p) => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;
		public override string ToString() => $"(x:{x:F2}, y:{y:F2}, width:{width:F2}, height:{height:F2})";
	}

	[Serializable]
	public struct Bounds
	{
		public Vector3 center, size;
		public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
		public Vector3 extents => size * 0.5f;
		public Vector3 min => center - extents;
		public Vector3 max => center + extents;
		public void Encapsulate(Vector3 p)
		{
			Vector3 lo = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
			Vector3 hi = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
			center = (lo + hi) * 0.5f;
			size = hi - lo;
		}
		public override string ToString() => $"Center: {center}, Extents: {extents}";
	}

	public struct Ray
	{
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
		public Vector3 GetPoint(float d) => origin + direction * d;
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public Collider collider;
		/// <summary>
		/// Unity gives the transform of the hit collider's attached Rigidbody when there is one;
		/// this stub always gives the collider's own transform.
		/// </summary>
		public Transform transform => collider != null ? collider.transform : null;
	}

	[Serializable]
	public struct LayerMask
	{
		public int value;
		public static implicit operator int(LayerMask m) => m.value;
		public static implicit operator LayerMask(int v) => new LayerMask { value = v };
		static readonly string[] builtin = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
		// Built-in layers keep Unity's indices; any other name gets a stable index from 8 to 31.
		public static int NameToLayer(string name)
		{
			if (string.IsNullOrEmpty(name)) return -1;
			int i = Array.IndexOf(builtin, name);
			if (i >= 0) return i;
			// Unity returns -1 for a name no layer has; here every non-empty name that is not
			// built in gets a layer from 8 to 31.
			int h = 0;
			foreach (char c in name) h = unchecked(h * 31 + c);
			return 8 + (int)((uint)h % 24);
		}
		/// <summary>
		/// Layers 6 and up, including those NameToLayer gives, yield an empty string here; Unity
		/// returns the name set for the layer.
		/// </summary>
		public static string LayerToName(int layer) => layer >= 0 && layer < builtin.Length ? builtin[layer] ?? "" : "";
	}

	[Serializable]
	public struct Keyframe
	{
		public float time, value;
		public Keyframe(float time, float value) { this.time = time; this.value = value; }
		/// <summary>
		/// The tangents are dropped, so Evaluate is linear; Unity keeps them and curves between
		/// keys with them.
		/// </summary>
		public Keyframe(float time, float value, float inTangent, float outTangent) : this(time, value) { }
	}

	[Serializable]
	public class AnimationCurve
	{
		[SerializeField] List<Keyframe> keys = new List<Keyframe>();
		public AnimationCurve(params Keyframe[] keys) { foreach (var k in keys) AddKey(k); }
		public static AnimationCurve Linear(float t0, float v0, float t1, float v1) => new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));
		public int AddKey(Keyframe k)
		{
			int i = 0;
			while (i < keys.Count && keys[i].time < k.time) i++;
			if (i < keys.Count && keys[i].time == k.time) return -1;
			keys.Insert(i, k);
			return i;
		}
		public int length => keys.Count;
		internal float duration => keys.Count == 0 ? 0 : keys[keys.Count - 1].time;
		// Linear between keys, clamped at both ends.
		public float Evaluate(float t)
		{
			if (keys.Count == 0) return 0;
			if (t <= keys[0].time) return keys[0].value;
			for (int i = 1; i < keys.Count; i++)
				if (t <= keys[i].time)
				{
					Keyframe a = keys[i - 1], b = keys[i];
					return a.value + (b.value - a.value) * (t - a.time) / (b.time - a.time);
				}
			return keys[keys.Count - 1].value;
		}
	}
}
