/*
 * Describes one library symbol, either a clip or an image; Init passes initialization on to every
 * animation layer it holds.
 */
using System;
using System.Collections.Generic;

[System.Serializable]
public class Library {

    public string name;
    public string type;
    public int totalFrames;
    public string atlas;

    public List<AnimLayer> layers = new List<AnimLayer>();

    public static string TYPE_CLIP = "clip";
    public static string TYPE_IMAGE = "image";

    public void Init () {
        foreach (var a in layers) {
            a.Init();
        }
    }
}
