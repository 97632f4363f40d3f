using System;

/// <summary>
/// An image or clip placed on a keyframe: reference names its library entry, name the instance.
/// </summary>
[Serializable]
public class FrameObject {

    public string name;
    public string reference;
    public float x;
    public float y;
    public float scaleX = 1;
    public float scaleY = 1;
    public float rotation;
    public float anchorX;
    public float anchorY;
    public bool visible = true;
    public ColorTransform colorTransform = new ColorTransform();

    /// <summary>
    /// The same instance of the same entry on later keyframes is the same layer object.
    /// </summary>
    public string key {
        get { return name + "/" + reference; }
    }
}
