/*
 * Fills a friends tab when the infinite-scroll behaviour asks for data: it creates one scaled
 * friend item per entry under the grid and passes it that friend's data.
 */
using UnityEngine;
using System.Collections.Generic;
using ZalmeNex;

public class TabFriendContainer : MonoBehaviour
{
    [SerializeField]
    private GameObject friendItemPrefab;

    [SerializeField]
    private UIGrid grid;
    
    private void Awake()
    {
        // Registers Load as the load callback of the InfiniteItemBehaviorPF on this object, so the
        // component must be present at Awake.
        GetComponent<InfiniteItemBehaviorPF>().loadProcess = Load;
    }

    public void Load(object data)
    {
        // data must be a List<BaseFriendData>; an object of any other type gives null from the as
        // cast.
        List<BaseFriendData> friendsDatas = data as List<BaseFriendData>;
        int i = 0;        
        foreach(BaseFriendData friendData in friendsDatas)
        {
            i++;
            GameObject friendObject = Instantiate(friendItemPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            // Each item is parented under the grid and scaled to 0.75 before FriendPanel.Load
            // fills it.
            friendObject.transform.parent = grid.transform;
            friendObject.transform.localScale = new Vector3(0.75f, 0.75f, 1f);
            FriendPanel friendPanel = friendObject.GetComponent<FriendPanel>();
            friendPanel.Load(friendData);
        }        
    }    
}
