/*
 * Wraps the Odnoklassniki Android plugin for Unity: static methods forward requests to the Java
 * class through AndroidJavaClass.CallStatic, and the public instance methods that take one string
 * handle the results, then pass them on through the static delegates. Initialize must run first,
 * because every call goes through JOdnoklassniki. Login chains into GetMe, and only a loaded
 * profile reports READY. Friend lists are cached in two static lists chosen by reqType. Two
 * PlayerPrefs flags, INIT_OK and GLOBAL_STOP, are written by the handlers and setters here and
 * read back by Login.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Linq;

public class OKSDK : MonoBehaviour
{
	#region EXTERNAL_INTERFACE_DELEGATIONS

	/// <summary>
	/// Receives ERROR when the login status or the profile response fails, and READY only after
	/// OnGetMeDone has parsed the profile; GetFriendsList also attaches a one-shot retry handler
	/// here.
	/// </summary>
	public delegate void AuthorizeDoneDelegate( ResponseStatus status );
	public static AuthorizeDoneDelegate onLoginDone;

	public delegate void GetMeDoneDelegate( JToken token );
	public static GetMeDoneDelegate onGetMeDone;

	/// <summary>
	/// Subscribers get the cached list object itself (_inviteFriends or _requestFriends), so later
	/// fetches keep adding to the list they hold.
	/// </summary>
	public delegate void GetFriendsListDoneDelegate( List<JToken> list );
	public static GetFriendsListDoneDelegate onGetFriendsListDone;

	public delegate void OnWallPostDoneDelegate( string response );
	public static OnWallPostDoneDelegate onWallPostDone;

	public delegate void OnNotificationDoneDelegate( string response );
	public static OnNotificationDoneDelegate onNotificationDone;

	public delegate void OnInviteDoneDelegate( string response );
	public static OnInviteDoneDelegate onInviteDone;

	public delegate void OnRequestDoneDelegate( string response );
	public static OnRequestDoneDelegate onRequestDone;

	#endregion


	#region API_CONSTANTS_AND_ENUMES

	private static string _appId = "YOUR_APP_ID";
	private static string _priKey = "YOUR_PRIVATE_KEY";
	private static string _pubKey = "YOUR_PUBLIC_KEY";

	public class RequestType
	{
		public const string INVITE = "getNotAppUsers";
		public const string REQUEST = "getAppUsers";

		RequestType() { }
	}

	/// <summary>
	/// OK shares READY's underlying value, so comparing a status with OK or with READY gives the
	/// same result.
	/// </summary>
	public enum ResponseStatus
	{
		READY,
		ERROR,	
		OK = READY
	}

	#endregion

	#region INTERNAL_FIELDS

	private static OKSDK sOdnoklassniki;

	public static AndroidJavaClass JOdnoklassniki;

	/// <summary>
	/// Decides which cache GetFriendsListDone fills and which list it reports; GetFriendsList
	/// overwrites it on every call, including the cache-hit branches.
	/// </summary>
	public static string reqType = string.Empty; 

	private const string GET_ME_FIELDS = "uid, last_name, first_name, gender, birthday, pic_1, location";
	private const string GET_FRIENDS_FIELDS = "last_name, first_name, gender, birthday, pic_1, location";	

	private static JToken me;
	public static string id;

	/// <summary>
	/// Filled per request type and cleared only by a forced GetFriendsList; any non-empty cache
	/// answers later requests without a native call.
	/// </summary>
	private static List<JToken> _inviteFriends = new List<JToken>();
	private static List<JToken> _requestFriends = new List<JToken>();

	public static bool isInit = false;
	private static bool isLogin= false;
	/// <summary>
	/// Held from Login until OnGetMeDone succeeds, then run once and cleared; a failed login leaves
	/// it set.
	/// </summary>
	private static Action loginCallback;

	private const int GET_FRIENDS_LIMIT = 1000;
	/// <summary>
	/// Per-instance paging state for GetFriendsListDone; it is reset to the new response size
	/// whenever it has dropped to zero or below.
	/// </summary>
	private int remains = 0;
	private int currentOffset = 0;
	private static int gCount = 0;
	private static int gOffset = 0;

	private static string gRequestType = string.Empty;

	private static string [] appNotificationFields;

	//WALL POST
	private static string wallPostFields;
	#endregion

	#region Initialize 
	/// <summary>
	/// Each call adds another GameObject named "OKSDK" carrying this component and
	/// DontDestroyOnLoad, and rebinds JOdnoklassniki to the Java class.
	/// </summary>
	public static void Initialize() 
	{
		if( sOdnoklassniki == null )
		{
			sOdnoklassniki = new OKSDK();
            
		}
		
		GameObject go = new GameObject("OKSDK");
		go.AddComponent<OKSDK>();
		go.AddComponent<DontDestroyOnLoad>();

		JOdnoklassniki = new AndroidJavaClass( "com.ok.unity.OKSDK");
	}
	#endregion

	#region AUTHORIZATION

	/// <summary>
	/// With revoke set, both flags are sent as false whatever is stored; otherwise a flag is true
	/// only when its PlayerPrefs value is exactly "TRUE".
	/// </summary>
	public static void Login(bool revoke, Action callback=null)
	{
        Debug.Log("UNITY_INTERNAL_OKINIT = " + PlayerPrefs.GetString("INIT_OK"));
        Debug.Log("UNITY_INTERNAL_GLOBALSTOP = " + PlayerPrefs.GetString("GLOBAL_STOP"));
		bool isInit = false;
		bool isGlobalStop = false;

        loginCallback = callback;
		if( !revoke )
		{
			if (PlayerPrefs.GetString ("INIT_OK") == "TRUE") {
				isInit = true;
			}
			if (PlayerPrefs.GetString ("GLOBAL_STOP") == "TRUE") {
				isGlobalStop = true;
			}
		}
        JOdnoklassniki.CallStatic("Login", new object[]{_appId, _pubKey, _priKey,isInit,isGlobalStop,FileManager.GetPersistentDataPath()});
	}
	/// <summary>
	/// Any status text containing the READY name goes on to fetch the profile, so login success is
	/// reported later from OnGetMeDone; every other status marks INIT_OK as FALSE and reports ERROR
	/// right away.
	/// </summary>
	public void OnLoginDone( string status )
	{
		Debug.Log( "OK Login status: " + status );
		if (status.Contains(ResponseStatus.READY.ToString()))
		{
			 Debug.Log( "OKSDK Get Me");
			 JOdnoklassniki.CallStatic( "GetMe", new object[]{GET_ME_FIELDS} );
		}
		else
		{
            PlayerPrefs.SetString ("INIT_OK", "FALSE");
			if (OKSDK.onLoginDone != null)
			{
				OKSDK.onLoginDone(ResponseStatus.ERROR);
			}
		}
	}
	/// <summary>
	/// Any response that does not contain the ERROR name is parsed as JSON and must have a "uid"
	/// field, which becomes the static id.
	/// </summary>
	public void OnGetMeDone( string response )
	{
        Debug.Log("response: "+response);
		if( !response.Contains( ResponseStatus.ERROR.ToString() ) )
		{
			me = JToken.Parse( response );
            id = me["uid"].ToString();

             Debug.Log("uid: " + (id));
			if (loginCallback != null) {
				// A stored id other than "0" that differs from the new uid means another account
				// signed in, so friends are cleared and lastTale reset before the callback runs.
				if (SettingsManager.GetId () != "0" && id != SettingsManager.GetId ()) {
					FriendsManager.Clear ();
					UserData.instance.lastTale = 0;
				}
				loginCallback();
				loginCallback = null;
			}
			if (OKSDK.onLoginDone != null) {
				OKSDK.onLoginDone (ResponseStatus.READY);
			}
		} else {
            PlayerPrefs.SetString ("INIT_OK", "FALSE");
			if (OKSDK.onLoginDone != null) {
				OKSDK.onLoginDone (ResponseStatus.ERROR);
			}
		}
	}
	/// <summary>
	/// Needs a prior successful OnGetMeDone, since it reads the cached token rather than asking the
	/// plugin; the result goes straight to onGetMeDone.
	/// </summary>
	public static void GetMe()
	{
		Main.instance.saveBlock = true;
		onGetMeDone(me.Contains(ResponseStatus.ERROR.ToString()) ? null : me );
	}
	public static bool IsLogged()
	{
        DebugLogger.StepTracking("Authorization","IsLogged OK");
        return JOdnoklassniki.CallStatic<bool>( "IsLoggedIn" );
	}
	public static void Logout()
	{
        DebugLogger.StepTracking("Authorization", "Logout OK");
        JOdnoklassniki.CallStatic( "Logout" );
	}
	#endregion


	#region GET_FRIENDS_LIST
    
	/// <summary>
	/// The arguments are saved in static fields so ReloginGetFriendsList can repeat the same
	/// request; only requestType and fields reach the Java side.
	/// </summary>
	public static void GetFriendsList( string requestType= "getNotAppUsers",
	                                  bool forced = false, 
	                                  int count = GET_FRIENDS_LIMIT, 
	                                  int offset = 0,  
	                                  int extended = 1, 
	                                  string fields = GET_FRIENDS_FIELDS)
	{
        gCount = count;
        gOffset = offset;
        gRequestType = requestType;
        reqType = requestType;
        if (forced)
        {
            if (requestType == RequestType.INVITE)
                _inviteFriends.Clear();
            else
                _requestFriends.Clear();
        }

        // Example: a REQUEST call with invite entries cached but no request entries skips both
        // branches and asks the plugin; a type other than the two constants is served from
        // whichever cache is non-empty, invite first.
        if (_inviteFriends.Count > 0 && (requestType != RequestType.REQUEST))
        {
            if (OKSDK.onGetFriendsListDone != null)
            {
                reqType = RequestType.INVITE;
                OKSDK.onGetFriendsListDone(_inviteFriends);
            }
            return;
        }
        else if (_requestFriends.Count > 0 && (requestType != RequestType.INVITE))
        {
            if (OKSDK.onGetFriendsListDone != null)
            {
                reqType = RequestType.REQUEST;
                OKSDK.onGetFriendsListDone(_requestFriends);
            }
            return;
        } 
		// When not signed in, the retry handler is attached before Login. It detaches itself and
		// repeats the saved request after a successful login (a failed one answers with an empty
		// list), so it runs once per attach.
		if( !IsLogged() )
		{
			OKSDK.onLoginDone += ReloginGetFriendsList;
            Login(false);
			return;
		}
        Debug.Log("CAll GET_FRIENDS_LIST requestType: " + requestType);
        JOdnoklassniki.CallStatic( "GetFriendsList", new object[]{requestType, fields} );
	}
	/// <summary>
	/// Both the ERROR string and an empty JSON array produce an empty list; otherwise the response
	/// must parse as a JSON array.
	/// </summary>
	public void GetFriendsListDone( string response )
	{
		if( response == ResponseStatus.ERROR.ToString() || response == "[]")
		{
			UnityEngine.Debug.Log("Error get friends list");
			OKSDK.onGetFriendsListDone( new List<JToken>() );
		}
		else
		{
			JToken list = JToken.Parse( response );
			int responseCount = list.Count();   
			JArray l = ( JArray )list;

			UnityEngine.Debug.Log("FriendList request count = " + responseCount);
			
			if ( responseCount == 0 )
			{
				UnityEngine.Debug.Log("Friends not exists");
				OKSDK.onGetFriendsListDone( new List<JToken>() );
			}
			else
			{
				if(remains <= 0)
					remains = responseCount;

				foreach(JToken friend in l)
				{
					// Entries that carry a "deactivated" field are left out of both caches.
					if(friend["deactivated"] != null)
					{
						continue;
					}
                    if (reqType == RequestType.INVITE)
                        _inviteFriends.Add(friend);
                    else
                        _requestFriends.Add(friend);
				}
				
				UnityEngine.Debug.Log("remains: " + remains + "   GET_FRIENDS_LIMIT: " + GET_FRIENDS_LIMIT );

				// Example: a 2500-item response sets remains to 2500, gives no callback, leaves
				// 1500, and requests again with offset 2500-1500 = 1000; an 800-item response
				// reports at once and leaves remains at -200, so no repeat.
				if( remains <= GET_FRIENDS_LIMIT)
				{
                    if (OKSDK.onGetFriendsListDone != null)
                        OKSDK.onGetFriendsListDone(reqType == RequestType.INVITE ? _inviteFriends : _requestFriends);
				}
				remains -= GET_FRIENDS_LIMIT;
				UnityEngine.Debug.Log("Remains request = " + remains);

				if( remains > 0)
				{
					UnityEngine.Debug.Log("Repeat request with offset arg");
					currentOffset = responseCount - remains;
                    GetFriendsList(reqType, false, GET_FRIENDS_LIMIT, currentOffset, 1, GET_FRIENDS_FIELDS);
				}
			}
		}
	}
	/// <summary>
	/// Detaches itself first, so a later login cannot replay the request a second time.
	/// </summary>
	private static void ReloginGetFriendsList( ResponseStatus resStatus )
	{
		OKSDK.onLoginDone -= ReloginGetFriendsList;
        if (resStatus == ResponseStatus.READY)
            GetFriendsList(gRequestType, false, gCount, gOffset, 1, GET_FRIENDS_FIELDS);
        else if (OKSDK.onGetFriendsListDone != null)
            OKSDK.onGetFriendsListDone(new List<JToken>());
	}
	#endregion



	#region CUSTOM_REQUESTS

	public string Request( string apiMethod, string httpMethod, Dictionary<string, string> param = null )
	{
		return JOdnoklassniki.Call<string> ("request", apiMethod, param, httpMethod);
	}


	#endregion

	#region INVITE_FRIENDS
	/// <summary>
	/// Invites the friends. FriendUids "" for open invite
	/// </summary>
	/// <param name="friendUids">Friend uids.</param>
	/// <param name="invitationText">Invitation text.</param>
	/// <param name="deviceGroups">Device groups.</param>
	public static void InviteFriends( string friendUids, string invitationText,  string deviceGroups)
	{
		// Every '#' is removed from the text before it goes to the plugin.
		invitationText = invitationText.Replace("#", string.Empty);
		JOdnoklassniki.CallStatic( "InviteFriends", new object[]{friendUids,  invitationText,  deviceGroups});
	}
	public void InviteFriendsDone(string response)
	{
		Debug.Log( "InviteFriendsDone: " + response);
		if( OKSDK.onInviteDone != null )
		{
			OKSDK.onInviteDone(response);
		}
	}

	#endregion


	#region APPLICATION_NOTIFICATION 

	public static void SendAppNotification(string uids, string text)
	{
		// The last uids and text are kept in appNotificationFields before the call.
		appNotificationFields = new string[]{uids, text};
		UnityEngine.Debug.Log("SendAppNotification uids: " + uids + "   text: " + text);
		JOdnoklassniki.CallStatic("Notification", new object[]{uids, text});
	}
	public void NotificationDone(string response)
	{
		Debug.Log("NotificationDone: " + response);
		if( onNotificationDone != null )
		{
			onNotificationDone(response);
		}
	}
	#endregion

    /// <summary>
    /// Each setter stores the string as given and saves PlayerPrefs at once, so the next Login
    /// reads the new value even after a restart.
    /// </summary>
    public void SetIsInitVK(string value )
    {
        PlayerPrefs.SetString("INIT_OK",value);
        Debug.Log("SET INIT_OK DONE");
        PlayerPrefs.Save ();
    }
    public void SetGlobalStop(string value)
    {
		PlayerPrefs.SetString("GLOBAL_STOP",value);
        Debug.Log("SET GLOBAL_STOP DONE");
        PlayerPrefs.Save();
    }

    




	#region WALL_POST
	public static void WallPost( string fields )
	{
		// The fields string is kept in wallPostFields and also sent to the plugin unchanged.
		wallPostFields = fields;
		JOdnoklassniki.CallStatic( "WallPost", new object[]{fields} );
	}
	public void WallPostDone( string response )
	{
		Debug.Log("WallPostDone response: " + response);
		if( onWallPostDone != null )
		{
			onWallPostDone( response );
		}
	}

	#endregion



    public static void CallOKRequest(string apiMethod, string httpMethod, params string [] param)
    {
        Debug.Log("CallOKRequest");
        // The params array travels as one element of the argument array, after the API and HTTP
        // method names.
        JOdnoklassniki.CallStatic("CallOKRequest", new object[] { apiMethod, httpMethod,param });
    }

    /// <summary>
    /// Passes the raw response text to onRequestDone without parsing it; without a subscriber the
    /// result is only logged.
    /// </summary>
    public void OKRequestDone(string response)
    {
        Debug.Log("OK REQUEST DONE! Response: " + response);
        if (onRequestDone != null)
        {
            onRequestDone(response);
        }
    }
}
