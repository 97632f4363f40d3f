/*
 * Gathers the unlock requirements read from one JSON source: a list of levels to complete and a
 * total star count. Both items are built from the same token. Each check asks every item whether
 * the given UserData meets it. TestIsPlayerMeetsExceptStars skips star items, so it can report
 * whether only stars are missing.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;
using PriceDict;

[Serializable]
public class Needs
{
    [SerializeField] private LevelCompleteListNeedItem _levels;
    [SerializeField] private StarTotalCountNeedItem _stars;

    public Needs(JToken source)
    {
        _levels = new LevelCompleteListNeedItem(source);
        _stars = new StarTotalCountNeedItem(source);
    }

    /// <summary>
    /// Builds a new list on every access, so changes to the returned list do not affect this
    /// object.
    /// </summary>
    public List<BaseNeedItem> items
    {
        get
        {
            return new List<BaseNeedItem>
            {
                _levels,
                _stars,
            };
        }
    }

    /// <summary>
    /// Returns the unmet items in the order levels, then stars; the list is empty when every
    /// requirement is met.
    /// </summary>
    public List<BaseNeedItem> GetNotMetByPlayerItems(UserData userData)
    {
        List<BaseNeedItem> items = new List<BaseNeedItem>();

        foreach (var item in this.items)
        {
            if (item.TestPlayerMeets(userData) == false)
            {
                items.Add(item);
            }
        }

        return items;
    }

    public bool TestIsPlayerMeets(UserData userData)
    {
        foreach (var item in items)
        {
            if (item.TestPlayerMeets(userData) == false)
                return false;
        }

        return true;
    }

    public bool TestIsPlayerMeetsExceptStars(UserData userData)
    {
        foreach (var notStarItem in items)
        {
            if (notStarItem is StarTotalCountNeedItem) continue;

            if (notStarItem.TestPlayerMeets(userData) == false)
                return false;
        }

        return true;
    }

    public LevelCompleteListNeedItem GetLevelCompleteNeedItem() { return _levels; }
    public StarTotalCountNeedItem GetStarTotalCountNeedItem() { return _stars; }
}

/// <summary>
/// Each requirement reads its own fields from the shared source token; the base constructor reads
/// nothing.
/// </summary>
public abstract class BaseNeedItem
{
    public BaseNeedItem(JToken source) { }

    public abstract bool isEmpty { get; }

    public abstract bool TestPlayerMeets(UserData userData);
}
