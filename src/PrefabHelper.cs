/*
 * Loads GameObject prefabs by Resources path and instantiates them, optionally under a parent. A
 * missing prefab or failed instantiation throws an exception naming the prefab. With a parent, the
 * copy gets scale one and, unless usetParentLayer is false, the parent's layer.
 */
using System;
using UnityEngine;

public class PrefabHelper
{

    static public GameObject GetPrefab(string prefabName)
    {
        // The path is relative to a Resources folder; Resources.Load returns null when no
        // GameObject is found there.
        GameObject prefab = (GameObject)Resources.Load(prefabName, typeof(GameObject));
        if (prefab == null)
            throw new Exception("Prefab \"" + prefabName + "\" not found");
        return prefab;
    }

    static public GameObject InstantiatePrefab(string prefabName, GameObject parent = null, bool usetParentLayer = true)
    {
        GameObject prefab = GetPrefab(prefabName);

        GameObject instance = GameObject.Instantiate(prefab) as GameObject;
        if (instance == null)
            throw new Exception("Prefab \"" + prefabName + "\" could not be instantiated");

        if (parent != null)
        {
            instance.transform.parent = parent.transform;
            // Setting the parent keeps world scale by changing the local scale, so it is set back
            // to one afterward.
            instance.transform.localScale = Vector3.one;
            if (usetParentLayer)
            {
                instance.layer = parent.layer;
            }
        }

        return instance;
    }

    static public GameObject InstantiatePrefab(GameObject prefabGameObject, GameObject parent = null, bool usetParentLayer = true)
    {
        GameObject lInstance = GameObject.Instantiate(prefabGameObject) as GameObject;
        if (lInstance == null)
            throw new Exception("Prefab \"" + prefabGameObject.ToString() + "\" could not be instantiated");

        if (parent != null)
        {
            lInstance.transform.parent = parent.transform;
            lInstance.transform.localScale = Vector3.one;
            if (usetParentLayer)
            {
                lInstance.layer = parent.layer;
            }
        }

        return lInstance;
    }
}
