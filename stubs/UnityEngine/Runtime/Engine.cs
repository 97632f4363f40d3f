// Stand-in for the Unity player itself: the frame loop, object registry, destroy queue, coroutine and invoke scheduler, scene loading.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
	public static partial class Engine
	{
		internal sealed class Invocation { public MonoBehaviour owner; public string method; public float time, repeat; }

		internal static readonly List<GameObject> sceneObjects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly List<(Object obj, float time)> pendingDestroy = new List<(Object, float)>();
		static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static string loadedScene = "";
		static string pendingLoad;
		static bool inFrame, inEndOfFrame;
		internal static int wwwInFlight;
		static string dataPath;

		public static float FrameStep { get; set; } = 1f / 30f;
		public static int Frame { get; private set; }
		public static string LastOpenedUrl { get; internal set; }
		public static string DataPath
		{
			get => dataPath ??= Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH") is string e && e != ""
				? e : Path.Combine(Path.GetTempPath(), "fairytale-data");
			set => dataPath = value;
		}

		public static string ResourcesPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

		public static void Post(Action a) => posted.Enqueue(a);
		public static void RegisterScene(string sceneName, Action build) => scenes[sceneName] = build;

		public static void Reset()
		{
			foreach (GameObject g in sceneObjects.Concat(templates.Values).ToList()) Forget(g);
			sceneObjects.Clear();
			behaviours.Clear();
			foreach (Coroutine c in coroutines) c.done = true;
			coroutines.Clear();
			invokes.Clear();
			pendingDestroy.Clear();
			while (posted.TryDequeue(out _)) { }
			templates.Clear();
			Time.Reset();
			Frame = 0;
			loadedScene = "";
			pendingLoad = null;
			LastOpenedUrl = null;
			Application.ClearLogCallbacks();
			PlayerPrefs.DropCache();
		}

		static void Forget(GameObject g)
		{
			g.destroyed = true;
			foreach (Component c in g.components) c.destroyed = true;
			foreach (Transform t in g.transform.children) Forget(t.gameObject);
		}

		public static void Run(int frames) { for (int i = 0; i < frames; i++) Step(); }
		public static void RunFor(float seconds) => Run((int)Math.Ceiling(seconds / FrameStep - 1e-4));

		public static bool RunUntil(Func<bool> done, float maxRealSeconds = 30)
		{
			var sw = Stopwatch.StartNew();
			while (true)
			{
				if (done()) return true;
				if (sw.Elapsed.TotalSeconds > maxRealSeconds) return false;
				Step();
				if (wwwInFlight > 0) Thread.Sleep(1);
			}
		}

		public static void RunRealTime(float seconds)
		{
			var sw = Stopwatch.StartNew();
			double next = 0;
			while (seconds <= 0 || sw.Elapsed.TotalSeconds < seconds)
			{
				Step();
				next += FrameStep;
				double wait = next - sw.Elapsed.TotalSeconds;
				if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
			}
		}

		public static void SendApplicationPause(bool paused) => Broadcast("OnApplicationPause", paused);
		public static void Quit()
		{
			Broadcast("OnApplicationQuit", null);
			PlayerPrefs.Save();
		}

		static void Broadcast(string message, object arg)
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (!b.destroyed && b.gameObject.activeInHierarchy) Messages.Call(b, message, arg, arg != null);
		}

		public static void Step()
		{
			inFrame = true;
			Frame++;
			// Each Step hands the fixed FrameStep to Time.Advance whatever the real time taken,
			// unlike Unity, where frame time follows the real clock.
			Time.Advance(FrameStep);

			for (int n = posted.Count; n > 0 && posted.TryDequeue(out Action a); n--)
			{
				try { a(); }
				catch (Exception e) { Debug.LogException(e); }
			}

			MonoBehaviour[] live = behaviours.ToArray();
			foreach (MonoBehaviour b in live)
				if (!b.destroyed && b.enabledNotified && !b.started)
				{
					b.started = true;
					Messages.Call(b, "Start");
				}
			// FixedUpdate runs exactly once per Step, in the same pass as Update, unlike Unity,
			// which runs it zero or more times a frame on its own fixed timestep.
			Phase(live, "FixedUpdate");
			Phase(live, "Update");

			foreach (Invocation inv in invokes.ToArray())
			{
				if (inv.owner.destroyed) { invokes.Remove(inv); continue; }
				if (Time.time + 1e-4f < inv.time || !invokes.Contains(inv)) continue;
				if (inv.repeat > 0) inv.time += inv.repeat; else invokes.Remove(inv);
				var m = Messages.Find(inv.owner.GetType(), inv.method, 0);
				if (m == null) Debug.LogError("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.method + " couldn't be called.");
				else Messages.Invoke(inv.owner, m, null);
			}

			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done) continue;
				if (c.owner.destroyed) { c.done = true; continue; }
				if (Ready(c)) Advance(c);
			}

			Phase(behaviours.ToArray(), "LateUpdate");

			inEndOfFrame = true;
			foreach (Coroutine c in coroutines.ToArray())
				if (!c.done && c.endOfFrame && Frame >= c.readyFrame && !c.owner.destroyed)
				{
					c.endOfFrame = false;
					Advance(c);
				}
			inEndOfFrame = false;
			coroutines.RemoveAll(c => c.done);

			for (int pass = 0; pass < 10; pass++)
			{
				var due = pendingDestroy.Where(p => p.time <= Time.time + 1e-4f).ToList();
				if (due.Count == 0) break;
				pendingDestroy.RemoveAll(p => p.time <= Time.time + 1e-4f);
				foreach (var p in due) DestroyNow(p.obj);
			}
			behaviours.RemoveAll(b => b.destroyed);
			sceneObjects.RemoveAll(g => g.destroyed);
			inFrame = false;

			if (pendingLoad != null)
			{
				string s = pendingLoad;
				pendingLoad = null;
				LoadScene(s);
			}
		}

		static void Phase(MonoBehaviour[] live, string message)
		{
			foreach (MonoBehaviour b in live)
				if (!b.destroyed && b.started && b.enabledNotified && Messages.Has(b, message))
					Messages.Call(b, message);
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) return null;
			if (!owner.gameObject.activeInHierarchy || !owner.transform.root.gameObject.inScene)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = owner };
			c.stack.Push(routine);
			owner.running.Add(c);
			coroutines.Add(c);
			Advance(c);
			return c;
		}

		static bool Ready(Coroutine c)
		{
			if (c.endOfFrame || Frame < c.readyFrame) return false;
			switch (c.waitFor)
			{
				case Coroutine o: return o.done;
				case CustomYieldInstruction y: return !y.keepWaiting;
				case AsyncOperation op: return op.isDone;
				default: return Time.time + 1e-4f >= c.readyTime;
			}
		}

		static void Advance(Coroutine c)
		{
			while (!c.done)
			{
				IEnumerator top = c.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); Finish(c); return; }
				if (c.done) return;
				if (!moved)
				{
					c.stack.Pop();
					if (c.stack.Count == 0) { Finish(c); return; }
					continue;
				}
				object y = top.Current;
				c.waitFor = null;
				c.readyTime = 0;
				c.endOfFrame = false;
				c.readyFrame = Frame + 1;
				switch (y)
				{
					case WaitForSeconds w: c.readyTime = Time.time + w.seconds; return;
					case WaitForEndOfFrame _:
						c.endOfFrame = true;
						c.readyFrame = inFrame && !inEndOfFrame ? Frame : Frame + 1;
						return;
					case Coroutine _: case CustomYieldInstruction _: case AsyncOperation _: c.waitFor = y; return;
					case IEnumerator nested: c.stack.Push(nested); continue;
					default: return;
				}
			}
		}

		// A coroutine waiting for this one resumes at once, as in Unity.
		static void Finish(Coroutine c)
		{
			c.done = true;
			c.owner.running.Remove(c);
			foreach (Coroutine w in coroutines.ToArray())
				if (!w.done && ReferenceEquals(w.waitFor, c) && Frame >= w.readyFrame && !w.owner.destroyed) Advance(w);
		}

		// ---- destroy ----

		internal static void ScheduleDestroy(Object obj, float t) => pendingDestroy.Add((obj, Time.time + t));

		internal static void DestroyNow(Object o)
		{
			if (o.destroyed) return;
			switch (o)
			{
				case GameObject g:
					g.transform.parent?.children.RemoveAll(x => ReferenceEquals(x, g.transform));
					DestroyTree(g);
					break;
				case Transform _:
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					break;
				case Component c:
					DestroyComponent(c);
					c.gameObject.components.RemoveAll(x => ReferenceEquals(x, c));
					break;
				default:
					o.destroyed = true;
					break;
			}
		}

		static void DestroyTree(GameObject g)
		{
			foreach (Component c in g.components.ToArray()) DestroyComponent(c);
			foreach (Transform t in g.transform.children.ToArray()) DestroyTree(t.gameObject);
			g.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c.destroyed) return;
			if (c is MonoBehaviour b)
			{
				if (b.enabledNotified) { b.enabledNotified = false; Messages.Call(b, "OnDisable"); }
				if (b.awoken) Messages.Call(b, "OnDestroy");
				b.StopAllCoroutines();
				invokes.RemoveAll(i => ReferenceEquals(i.owner, b));
			}
			c.destroyed = true;
		}

		// ---- activation ----

		// After a change of activeSelf or parent: Awake / OnEnable / OnDisable for the object and its children.
		internal static void Refresh(GameObject g)
		{
			foreach (Component c in g.components.ToArray())
				if (c is Behaviour b && !g.destroyed) b.UpdateState();
			foreach (Transform t in g.transform.children.ToArray())
				if (!t.destroyed) Refresh(t.gameObject);
		}

		internal static IEnumerable<Object> FindObjects(Type type)
		{
			foreach (GameObject g in sceneObjects.ToArray())
			{
				if (!g.activeInHierarchy) continue;
				if (type.IsInstanceOfType(g)) yield return g;
				foreach (Component c in g.components)
					if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
			}
		}

		// ---- scenes ----

		internal static void LoadLevel(string name)
		{
			if (inFrame) pendingLoad = name;
			else LoadScene(name);
		}

		internal static AsyncOperation LoadLevelAsync(string name)
		{
			var op = new AsyncOperation();
			// The whole scene is built in one posted action at the start of the next Step, so the
			// load ends within a single frame with no intermediate progress.
			Post(() => { LoadScene(name); op.Complete(); });
			return op;
		}

		static void LoadScene(string name)
		{
			loadedScene = name;
			foreach (GameObject g in sceneObjects.ToArray())
				if (!g.destroyed && g.transform.parent == null && !g.keepOnLoad) DestroyNow(g);
			if (scenes.TryGetValue(name, out Action build)) BuildScene(build);
			else Debug.LogWarning("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
		}
	}

	/// <summary>
	/// This stub has only isDone, while Unity's AsyncOperation also offers progress, priority,
	/// allowSceneActivation and a completed event.
	/// </summary>
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; private set; }
		internal void Complete() => isDone = true;
	}
}
