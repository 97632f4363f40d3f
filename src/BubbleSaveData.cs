using System;

/// <summary>
/// What a bubble keeps over a level save, an undo or a colour change of its gem. A bubble has no
/// state beyond being there, so the object itself is the record.
/// </summary>
[Serializable]
public class BubbleSaveData
{
}
