/*
 * Fallback adapter used when no social platform is selected. Init completes at once, the name is
 * "local" and the user id is empty. Every social operation throws NotSupportedException, except
 * the group checks, which return without calling their callbacks. Because LogIn throws, SignIn on
 * this platform throws out of the call instead of reaching the fail callback.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using TALTETRA;

public class PlatformLocal : PlatformBase
{
    public static string name = "local";
    private static PlatformLocal _instance;

    /// <summary>
    /// Created on first access and reused afterward.
    /// </summary>
    public static PlatformLocal instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new PlatformLocal();
            }
            return _instance;
        }
    }

    public override void Init(Action callback)
    {
        if ( callback != null )
            callback();
    }

    protected override void LogIn(Action successCallback = null, Action failCallback = null)
    {
        throw new NotSupportedException();
    }

    public override string GetName()
    {
        return "local";
    }

    public override string GetUserId()
    {
        return string.Empty;
    }

    public override void ChangeProfile() { throw new NotSupportedException(); }
    /// <summary>
    /// PlatformBase.TryGetMe catches this exception and goes straight to Sync.
    /// </summary>
    public override void GetMe() { throw new NotSupportedException(); }
    public override void GetFriends() { throw new NotSupportedException(); }
    public override void GetFriends(Action<List<JToken>> callback) { throw new NotSupportedException(); }
    public override void GetFriendsInvite(Action<List<JToken>> callback) { throw new NotSupportedException(); }
    public override FriendData GetFriendData(JToken data) { throw new NotSupportedException(); }

    public override void Notification( string message, string[] friendsId, Action<List<SocialResponse>> callback )
    {
        throw new NotSupportedException();
    }

    public override void Invite( string message, string[] friendsId, Action<List<SocialResponse>> callback )
    {
        throw new NotSupportedException();
    }

    public override void WallPost( string[] param, Action callback )
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Returns without invoking the callback, so a caller waiting on it gets no result.
    /// </summary>
    public override void IsMemberGroup( string groupId, string userId, Action<bool> callback )
    {
    }

    public override void JoinGroup( string groupId, Action<bool> callback )
    {
    }
    
}
