/*
 * Loads atlas and library data from JSON with Newtonsoft.Json into serializable classes.
 * AtlasData.Init must run before name lookups, since it builds libraryDict and initializes each
 * library's layers. GetAtlasSettings turns an atlas's texture entries into parallel lists of
 * names, pixel rectangles and anchors.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
public class MovieClipControllerData {

    public AtlasData atlasData;

    public MovieClipControllerData (string data) {
        atlasData = JsonConvert.DeserializeObject<AtlasData>(data);
    }

    Atlas GetAtlas(string atlasName) {

        return atlasData.atlases.Find(delegate(Atlas i) {
            return i.name == atlasName;
        });
    }

    public AtlasSettings GetAtlasSettings (string atlasName) {
        AtlasSettings output = new AtlasSettings();
        Atlas t = GetAtlas(atlasName);

        // An unknown atlas yields empty lists rather than null.
        if (t == null) {
            return output;
        }

        foreach (var n in t.textures) {
            output.names.Add(n.name);
            output.regions.Add(new Rect(n.x, n.y, n.w, n.h));
            // Every anchor is (0, 0); the rotated and trimmed fields of a texture are not read
            // here.
            output.anchors.Add(new Vector2(0, 0));
        }

        return output;
    }
}

public class AtlasSettings {
  public List<string> names;
  public List<Rect> regions;
  public List<Vector2> anchors;

  public AtlasSettings() {
    names = new List<string>();
    regions = new List<Rect>();
    anchors = new List<Vector2>();
  }
}

[System.Serializable]
public class AtlasData {
    public List<Atlas> atlases = new List<Atlas>();
    public List<Library> library = new List<Library>();
    public Dictionary<string, Library> libraryDict = new Dictionary<string, Library>();

    /// <summary>
    /// Later entries with the same name replace earlier ones, and running Init again rewrites the
    /// same keys.
    /// </summary>
    public void Init () {
        foreach (var i in library) {
            libraryDict[i.name] = i;
            i.Init();
        }
    }
}

[System.Serializable]
public class Atlas {
    public string name;
    public string file;
    public List<PFSprite> textures = new List<PFSprite>();
}

[System.Serializable]
public class PFSprite {
    public string name;
    public float x;
    public float y;
    public float w;
    public float h;
    public bool rotated;
    public bool trimmed;
}
