/*
 * Fetches VK friend lists for the VK platform. SetCallback stores the consumer and marks the
 * helper busy. GetAppFriends or GetInviteFriends then subscribes to the SDK friends-list events
 * and sends the request. The handler that fires parses the response, drops deactivated accounts,
 * removes all listeners and delivers the list. App friends are also stored in FriendsManager for
 * sync; when no callback was set, they go to the platform's OnGetAppFriendsDone. Cancel and error
 * paths also clear the busy flag through removeListeners and deliver an empty list.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using UnityEngine;

namespace Assets.Game.Scripts.SocialNetworking.VK.Helpers
{
    public class VKFriendsHelper
    {
        /// <summary>
        /// Null on the no-callback GetFriends path.
        /// </summary>
        private Action<List<JToken>> _callback;

        private bool _isBusy;
        
        private readonly PlatformVK _platform;
        
        public VKFriendsHelper( PlatformVK platform )
        {
            _platform = platform;
            _isBusy   = false;
        }

        public void SetCallback( Action<List<JToken>> callback )
        {
            _callback = callback;
            _isBusy   = true;
        }

        public void CancelGetFriends()
        {
            var friends = new List<JToken>();
            removeListeners();
            if ( _callback != null ) {
                _callback( friends );
            }
        }

        public void GetAppFriends()
        {
            _isBusy = true;
            DebugLogger.StepTracking( "Authorization", "GetFriends VK App" );
            VkSdk.Events.OnSuccess_GetFriendsList += OnGetAppFriendsDone;
            VkSdk.Events.OnError_GetFriendsList   += OnGetFriendsError;
            // Apart from the success handler, the only difference from GetInviteFriends is this
            // first argument, "request" versus "invite".
            VkSdk.Api.GetFriendsList("request", 1000, 0, 1, "name, photo_50, sex, has_mobile");
        }

        public void GetInviteFriends()
        {
            _isBusy = true;
            DebugLogger.StepTracking( "Authorization", "GetFriends VK Invite" );
            VkSdk.Events.OnSuccess_GetFriendsList += OnGetInviteFriendsDone;
            VkSdk.Events.OnError_GetFriendsList   += OnGetFriendsError;
            VkSdk.Api.GetFriendsList("invite", 1000, 0, 1, "name, photo_50, sex, has_mobile");
        }
        
        private void OnGetAppFriendsDone( string response )
        {
            DebugLogger.StepTracking( "Authorization", "GetFriends VK Done" );
            var friends = ParseFriends(response);
            // Stored before the callback is chosen, so the sync code gets the list even when
            // _callback is null.
            FriendsManager.appFriendsForSync = friends;
            removeListeners();
            // Falls back to the platform handler when no callback was set; this is how the
            // no-callback path continues into user data loading and Sync. _callback is cleared
            // before the call.
            var actionCallback = _callback ?? _platform.OnGetAppFriendsDone;
            _callback = null;
            if ( actionCallback != null ) {
                actionCallback( friends );
            }
        }

        /// <summary>
        /// Unlike the app path, this writes nothing to FriendsManager and does not clear _callback.
        /// </summary>
        private void OnGetInviteFriendsDone( string response )
        {
            DebugLogger.StepTracking( "Authorization", "GetFriendsInvite VK Done" );
       	    var friends = ParseFriends(response);
            removeListeners();
            if ( _callback != null ) {
                _callback( friends );
            }
        }

        /// <summary>
        /// Returns an empty list when count is 0, without reading items. Entries that have a
        /// deactivated field are skipped; for example, three items with one deactivated yield two
        /// friends.
        /// </summary>
        private List<JToken> ParseFriends( string response )
        {
            var friends = new List<JToken>();
        	var json = JToken.Parse(response);
            var count = (int) json["response"]["count"];
            if ( count == 0 ) {
                return friends;
            }
            var array = (JArray) json["response"]["items"];
            foreach( JToken f in array ) {
            	if (f["deactivated"] != null) {
            		continue;
            	}
                friends.Add( f );
            }
            return friends;
        }

        private void OnGetFriendsError()
        {
            Debug.LogError( "Failed to get VK friends" );
            removeListeners();
            if ( _callback != null ) {
                _callback( new List<JToken>() );
            }
        }
        
        /// <summary>
        /// Removes both success handlers because it does not track which one was attached; removing
        /// an unattached handler changes nothing.
        /// </summary>
        private void removeListeners()
        {
            _isBusy = false;
            VkSdk.Events.OnSuccess_GetFriendsList -= OnGetAppFriendsDone;
            VkSdk.Events.OnSuccess_GetFriendsList -= OnGetInviteFriendsDone;
            VkSdk.Events.OnError_GetFriendsList   -= OnGetFriendsError;
        }

        public bool IsBusy()
        {
            return _isBusy;
        }
    }
}
