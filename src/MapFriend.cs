/*
 * Shows a friend's avatar on the map by handing its URL to the downloader.
 */
using UnityEngine;

public class MapFriend : MonoBehaviour
{
    [SerializeField]
    private DownloadSpriteFromTexture avatar;

    void Start()
    {

    }

    public void Load(FriendData data)
    {
        avatar.url = data.AvatarUrl;
        avatar.enabled = true;
    }
}
