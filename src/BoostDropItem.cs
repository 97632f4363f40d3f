/*
 * Boost reward read from a JSON token's "id" and "count" fields; it never reports itself empty,
 * even with a count of zero.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

[System.Serializable]
public class BoostDropItem : BaseDropItem
{
    [SerializeField] public int libItem;
    [SerializeField] public int count;
    
    public BoostDropItem(JToken source) : base(source)
    {
        libItem = (int)source["id"];
        count = (int)source["count"];
    }

    public override bool isEmpty
    {
        get { return false; }
    }
}
