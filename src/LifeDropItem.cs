/*
 * Lives reward read from the token's "living" field; counts below 1 count as empty.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

[System.Serializable]
public class LifeDropItem : BaseDropItem
{
    [SerializeField] public int count;

    public LifeDropItem(JToken source) : base(source)
    {
        count = (int)source["living"];
    }

    public override bool isEmpty
    {
        get {
            return count < 1;
        }
    }
}
