/*
 * Drives one timeline layer of a MovieClip. MovieClipLayer.GotoFrame does one of three things.
 * Between two keyframes it applies a tweened state. On a frame without a keyframe it hides expired
 * objects. On a keyframe it hides objects the frame no longer uses, creates or updates a
 * LayerObject per frame object, and starts a tween toward the next keyframe. LayerObject owns one
 * GameObject holding either a tk2d sprite or a nested MovieClip, and maps frame data to Unity
 * transforms by negating y and rotation. Library and sprite collection lookups go through the root
 * clip that the whole tree shares.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class MovieClipLayer {

    public AnimLayer data;
    public MovieClip parent;
    public List<LayerObject> objects = new List<LayerObject>();
    /// <summary>
    /// Index of objects by frame-object key, kept in step with objects by AddAndUpdateObjects.
    /// </summary>
    public Dictionary<string, LayerObject> objectsDict = new Dictionary<string, LayerObject>();
    /// <summary>
    /// Active interpolation from the last keyframe to the next; null when no tween is running.
    /// </summary>
    public PFTween tween;

    /// <summary>
    /// Starts at -1 so the first keyframe always passes the frame-change test.
    /// </summary>
    int currentFrame = -1;

    public MovieClipLayer(MovieClip parent, AnimLayer data) {
        this.data = data;
        this.parent = parent;
	}
	
    public void GotoFrame(int frameIndex) {
        Frame frame = GetFrame(frameIndex);

        // Frames strictly between two keyframes take the interpolated state, applied to the first
        // active object; Find yields null when no object is active.
        if (tween != null && tween.InTween(frameIndex)) {
            currentFrame = frameIndex;
            FrameObject obj = tween.GetObjectOnFrame(frameIndex);
            LayerObject go = objects.Find(delegate(LayerObject i) {
                return i.go.activeSelf;
            });
            go.SetTransform(go.go, obj, tween.lib);
            go.alpha = obj.colorTransform.colorAlphaPercent / 100f;
            go.SetColor(obj.colorTransform);
            go.SetSortingOrder(parent.sortingOrder);
            return;
        } else {
			// Clearing the tween here, before objects are updated, makes SetPosition place
			// keyframe objects at absolute positions rather than relative to a tween.
			tween = null;
		}

        // With no keyframe at this index, objects whose span ended before it are hidden and
        // nothing else changes. Example: an object from a keyframe at 0 with duration 5 has
        // lastIndex 5 and is hidden from frame 6 on.
        if (frame == null) {
            foreach (var i in objects) {
                if (frameIndex > i.lastIndex) {
                    i.go.SetActive(false);
                }
            }
            currentFrame = frameIndex;
            return;
        }

        // Skipped when the same frame is redrawn.
        if (currentFrame != frameIndex) {
            DeleteOldObjects(frame);
        }

        AddAndUpdateObjects(frame, frameIndex);

        // The tween is built after the objects are updated, looking up the library of the first
        // frame object through the layer's first LayerObject.
        if (frame.tween.type != string.Empty) {
            LayerObject obj = objects[0];
            CreateTween(frame, obj.FindLibraryData(frame.objects[0].reference));
        }

        currentFrame = frameIndex;
    }

    void CreateTween(Frame from, Library lib) {
        // No tween starts when there is no later keyframe or the next keyframe has no objects.
        Frame to = GetNextFrame(from.index);
        if (to != null) {
            if (to.objects.Count > 0) {
                tween = new PFTween(from, to, lib);
            }
        }
    }

    void AddAndUpdateObjects(Frame frame, int frameIndex) {
        LayerObject obj;
        foreach (var o in frame.objects) {
            obj = FindLayerObject(o.key);
            if (obj == null) {
                obj = new LayerObject(this, frame, o, frameIndex);
                objects.Add(obj);
                objectsDict[o.key] = obj;
            }
            else {
                obj.Update(frame, o, frameIndex);
				obj.go.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Hides objects whose reference is absent from the new keyframe once they are outside their
    /// span. Example: with firstIndex 0 and lastIndex 5, keyframe 4 tests 5 &gt; 5 and keeps the
    /// object, while keyframe 5 hides it.
    /// </summary>
    void DeleteOldObjects(Frame frame) {
        foreach (var i in objects) {
            var b = frame.objectsDict.ContainsKey(i.frameObject.reference);
            if (!b) {
                if (frame.index + 1 > i.lastIndex || frame.index < i.firstIndex) {
                    i.go.SetActive(false);
                }
            }
        }
    }

    LayerObject FindLayerObject(string key) {
        LayerObject output;
        objectsDict.TryGetValue(key, out output);
        return output;
    }

    Frame GetFrame(int index) {
        Frame output;
        data.framesDict.TryGetValue(index, out output);
        return output;
    }

    public Frame GetNextFrame(int index) {
        // Returns the first frame in list order with a larger index, which is the next keyframe
        // only when data.frames is sorted by index.
        return data.frames.Find(delegate(Frame i) {
            return (i.index > index);
        });
    }
}

[Serializable]
public class LayerObject {
    MovieClipLayer layer;
    public GameObject go { get; private set; }
    public tk2dSprite sprite;
    public MovieClip mc { get; private set; }
    public FrameObject frameObject { get; private set; }
    /// <summary>
    /// Span set by the keyframe that last rebuilt this object, with lastIndex = index + duration.
    /// </summary>
    public int firstIndex;
    public int lastIndex;
    string lastLibName;


    public LayerObject parent { get; set; }
    public float alpha;

    /// <summary>
    /// Index of the keyframe last applied; Update rebuilds only when it changes.
    /// </summary>
    public int currentFrame = -1;

    public LayerObject(MovieClipLayer layer, Frame frame, FrameObject obj, int frameIndex) {
        this.layer = layer;
        // The owning clip's parent object, used to multiply alpha through nesting.
        this.parent = layer.parent.parentObj;
        alpha = 1;
        Update(frame, obj, frameIndex);
    }

    public void Update(Frame frame, FrameObject obj, int frameIndex) {
        // Alpha, color and sorting order are refreshed on every call, even for the same keyframe.
        alpha = (obj.colorTransform.colorAlphaPercent / 100f);
        SetColor(obj.colorTransform);
        SetSortingOrder(layer.parent.sortingOrder);
        if (currentFrame == frame.index) {
            return;
        }

        currentFrame = frame.index;

        frameObject = obj;
        Library lib = FindLibraryData(obj.reference);

        firstIndex = frame.index;
        lastIndex = frame.index + frame.duration;
        // Images get a sprite; any other type becomes a nested MovieClip on the same GameObject.
        if (lib.type == Library.TYPE_IMAGE) {
            CreateImage(lib);
        }
        else {
            CreateMovieClip(lib);
        }

        SetTransform(go, obj, lib);
    }

    public Library FindLibraryData(string name) {
		// The Dictionary indexer throws KeyNotFoundException for an unknown reference.
		return layer.parent.root.libraryDict[name];
    }

    /// <summary>
    /// Reuses the GameObject and MovieClip across keyframes and only swaps data, names, parent and
    /// root, so the nested clip keeps sharing the root's dictionaries.
    /// </summary>
    void CreateMovieClip(Library lib) {
        if (go == null) {
            go = new GameObject();
            go.name = frameObject.name;
            go.transform.parent = layer.parent.transform;
        }

        if (mc == null) {
            mc = go.AddComponent<MovieClip>();
        }

        mc.data = lib;
        mc.name = frameObject.name;
        mc.reference = frameObject.reference;
        mc.sortingOrder = layer.parent.sortingOrder;
        mc.layerName = layer.parent.layerName;
		mc.root = layer.parent.root;
        mc.parentObj = this;
    }

    void CreateImage(Library lib) {
        // The same image as last time needs no rebuild.
        if (lib.name == lastLibName) {
            return;
        }
        tk2dSpriteCollectionData atlasData = GetSpriteCollectionData(lib.atlas);

        if (go == null) {
            go = new GameObject();
            go.name = frameObject.name;
            go.transform.parent = layer.parent.transform;
            sprite = tk2dSprite.AddComponent(go, atlasData, lib.name);
            sprite.MakePixelPerfect();
            sprite.gameObject.layer = LayerMask.NameToLayer(layer.parent.layerName);
        }
        else
        {
			if (sprite == null) {
				sprite = tk2dSprite.AddComponent(go, atlasData, lib.name);
				sprite.MakePixelPerfect();
				sprite.gameObject.layer = LayerMask.NameToLayer(layer.parent.layerName);
			}
			else {
				sprite.SetSprite(atlasData, lib.name);
			}


		}
		sprite.SortingOrder = layer.parent.sortingOrder;
		SetColor(frameObject.colorTransform);
		// Flags the root so its next GotoFrame reassigns z order for the new sprite.
		layer.parent.root.needSort = true;
		lastLibName = lib.name;
	}

    tk2dSpriteCollectionData GetSpriteCollectionData(string name) {
		tk2dSpriteCollectionData output;
		// An unknown atlas name gives null.
		if (layer.parent.root.scdDict.TryGetValue(name, out output)) {
			return output;
		}

        return null;
    }

    public void SetTransform(GameObject go, FrameObject obj, Library lib) {
		Transform transform = go.transform;
		// Frame data is mapped with y and rotation negated. Example: anchor (10, 20) becomes pivot
		// (10, -20).
		Vector3 scale = new Vector3(obj.scaleX, obj.scaleY, 1);
		transform.localScale = scale;
		Vector3 pivot = new Vector3(obj.anchorX, -obj.anchorY, 0);
		RotateAroundPivot(transform, pivot, -obj.rotation);
		Vector3 finalPosition = SetPosition(layer.tween, pivot, obj);
		transform.localPosition = finalPosition;
    }

    /// <summary>
    /// Changes only alpha, multiplying this keyframe's percentage by the alpha of each ancestor.
    /// Example: 50% here with one parent at 0.5 gives 0.25. Objects without a sprite are left
    /// alone.
    /// </summary>
    public void SetColor(ColorTransform colorTransform) {
        if (sprite != null) {
            float alphaMult = colorTransform.colorAlphaPercent / 100f;
            LayerObject p = parent;
            while (p != null) {
                alphaMult *= p.alpha;
                p = p.parent;
            }
            Color color = sprite.color;
            if (color.a != alphaMult) {
                sprite.color = new Color(color.r, color.g, color.b, alphaMult);
            }
        }
    }

    /// <summary>
    /// A nested clip only stores the order; its own objects pick it up on their next Update or
    /// OnEnable.
    /// </summary>
    public void SetSortingOrder(int order) {
        if (mc != null) {
            if (mc.sortingOrder != order) {
                mc.sortingOrder = order;
            }
        } else {
            if (sprite != null &&  sprite.SortingOrder != order) {
                sprite.SortingOrder = order;
            }
        }
    }

    Vector3 SetPosition(PFTween tween, Vector3 pivot, FrameObject obj) {
        Vector3 pos = Vector3.zero;

        // Tween frames carry offsets from the start keyframe, so they are added to its position.
        if (tween != null) {
            FrameObject from = tween.fromObj;
            FrameObject to = tween.toObj;

            // When rotation changes over the tween, the scaled pivot is first rotated into place.
            // The start position is then rotated about it by the difference between the start and
            // current angles.
            if (from.rotation != to.rotation) {
                pos = new Vector3(from.x, -from.y, 0);

                pivot.Scale(new Vector3(obj.scaleX, obj.scaleY, 1));

                pivot = RotateAroundPivot(pivot + pos, pos, -from.rotation);
                pos = RotateAroundPivot(pos, pivot, from.rotation - obj.rotation) + new Vector3(obj.x, -obj.y, 0);
            }
            else {
                pos = new Vector3(from.x + obj.x, -from.y - obj.y, 0);
            }
        }
        else {
            pos += new Vector3(obj.x, -obj.y, 0);
        }

        return pos;
    }

    /// <summary>
    /// Rotates a transform about a local pivot. It adds the old rotation's pivot offset, sets the
    /// new angle around z, then subtracts the new offset, so the pivot point stays put.
    /// </summary>
    static public void RotateAroundPivot (Transform transform, Vector3 pivot, float angle) {
        transform.localPosition += transform.localRotation * pivot;

        Quaternion aroundAngle;
        aroundAngle = Quaternion.AngleAxis(angle, Vector3.forward);

        transform.localRotation = aroundAngle;

        transform.localPosition -= aroundAngle * pivot;
    }

    /// <summary>
    /// Rotates a point counterclockwise about pivot by angle degrees in the xy plane, and z becomes
    /// 0. Example: (1, 0) about (0, 0) by 90 gives about (0, 1).
    /// </summary>
    static public Vector3 RotateAroundPivot(Vector3 point, Vector3 pivot, float angle) {
        double radians = angle * (Math.PI / 180f);
        double cosTheta = Math.Cos(radians);
        double sinTheta = Math.Sin(radians);
        double nx = ((point.x - pivot.x) * cosTheta) - ((point.y - pivot.y) * sinTheta) + pivot.x;
        double ny = ((point.x - pivot.x) * sinTheta) + ((point.y - pivot.y) * cosTheta) + pivot.y;

        return new Vector3((float)nx, (float)ny);
    }
}
