/*
 * Builds clip roots. GetMovieClip initializes the atlas data, finds a clip-type library entry by
 * name and puts a MovieClipRoot on a new GameObject. It gives the root the library dictionary and
 * a name-keyed map of scdList, and sets root to the new clip itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class MovieClipController : MonoBehaviour {

    public MovieClipControllerData data;
    public List<tk2dSpriteCollectionData> scdList;
    Dictionary<string, tk2dSpriteCollectionData> scdDict = new Dictionary<string, tk2dSpriteCollectionData>();

    /// <summary>
    /// Logs and returns null when no clip has that name; maskName becomes the layer for image
    /// sprites.
    /// </summary>
    public MovieClipRoot GetMovieClip (string name, int sortingOrder = 0, string maskName = "Default") {
        data.atlasData.Init();
        Library d = FindMovieClipData(name);

        if (d == null) {
            Debug.Log("Movie clip '" + name + "' not found!");
            return null;
        }

        GameObject go = new GameObject();
        MovieClipRoot mc = go.AddComponent<MovieClipRoot>();
        mc.libraryDict = data.atlasData.libraryDict;
        mc.data = d;
        foreach (tk2dSpriteCollectionData scd in scdList) {
            scdDict[scd.name] = scd;
        }
        mc.scdDict = scdDict;
        mc.name = name;
        mc.sortingOrder = sortingOrder;
        mc.layerName = maskName;
		mc.root = mc;

        return mc;
    }

    Library FindMovieClipData(string name) {
        return data.atlasData.library.Find(delegate(Library i) {
            return (i.type == Library.TYPE_CLIP && i.name == name);
        });
    }
}
