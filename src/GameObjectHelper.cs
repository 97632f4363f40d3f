/*
 * Searches depth-first by name from parent, itself included, and returns the first match. The
 * outermost call throws when nothing matches, while nested calls return null.
 */
using UnityEngine;

public class GameObjectHelper {

	public static GameObject FindChild(GameObject parent, string childName, ulong depth=0)
	{
		if (parent.name == childName)
		{
			return parent;
		}
		for (int i = 0; i < parent.transform.childCount; i++)
		{
			GameObject child = FindChild(parent.transform.GetChild(i).gameObject, childName, depth+1);
			if (child != null) return child;
		}
		if (depth == 0)
		{ 
			throw new System.Exception("Child '"+childName+"' not found");
		}

		return null;
	}
}
