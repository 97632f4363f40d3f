/*
 * Caches sprites in static dictionaries keyed by sprite name, loaded from Resources either one by
 * one or as a whole atlas. When two sprites share a name, the first one added stays. ClearAll
 * empties both the cache and the atlas list so atlases can load again.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;

public class SpriteLibrary
{
    private readonly static Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();
    private readonly static List<string> _addedAtlases = new List<string>();

    public SpriteLibrary() {}

    public static void AddAtlas(string atlasPath)
    {
        // The path is recorded before loading, so a path is loaded at most once even if it yields
        // no sprites.
        if (_addedAtlases.Contains(atlasPath)) return;
        _addedAtlases.Add(atlasPath);

        var sprites = Resources.LoadAll<Sprite>(atlasPath);
        if (sprites == null) return;

        foreach (var spriteEntry in sprites)
        {
            AddSprite(spriteEntry);
        }
    }

    public static void AddSprite(string spritePath)
    {
        var sprite = Resources.Load<Sprite>(spritePath);
        AddSprite(sprite);
    }

    public static void AddSprite(Sprite sprite)
    {
        if (sprite == null) return;

        if (_sprites.ContainsKey(sprite.name)) return;

        _sprites.Add(sprite.name, sprite);
    }

    /// <summary>
    /// Returns null for a name that was never added.
    /// </summary>
    public static Sprite TryGetSprite(string spriteName)
    {
        Sprite sprite = null;
        _sprites.TryGetValue(spriteName, out sprite);
        return sprite;
    }

    public static void ClearAll()
    {
        _sprites.Clear();
        _addedAtlases.Clear();
    }
}
