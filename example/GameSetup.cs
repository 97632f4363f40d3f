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
	}

	/// <summary>Loads LoadScene, as the player does with the first scene of the build.</summary>
	public static void LoadFirstScene()
	{
		Application.LoadLevel("LoadScene");
	}

	static void Build(Obj[] objects)
	{
		foreach (Obj o in objects)
		{
			GameObject g = Engine.Place(o.Name, o.Types, o.Children.ToArray());
			if (o.TagName != null)
				g.tag = o.TagName;
			foreach (var (field, prefab) in o.Refs)
			{
				GameObject asset = Resources.Load<GameObject>(prefab);
				foreach (Component c in g.GetComponents<Component>())
					c.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.SetValue(c, asset);
			}
			// The camera's touch controls stay off until the map turns them on (SceneManager.TouchControlsSetActive).
			foreach (Behaviour b in g.GetComponentsInChildren<Behaviour>(true).Where(b => b is TouchZoom || b is TouchMove))
				b.enabled = false;
		}
	}
}
