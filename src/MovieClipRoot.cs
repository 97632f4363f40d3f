/*
 * Top of a clip tree, holding the library and sprite collection dictionaries that every nested
 * LayerObject reads through root. After each frame change it restacks sprites if any were created.
 */
using UnityEngine;
using System.Collections.Generic;

public class MovieClipRoot : MovieClip {

    public Dictionary<string, Library> libraryDict;
    public Dictionary<string, tk2dSpriteCollectionData> scdDict;

    public bool needSort = false;
    
    /// <summary>
    /// Walks all layers depth-first, giving each sprite object z = -counter and recursing into
    /// nested clips, then returns the next counter. Example: three sprites get z 0, -1 and -2.
    /// </summary>
    public int SortByZ(MovieClip mc, int z) {
        int zz = z;
        foreach (MovieClipLayer layer in mc.layers.Values) {
            foreach (var o in layer.objects) {
                if (o.mc == null) {
                    Vector3 pos = o.go.transform.localPosition;
                    pos.z = -zz;
                    o.go.transform.localPosition = pos;
                    zz++;
                }
                else {
                    zz = SortByZ(o.mc, zz);
                }
            }
        }

        return zz;
    }

    protected override void GotoFrame(int frameIndex) {
        base.GotoFrame(frameIndex);

        if (needSort) {
            SortByZ(this, 0);
            needSort = false;
        }
    }
}
