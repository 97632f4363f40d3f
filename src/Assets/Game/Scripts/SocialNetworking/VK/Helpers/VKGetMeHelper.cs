/*
 * Loads the VK user's own profile into UserData. SetParams records the id and completion callback,
 * marks the helper busy and writes the id to UserData.socialID. SendGetMeRequest then runs
 * users.get through the shared request helper, asking for birth date, sex, avatar and country
 * fields. On success, the first user's fields are copied into UserData; a parse failure, a request
 * error or a cancel goes to OnGetMeError. Both paths clear state before invoking the callback, so
 * the callback also runs on failure.
 */
using System;

using Newtonsoft.Json.Linq;

using UnityEngine;

namespace Assets.Game.Scripts.SocialNetworking.VK.Helpers
{
    public class VKGetMeHelper
    {
        private VKRequestHelper _requestHelper;
        
        private string _userId;
        private Action _callback;
        
        private bool _isBusy;
        
        public VKGetMeHelper( VKRequestHelper requestHelper )
        {
            _requestHelper = requestHelper;
        }

        public void SetParams( string userId, Action callback = null )
        {
            _userId  = userId;
            _callback = callback;
            _isBusy   = true;
            // socialID is written here, before the request is sent or completes.
            UserData.instance.socialID = userId;
        }

        public void CancelGetMeRequest()
        {
            OnGetMeError( "Operation canceled!" );
        }

        public void SendGetMeRequest()
        {
            Debug.Log( "VK - Get me send" );            
            _requestHelper.SetParams( "users.get", OnGetMeSuccess, OnGetMeError, new string[]{ "fields", "bdate,sex,photo_50,country" } );
            _requestHelper.SendRequest();
        }

        private void OnGetMeSuccess( string response )
        {
            Debug.Log( "VK - Get me success: " + response );            
            JToken user;
            try {
                var json = JToken.Parse( response );
                if ( json == null ) {
                    Debug.LogError( "VK: Failed to GetMe - failed to parse platform response" );
                    OnGetMeError( "failed to parse platform response" );
                    return;
                }
                var res = json["response"];
                // A missing response node or an empty array throws here, and the catch below turns
                // that into OnGetMeError.
                user = res[0];
            } catch ( Exception e ) {
                OnGetMeError( "failed to parse platform response: " + e.Message );
                return;
            }
            
            UserData.instance.firstName = (string)user["first_name"];
            UserData.instance.lastName = (string)user["last_name"];
            UserData.instance.bdate = (string)user["bdate"];
            UserData.instance.sex = (string)user["sex"];
            UserData.instance.avatar = (string)user["photo_50"];
            // When the country field is absent, the string "0" is stored instead of a title.
            if(user["country"] != null)
            {
                UserData.instance.country = (string)user["country"]["title"];
            }
            else
            {
                UserData.instance.country = "0";
            }
            
            Debug.Log( $"VK - Get me parsed! {UserData.instance.firstName} {UserData.instance.lastName}");
            
            // Copied before Clear, so the callback can run after state is reset and may start a
            // new request.
            var sc = _callback;
            Clear();
            if ( sc != null ) {
                sc.Invoke();
            }
        }

        private void OnGetMeError( string error )
        {
            Debug.LogWarning( "VK: Failed to GetMe - Error: " + error );
            var sc = _callback;
            Clear();
            if ( sc != null ) {
                sc();
            }
        }

        private void Clear()
        {
            _userId = null;
            _callback = null;
            _isBusy = false;
        }

        public bool IsBusy()
        {
            return _isBusy;
        }
    }
}
