/*
 * Gives Unity a serializable dictionary: the pairs live in a serialized list, and a plain
 * Dictionary built from that list on first use serves lookups. Set and Remove change both so they
 * stay in step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public abstract class SerializeDictionary<TKey, TValue, TPair> 
where TPair : SerializeKeyAndValue<TKey, TValue>
{
    [SerializeField]
    List<TPair> list = new List<TPair>();

    /// <summary>
    /// Not serialized, so after loading it is null until GetDict, Set or Remove rebuilds it from
    /// the list.
    /// </summary>
    Dictionary<TKey, TValue> dict;
    
    public Dictionary<TKey, TValue> GetDict()
    {
        if (dict == null)
        {
            dict = ConvertListToDictionary(list);
        }
        return dict;
    }

    protected void Set(TPair pair)
    {
        if (list == null)
        {
            list = new List<TPair>();
        }

        if (dict == null)
        {
            dict = ConvertListToDictionary(list);
        }

        TPair findPair = ContainsKey(pair.Key);
        if (findPair != null)
        {
            // An existing key keeps its pair object; only its value changes, in the list pair and
            // in the cache.
            findPair.Value = pair.Value;
            dict[findPair.Key] = findPair.Value;
        }
        else
        {
            list.Add(pair);
            dict.Add(pair.Key, pair.Value);
        }
    }

    public TValue GetValue(TKey key)
    {
        TValue value = default(TValue);

        // A missing key yields default(TValue), such as null or 0, which cannot be told apart from
        // a stored default.
        GetDict().TryGetValue(key, out value);

        return value;
    }

    public void Remove(TKey key)
    {
        if (list == null)
        {
            return;
        }

        if (dict == null)
        {
            GetDict();
        }

        TPair pair = ContainsKey(key);
        if (pair != null)
        {
            list.Remove(pair);
            dict.Remove(key);
        }
    }

    /// <summary>
    /// Linear scan returning the matching pair or null, not a bool.
    /// </summary>
    TPair ContainsKey(TKey key)
    {
        foreach (var item in list)
        {
            if (item.Key.Equals(key))
            {  
                return item;
            }
        }

        return null;
    }

    Dictionary<TKey, TValue> ConvertListToDictionary(List<TPair> list)
    {
        Dictionary<TKey, TValue> dict = new Dictionary<TKey, TValue>();

        foreach (var item in list)
        {
            // Dictionary.Add throws on duplicate keys, so a list holding the same key twice fails
            // here.
            dict.Add(item.Key, item.Value);
        }

        return dict;
    }

    public ICollection<TKey> Keys
    {
        get
        {
            return GetDict().Keys;
        }
    }

    public ICollection<TValue> Values
    {
        get
        {
            return GetDict().Values;
        }
    }
}

[Serializable]
public abstract class SerializeKeyAndValue<TKey, TValue>
{
    public TKey Key;
    public TValue Value;
    public SerializeKeyAndValue(TKey key, TValue value)
    {
        Key = key;
        Value = value;
    }
}
