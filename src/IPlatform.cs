using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// A social platform as PlatformCurrent reaches it; PlatformBase and its subclasses implement it.
/// </summary>
public interface IPlatform
{
    string GetName();
    string GetUserId();
    void SignIn(Action<bool, string> successCallback, Action<bool> failCallback);
    void Sync(Action<bool, string> successCallback, Action<bool> failCallback);
    void LogOut();
    void GetMe();
    /// <summary>
    /// This overload hands nothing back. The others pass friends as raw JSON tokens, which
    /// GetFriendData turns into FriendData.
    /// </summary>
    void GetFriends();
    void GetFriends(Action<List<JToken>> callback);
    void GetFriendsInvite(Action<List<JToken>> callback);
    FriendData GetFriendData(JToken data);
    void Invite(string message, string[] friendsId, Action<List<SocialResponse>> callback);
    void Notification(string message, string[] friendsId, Action<List<SocialResponse>> callback);
    void WallPost(string[] param, Action callback);
    void IsMemberGroup(string groupId, string userId, Action<bool> callback);
    void JoinGroup(string groupId, Action<bool> callback);
}
