// The Unity player's part of the start: registers the Java-side stand-ins, the scenes and prefabs of the table
// (Scenes.cs), and loads the first scene, LoadScene, whose Main boots the game.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class GameSetup
{
	/// <summary>Registers the plug-ins' Java side, every scene and every prefab of the table. Call after Engine.Reset.</summary>
	public static void Install()
	{
		AndroidStandIns.Register();
		foreach (var scene in Scenes.All)
		{
			Obj[] objects = scene.Value;
			Engine.RegisterScene(scene.Key, () => Build(objects));
		}
		foreach (Obj p in Scenes.Prefabs)
			Engine.RegisterPrefab(p.Name, p.Types, p.Children.ToArray());
		foreach (Obj p in Scenes.Prefabs.Where(p => p.Links.Count + p.Refs.Count + p.Values.Count + p.Inactive.Count + p.Disabled.Count > 0))
			Apply(Resources.Load<GameObject>(p.Name), p);
	}

	/// <summary>Loads LoadScene, as the player does with the first scene of the build.</summary>
	public static void LoadFirstScene()
	{
		Application.LoadLevel("LoadScene");
	}

	// The field of that name on the components of g, or of its child at the path before the last '/'; "field.member" is
	// a member of a serialized struct field, as Unity's property path names it.
	static void SetField(GameObject g, string path, Func<Type, object> value)
	{
		int slash = path.LastIndexOf('/');
		GameObject owner = slash < 0 ? g : g.transform.Find(path.Substring(0, slash)).gameObject;
		string[] names = path.Substring(slash + 1).Split('.');
		foreach (Component c in owner.GetComponents<Component>())
			if (c.GetType().GetField(names[0], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) is FieldInfo f)
				f.SetValue(c, names.Length == 1 ? value(f.FieldType) : Member(f.GetValue(c), names[1], value));
	}

	// The (boxed) struct with its member of that name set.
	static object Member(object owner, string name, Func<Type, object> value)
	{
		FieldInfo m = owner.GetType().GetField(name);
		m.SetValue(owner, value(m.FieldType));
		return owner;
	}

	// The children of g at these paths as a value of the field's type: one child (or its component), or a list or array.
	static object Children(GameObject g, string[] paths, Type t)
	{
		Type e = t.IsArray ? t.GetElementType() : t.IsGenericType ? t.GetGenericArguments()[0] : t;
		object[] items = paths.Select(p => g.transform.Find(p).gameObject).Select(c => e == typeof(GameObject) ? (object)c : c.GetComponent(e)).ToArray();
		if (t == e)
			return items[0];
		var list = t.IsArray ? Array.CreateInstance(e, items.Length) : (System.Collections.IList)Activator.CreateInstance(t);
		for (int i = 0; i < items.Length; i++)
			if (t.IsArray) list[i] = items[i]; else list.Add(items[i]);
		return list;
	}

	// A row's serialized data on its object: prefab references, values, references to its children, children saved
	// inactive, components saved disabled.
	static void Apply(GameObject g, Obj o)
	{
		foreach (var (field, prefab) in o.Refs)
		{
			GameObject asset = Resources.Load<GameObject>(prefab);
			SetField(g, field, t => t == typeof(GameObject) ? asset : asset.GetComponent(t));
		}
		foreach (var (field, value) in o.Values)
			SetField(g, field, t => value);
		foreach (var (field, paths) in o.Links)
			SetField(g, field, t => Children(g, paths, t));
		foreach (string path in o.Inactive)
			(path == "" ? g.transform : g.transform.Find(path)).gameObject.SetActive(false);
		foreach (var (path, type) in o.Disabled)
			((Behaviour)(path == "" ? g.transform : g.transform.Find(path)).GetComponent(type)).enabled = false;
	}

	static void Build(Obj[] objects)
	{
		foreach (Obj o in objects)
		{
			GameObject g = Engine.Place(o.Name, o.Types, o.Children.ToArray());
			if (o.TagName != null)
				g.tag = o.TagName;
			Apply(g, o);
			// The camera's touch controls stay off until the map turns them on (SceneManager.TouchControlsSetActive).
			foreach (Behaviour b in g.GetComponentsInChildren<Behaviour>(true).Where(b => b is TouchZoom || b is TouchMove))
				b.enabled = false;
		}
	}
}
