using System;
using System.Collections.Generic;

/// <summary>
/// One layer of a clip in the movie-clip data: its keyframes in index order.
/// </summary>
[Serializable]
public class AnimLayer {

    public string name;
    public List<Frame> frames = new List<Frame>();

    [NonSerialized]
    public Dictionary<int, Frame> framesDict = new Dictionary<int, Frame>();

    /// <summary>
    /// Builds the lookups by frame index and, in each frame, by object reference.
    /// </summary>
    public void Init () {
        framesDict = new Dictionary<int, Frame>();
        foreach (var f in frames) {
            framesDict[f.index] = f;
            f.objectsDict = new Dictionary<string, FrameObject>();
            foreach (var o in f.objects) {
                f.objectsDict[o.reference] = o;
            }
        }
    }
}
