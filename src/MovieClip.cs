/*
 * Plays a timeline of layered objects: assigning currentFrame calls GotoFrame, which creates a
 * MovieClipLayer for each layer in data on first use and moves every layer to that frame. While
 * playing, FixedUpdate advances one frame per physics step. It either loops the whole clip or
 * cycles a labelled range, and fires a one-shot completion callback. Play, Stop and Pause recurse
 * into nested clips found on layer objects. Awake and OnEnable set the frame to -1, which makes
 * Start draw frame 0.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class MovieClip : MonoBehaviour
{
    public Library data;
    /// <summary>
    /// Layers keyed by their data name; GotoFrame fills this lazily, so it stays empty until a
    /// first frame is drawn.
    /// </summary>
    public Dictionary<string, MovieClipLayer> layers = new Dictionary<string, MovieClipLayer>();

    Action onCompleteCallback;
    bool playCircle;
    [SerializeField]
    int _currentFrame;
    [SerializeField]
    bool _isPlaying = true;
    int fromFrame;
    int toFrame;
    /// <summary>
    /// Last frame for whole-clip playback; Start raises it to totalFrames - 1 for clips, and
    /// otherwise it stays 0.
    /// </summary>
    int lastFrame;
    public int currentFrame {
        get {
            return _currentFrame;
        }
        // The setter stores the value and then runs GotoFrame, so even assigning the same frame
        // refreshes every layer.
        set {
            _currentFrame = value;
            GotoFrame(value);
        }
    }

    public bool isPlaying {
        get {
            return _isPlaying;
        }
    }

    public string reference;
    public int sortingOrder = 0;
    public string layerName;
    public LayerObject parentObj { get; set; }

	public MovieClipRoot root;

    public void Play() {
        playCircle = false;
        _isPlaying = true;
		// Reassigning through the setter redraws the current frame.
		currentFrame = _currentFrame;

        foreach (MovieClipLayer key in layers.Values) {
            foreach (LayerObject o in key.objects) {
                if (o.mc != null) {
                    o.mc.Play();
                }
            }
        }
    }

    public void Play(Action onComplete) {
        onCompleteCallback = onComplete;
        Play();
    }

    public void Stop() {
        _isPlaying = false;
        currentFrame = 0;

        foreach (MovieClipLayer key in layers.Values) {
            foreach (LayerObject o in key.objects) {
                if (o.mc != null) {
                    o.mc.Stop();
                }
            }
        }
    }

    public void Pause() {
        _isPlaying = false;

        foreach (MovieClipLayer key in layers.Values) {
            foreach (LayerObject o in key.objects) {
                if (o.mc != null) {
                    o.mc.Pause();
                }
            }
        }
    }

    /// <summary>
    /// Writes the backing field directly, so the frame is drawn once, by the setter call inside
    /// Play.
    /// </summary>
    public void GotoAndPlay(int frameIndex) {
        Pause();
        _currentFrame = frameIndex;
        Play();
    }

    /// <summary>
    /// Label range example: labels at 10 (from) and 20 (to) give fromFrame 10 and toFrame 19, so
    /// FixedUpdate cycles 10..19. An empty to runs through totalFrames - 1.
    /// </summary>
    public void Play(string from, string to = "", Action onComplete = null) {
        onCompleteCallback = onComplete;

        fromFrame = GetFrameIndexByLabel(from);
        if (to == string.Empty) {
            toFrame = data.totalFrames - 1;
        }
        else {
            toFrame = GetFrameIndexByLabel(to) - 1;
        }

        if (fromFrame > -2) {
            GotoAndPlay(fromFrame);
        }
        // Set after GotoAndPlay because Play clears playCircle.
        playCircle = true;
    }

    public void GotoAndStop(int frameIndex) {
        Pause();
        currentFrame = frameIndex;
    }

    public void GotoAndStop (string frameLabel) {
		int index = GetFrameIndexByLabel(frameLabel);
		if (index > -1)
		{
			GotoAndStop(index);
		}
    }

    protected virtual void GotoFrame(int frameIndex) {
        _currentFrame = frameIndex;

        MovieClipLayer layer;

        foreach (var lib in data.layers) {
            layer = FindLayerByName(lib.name);
            if (layer == null) {
                layer = new MovieClipLayer(this, lib);
                layers.Add(layer.data.name, layer);
            }

            layer.GotoFrame(frameIndex);
        }
    }

    /// <summary>
    /// Searches only the first entry of data.layers, since the loop returns on its first pass; a
    /// missing label, or no layers, gives -1.
    /// </summary>
    int GetFrameIndexByLabel(string label) {
        foreach (var d in data.layers) {
            Frame frame = d.frames.Find(delegate(Frame i) {
                return i.name == label;
            });
            return frame != null ? frame.index : -1;
        }

        return -1;
    }

    MovieClipLayer FindLayerByName(string name) {
        MovieClipLayer output;
        layers.TryGetValue(name, out output);
        return output;
    }

    void Awake() {
        _currentFrame = -1;
    }

    void Start() {
        if (data.type == Library.TYPE_CLIP) {
            if (data.totalFrames - 1 > lastFrame) {
                lastFrame = data.totalFrames - 1;
            }
        }

        if (_currentFrame == -1) {
            GotoFrame(0);
        }
    }

    /// <summary>
    /// Reapplies each existing object's keyframe color and this clip's sorting order.
    /// </summary>
    void OnEnable() {
        _currentFrame = -1;

        foreach (MovieClipLayer key in layers.Values) {
            foreach (LayerObject o in key.objects) {
                o.SetColor(o.frameObject.colorTransform);
                o.SetSortingOrder(sortingOrder);
            }
        }
    }

    void OnDisable() {

    }

    void FixedUpdate() {
		if (!gameObject.activeSelf)	return;
        
        if (_isPlaying) {
						// Range mode: at or past toFrame the clip jumps back to fromFrame and
						// fires the callback once, then clears it so later loops run silently.
						if (playCircle) {
								if (_currentFrame >= toFrame) {
										currentFrame = fromFrame;
										if (onCompleteCallback != null) {
												onCompleteCallback();
												onCompleteCallback = null;
										}
								} else {
										currentFrame++;
								}
						} else {
								// Whole-clip mode example with lastFrame 9: at frame 9 a pending
								// callback fires and the frame stays 9; on the next step, with no
								// callback left, it wraps to 0.
								if (_currentFrame >= lastFrame) {
										if (onCompleteCallback != null) {
												onCompleteCallback();
												onCompleteCallback = null;
										} else {
												currentFrame = 0;
										}
				            
								} else {
										currentFrame++;
								}
						}
				}

      
    }
}
