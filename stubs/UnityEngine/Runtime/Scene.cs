// Stand-in for Unity's scene and prefab data: the host places objects and registers prefabs; null serialized references get blank objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public static partial class Engine
	{
		const int MaxFillDepth = 4;
		static readonly Dictionary<string, Type[]> prefabs = new Dictionary<string, Type[]>(StringComparer.OrdinalIgnoreCase);
		static readonly ConditionalWeakTable<GameObject, object> named = new ConditionalWeakTable<GameObject, object>();
		static readonly Dictionary<string, (string, Type[])[]> prefabChildren = new Dictionary<string, (string, Type[])[]>(StringComparer.OrdinalIgnoreCase);
		internal static readonly Dictionary<string, GameObject> templates = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
		static List<GameObject> building;

		// A scene object: active, its components added, null references filled, then Awake / OnEnable.
		// During a scene build the filling and the messages wait until the whole scene is placed.
		public static GameObject Place(string name, params Type[] components) => Place(name, components, new (string, Type[])[0]);

		// The same with named children ("a/b" paths, each with its components): what the game's code finds with
		// transform.Find. A null reference named like one of these children below its owner gets that child (see Blank).
		public static GameObject Place(string name, Type[] components, params (string path, Type[] types)[] children)
		{
			var g = new GameObject(name) { holdMessages = true, hostPlaced = true };
			foreach (Type t in components) g.AddComponent(t);
			AddChildren(g, children);
			if (building != null) { building.Add(g); return g; }
			FillAll(g);
			g.holdMessages = false;
			Refresh(g);
			return g;
		}

		public static void RegisterPrefab(string resourcePath, Type[] components, params (string path, Type[] types)[] children)
		{
			string key = ResourceKey(resourcePath);
			prefabs[key] = components;
			prefabChildren[key] = children;
			templates.Remove(key);
		}

		static void AddChildren(GameObject root, (string path, Type[] types)[] children)
		{
			foreach (var (path, types) in children)
			{
				Transform t = root.transform;
				foreach (string part in path.Split('/'))
				{
					Transform next = t.Find(part);
					if (next == null) { (next = new GameObject(part, root.inScene).transform).AttachTo(t); named.Add(next.gameObject, null); }
					t = next;
				}
				foreach (Type type in types) if (t.gameObject.GetComponent(type) == null) t.gameObject.AddComponent(type);
			}
		}

		internal static string ResourceKey(string path) => path.Replace('\\', '/').Trim('/');

		// The inactive template behind a registered prefab path (outside the scene, no messages).
		internal static GameObject Template(string path)
		{
			string key = ResourceKey(path);
			if (templates.TryGetValue(key, out GameObject g) && g != null) return g;
			if (!prefabs.TryGetValue(key, out Type[] types)) return null;
			g = new GameObject(key.Split('/').Last(), false) { hostPlaced = true };
			foreach (Type t in types) g.AddComponent(t);
			AddChildren(g, prefabChildren[key]);
			FillAll(g);
			return templates[key] = g;
		}

		static void BuildScene(Action build)
		{
			building = new List<GameObject>();
			try { build(); }
			catch (Exception e) { Debug.LogException(e); }
			List<GameObject> placed = building;
			building = null;
			foreach (GameObject g in placed) if (!g.destroyed) FillAll(g);
			foreach (GameObject g in placed) g.holdMessages = false;
			foreach (GameObject g in placed) if (!g.destroyed) Refresh(g);
		}

		static void FillAll(GameObject g)
		{
			foreach (Component c in g.Walk(true).SelectMany(o => o.components).ToArray())
				if (!(c is Transform)) Fill(c, new HashSet<Type> { c.GetType() }, 0);
		}

		static void Fill(Component c, HashSet<Type> path, int depth) => Fill(c, c, path, depth);

		// The fields of c, or of a [Serializable] class object o that c holds (its references are c's blank children too).
		static void Fill(Component c, object o, HashSet<Type> path, int depth)
		{
			foreach (FieldInfo f in Cloner.SerializedFields(o.GetType()))
			{
				Type ft = f.FieldType;
				object v = f.GetValue(o);
				if (ft == typeof(GameObject) || ft == typeof(Transform))
				{
					if ((Object)v == null && Blank(c, f.Name, null, path, depth) is Transform bt)
						f.SetValue(o, ft == typeof(Transform) ? (object)bt : bt.gameObject);
				}
				else if (typeof(Component).IsAssignableFrom(ft))
				{
					if ((Object)v == null && (Existing(c, ft) ?? Blank(c, f.Name, ft, path, depth)) is Component r) f.SetValue(o, r);
				}
				else if (!typeof(Object).IsAssignableFrom(ft))
				{
					if (v == null) f.SetValue(o, v = EmptyValue(ft, 0));
					if (v != null && !ft.IsValueType && !(v is string) && !(v is IList) && depth < MaxFillDepth) Fill(c, v, path, depth + 1);
				}
			}
		}

		// Unity never leaves a serialized string, array, list or [Serializable] class null.
		static object EmptyValue(Type t, int depth)
		{
			if (t == typeof(string)) return "";
			if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
			if (t.IsValueType || depth > 5 || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
			object o = Activator.CreateInstance(t, true);
			if (o is IList) return o;
			foreach (FieldInfo f in Cloner.SerializedFields(t))
				if (!typeof(Object).IsAssignableFrom(f.FieldType) && f.GetValue(o) == null) f.SetValue(o, EmptyValue(f.FieldType, depth + 1));
			return o;
		}

		// A component of that type on the same object, else on an object the host placed (in the scene, or this prefab's root).
		// Blank objects made for one owner's references are not shared with others.
		static Component Existing(Component owner, Type t)
		{
			GameObject g = owner.gameObject;
			Component same = g.GetComponent(t);
			if (same != null) return same;
			IEnumerable<GameObject> pool = g.inScene ? sceneObjects.ToArray() : new[] { g.transform.root.gameObject };
			return pool.Where(o => o.hostPlaced && !o.destroyed).Select(o => o.GetComponent(t)).FirstOrDefault(c => c != null);
		}

		static Object Blank(Component owner, string name, Type type, HashSet<Type> path, int depth)
		{
			if (depth >= MaxFillDepth || type != null && (type.IsAbstract || path.Contains(type))) return null;
			GameObject child = owner.gameObject.Walk(true).Skip(1).FirstOrDefault(o => o.name == name && named.TryGetValue(o, out _));
			if (child == null) (child = new GameObject(name, owner.gameObject.inScene)).transform.AttachTo(owner.transform);
			if (type == null) return child.transform;
			Component comp = child.GetComponent(type) ?? child.AddComponent(type);
			path.Add(type);
			Fill(comp, path, depth + 1);
			path.Remove(type);
			return comp;
		}
	}
}
