/*
 * Fills a serializable social panel either with a friend to invite or with a no-friends message.
 * When a boost was already asked, the panel is hidden and the background shrunk to 360 high
 * instead. A random friend is picked and shown only when the network is up, settings are
 * synchronized and invitable friends exist.
 */
using UnityEngine;
using System;
using Garmerel.Native.Crossplatform;

[Serializable]
public class WindowSocialPanelView
{
    [SerializeField] private GameObject panelObject;
    [SerializeField] private GameObject buttonObject;
    public GameObject ButtonObject { get { return buttonObject;}}

    [SerializeField] private UILabel FriendName;
    [SerializeField] private DownloadTexTop Avatar;
    [SerializeField] private UISprite background;

    public void TryLoad()
    {
        if(LevelScene.levelData.boostAsked)
        {
            background.height = 360;
            panelObject.SetActive(false);
            return;
        }

        if (!DeviceInfo.IsNetworkAvailable() 
            || !SettingsManager.IsSynchronized
            || !LevelScene.levelData.HasFriendsForInvite)
        {
            FriendName.text = LocaleManager.instance.GetItem("no-friends-panel-description");
            return;
        }

        // friendForInvite is read only after this load attempt, so the name and avatar come from
        // whatever it leaves there.
        LevelScene.levelData.TryLoadRandomFriendForInvite();
        var friend = LevelScene.levelData.friendForInvite;
        FriendName.text = friend.FirstName + " " + friend.LastName;
        LoadAvatar(friend.AvatarUrl);
    }

    private void LoadAvatar(string avatarUrl)
    {
        Avatar.gameObject.SetActive(false);
        Avatar.url = avatarUrl;
        Avatar.gameObject.SetActive(true);
    }
}
