using System;

/// <summary>
/// Colour effect of a placed object; only the alpha, in percent, is used.
/// </summary>
[Serializable]
public class ColorTransform {

    public float colorAlphaPercent = 100;
}
