// Stand-in for Unity's built-in components: Camera, renderers, mesh filter, colliders, Physics, Animator, Animation and audio (state only, no drawing or sound).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, Depth = 3 }

	// An orthographic camera looking down +z; one world unit is Screen.height / (2 * orthographicSize) pixels.
	public sealed class Camera : Behaviour
	{
		[SerializeField] float m_OrthographicSize = 5f;
		[SerializeField] CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
		[SerializeField] int m_CullingMask = -1;

		// The first enabled camera tagged "MainCamera", else the first enabled one.
		public static Camera main
		{
			get
			{
				var cams = Engine.FindObjects(typeof(Camera)).Cast<Camera>().Where(c => c.enabled).ToList();
				return cams.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? cams.FirstOrDefault();
			}
		}
		public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
		public bool orthographic { get => true; set { } }
		public float aspect => (float)Screen.width / Screen.height;
		public CameraClearFlags clearFlags { get => m_ClearFlags; set => m_ClearFlags = value; }
		public int cullingMask { get => m_CullingMask; set => m_CullingMask = value; }

		float PixelsPerUnit => Screen.height / (2f * m_OrthographicSize);
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3((p.x - c.x) * PixelsPerUnit + Screen.width / 2f, (p.y - c.y) * PixelsPerUnit + Screen.height / 2f, p.z - c.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 s)
		{
			Vector3 c = transform.position;
			return new Vector3(c.x + (s.x - Screen.width / 2f) / PixelsPerUnit, c.y + (s.y - Screen.height / 2f) / PixelsPerUnit, c.z + s.z);
		}
		public Ray ScreenPointToRay(Vector3 s) => new Ray(ScreenToWorldPoint(new Vector3(s.x, s.y, 0)), Vector3.forward);
	}

	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] Material m_Material;
		public bool enabled { get => m_Enabled; set => m_Enabled = value; }
		public int sortingOrder;
		public string sortingLayerName = "Default";
		public Material material { get => m_Material ??= new Material(); set => m_Material = value; }
	}

	public sealed class MeshRenderer : Renderer { }

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite;
	}

	public sealed class MeshFilter : Component
	{
		[SerializeField] Mesh m_Mesh;
		bool instanced;
		public Mesh sharedMesh => m_Mesh;
		// Like Unity: the first access makes this filter's own copy of the shared mesh.
		public Mesh mesh
		{
			get
			{
				if (!instanced) { m_Mesh = m_Mesh != null ? m_Mesh.Copy() : new Mesh(); instanced = true; }
				return m_Mesh;
			}
		}
	}

	public class Collider : Component
	{
		[SerializeField] bool m_Enabled = true;
		public bool enabled { get => m_Enabled; set => m_Enabled = value; }
	}

	public sealed class BoxCollider : Collider
	{
		public Vector3 size = Vector3.one;
		public Vector3 center;
	}

	// Rays hit the enabled box colliders of active objects (world boxes from position, lossy scale, centre and size; no
	// rotation). The scenes have no layout, so the cameras stand at depth 0 among the objects: a ray counts the colliders
	// on its whole line and the nearest along it wins.
	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			hitInfo = default;
			float best = float.PositiveInfinity;
			foreach (BoxCollider c in Engine.FindObjects(typeof(BoxCollider)))
			{
				if (!c.enabled) continue;
				Vector3 s = c.transform.lossyScale, mid = c.transform.TransformPoint(c.center);
				float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
				float[] m = { mid.x, mid.y, mid.z }, h = { Math.Abs(c.size.x * s.x) / 2, Math.Abs(c.size.y * s.y) / 2, Math.Abs(c.size.z * s.z) / 2 };
				float near = float.NegativeInfinity, far = float.PositiveInfinity;
				for (int i = 0; i < 3; i++)
				{
					if (d[i] == 0) { if (Math.Abs(o[i] - m[i]) > h[i]) near = float.PositiveInfinity; continue; }
					float t1 = (m[i] - h[i] - o[i]) / d[i], t2 = (m[i] + h[i] - o[i]) / d[i];
					near = Math.Max(near, Math.Min(t1, t2));
					far = Math.Min(far, Math.Max(t1, t2));
				}
				if (near <= far && near < best) { best = near; hitInfo = new RaycastHit { point = ray.GetPoint(near), collider = c }; }
			}
			return hitInfo.collider != null;
		}
		public static RaycastHit[] RaycastAll(Ray ray) => new RaycastHit[0];
	}

	public struct AnimatorStateInfo
	{
		internal string state;
		internal float time;
		public bool IsName(string name) => state == name;
		// Without clip data a state counts as one second long.
		public float normalizedTime => time;
	}

	// Parameter store; Play switches the current state. No controller graph.
	public sealed class Animator : Behaviour
	{
		readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		string state = "";
		float stateStart;

		public void SetBool(string name, bool value) => bools[name] = value;
		public bool GetBool(string name) => bools.TryGetValue(name, out bool v) && v;
		public void SetTrigger(string name) { }
		public void Play(string stateName) { state = stateName; stateStart = Time.time; }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { state = state, time = Time.time - stateStart };
	}

	public sealed class AnimationState
	{
		internal float start = float.NegativeInfinity, length;
		// Playing until the clip's last key time has passed.
		public bool enabled => Time.time < start + length;
	}

	// Legacy Animation: clips by name; a played state stays enabled for the clip's length. Curves are not applied.
	public sealed class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		public void AddClip(AnimationClip clip, string newName) => states[newName] = new AnimationState { length = clip.length };
		public AnimationState this[string name] => states.TryGetValue(name, out var s) ? s : null;
		public bool Play(string animation)
		{
			if (!states.TryGetValue(animation, out var s)) return false;
			s.start = Time.time;
			return true;
		}
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool mute, loop;
		public void Play() { }
		public void PlayDelayed(float delay) { }
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
	}

	public sealed class AudioListener : Behaviour { }
}
