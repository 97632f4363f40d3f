using System;
using System.Collections.Generic;

/// <summary>
/// A keyframe of a layer: it starts at index, lasts duration frames, may carry a label (name)
/// and a tween towards the next keyframe.
/// </summary>
[Serializable]
public class Frame {

    public int index;
    public string name;
    public int duration;
    public FrameTween tween = new FrameTween();
    public List<FrameObject> objects = new List<FrameObject>();

    [NonSerialized]
    public Dictionary<string, FrameObject> objectsDict = new Dictionary<string, FrameObject>();
}

/// <summary>
/// The tween a keyframe starts; an empty type means none.
/// </summary>
[Serializable]
public class FrameTween {

    public string type = string.Empty;
}
