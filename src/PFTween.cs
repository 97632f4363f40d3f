/*
 * Interpolates a single object between two keyframes. The constructor takes the first object of
 * each keyframe and stores the position change. GetObjectOnFrame builds a FrameObject for an
 * in-between frame, with blended scale, rotation and alpha and with x, y as offsets from the
 * start.
 */
using UnityEngine;

public class PFTween  {

    public Frame from;
    public Frame to;
    public Library lib;

    public FrameObject fromObj;
    public FrameObject toObj;
    float positionXLength;
    float positionYLength;

    public PFTween(Frame from, Frame to, Library lib) {
        this.from = from;
        this.to = to;
        this.lib = lib;

        fromObj = from.objects[0];
        toObj = to.objects[0];

        Vector3 pivot = new Vector3(fromObj.anchorX, -fromObj.anchorY, 0);
        Vector3 pos = new Vector3(fromObj.x, -fromObj.y, 0);

        // If the rotation differs, the start position is first rotated about the anchor, mirroring
        // LayerObject.SetPosition, so the stored change is measured from where the object is
        // drawn.
        if (fromObj.rotation != toObj.rotation) {
            pivot.Scale(new Vector3(toObj.scaleX, toObj.scaleY, 1));
            pivot = LayerObject.RotateAroundPivot(pivot + pos, pos, -fromObj.rotation);
            pos = LayerObject.RotateAroundPivot(pos, pivot, fromObj.rotation - toObj.rotation);
        }

        positionXLength = toObj.x - pos.x;
        positionYLength = -toObj.y - pos.y;
    }

    /// <summary>
    /// Exclusive at both ends, so the keyframes themselves are drawn from frame data.
    /// </summary>
    public bool InTween(int frameIndex) {
        return (frameIndex > from.index && frameIndex < to.index);
    }

    public FrameObject GetObjectOnFrame(int frameIndex) {
        FrameObject obj = new FrameObject();

        obj.name = fromObj.name;
        obj.reference = fromObj.reference;
        obj.anchorX = fromObj.anchorX;
        obj.anchorY = fromObj.anchorY;
        obj.visible = fromObj.visible;

        // Example: keyframes at 10 and 20 and frame 15 give 0.5; a position change of 100 then
        // gives an x offset of 50, and y is negated back to data orientation.
        float percentOfFrame = (float)(frameIndex - from.index) / (float)(to.index - from.index);
        obj.scaleX = fromObj.scaleX + (toObj.scaleX - fromObj.scaleX) * percentOfFrame;
        obj.scaleY = fromObj.scaleY + (toObj.scaleY - fromObj.scaleY) * percentOfFrame;
        obj.rotation = fromObj.rotation + (toObj.rotation - fromObj.rotation) * percentOfFrame;
        obj.x = positionXLength * percentOfFrame;
        obj.y = -positionYLength * percentOfFrame;
        obj.colorTransform = new ColorTransform();
        float a1 = fromObj.colorTransform.colorAlphaPercent;
        float a2 = toObj.colorTransform.colorAlphaPercent;
        obj.colorTransform.colorAlphaPercent = a1 + (a2 - a1) * percentOfFrame;

        return obj;
    }
}
