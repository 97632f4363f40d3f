/*
 * Connects the game to the Android Java class com.vk.unity.VK: static methods make calls through
 * the AndroidJavaClass, and results come back as single-string calls to the public instance
 * methods of the VKSDK GameObject (CallVKRequest, for one, passes the name "VKRequestDone" so the
 * reply reaches that method). Initialize must run first, because every other static call goes
 * through the vksdk field it sets. Login leads to OnLoginDone, which asks Java for the profile;
 * OnGetMeDone then stores it and raises onLoginDone. Calls that find the user logged out save
 * their arguments in static fields, subscribe a Relogin handler to onLoginDone, call Login(false),
 * and retry when that handler fires.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

public class VKSDK : MonoBehaviour
{
	/// <summary>
	/// Seconds. methodExecTime holds Time.realtimeSinceStartup from the moment a self wall post or
	/// a notification call is sent to Java.
	/// </summary>
	public const float methodLimitTime = 15;
	static float methodExecTime = 0;

	/// <summary>
	/// USER_AUTHORIZED has the same value as READY. Replies from Java are plain strings, checked by
	/// substring against these names, for example whether a reply contains "ERROR".
	/// </summary>
	public enum ResponseStatus {READY, ERROR, USER_AUTHORIZED = READY}

	public delegate void AuthorizeDoneDelegate(ResponseStatus status);
	public static AuthorizeDoneDelegate onLoginDone = null;

	/// <summary>
	/// Records which list a friends reply belongs to. GetFriendsList sets it and GetFriendsListDone
	/// reads it to choose the cache to fill.
	/// </summary>
	public static string reqType = String.Empty;

	public delegate void GetMeDoneDelegate(JToken response);
	public static GetMeDoneDelegate onGetMeDone = null;

	public delegate void GetFriendInfoDoneDelegate(JToken friend);
	public static GetFriendInfoDoneDelegate onGetFriendInfoDone = null;

	public delegate void GetFriendsListDoneDelegate(List<JToken> list);
	public static GetFriendsListDoneDelegate onGetFriendsListDone = null;

	public delegate void OnNotificationDoneDelegate(string response);
	public static OnNotificationDoneDelegate onNotificationDone = null;

	public delegate void OnWallPostDoneDelegate(string response);
	public static OnWallPostDoneDelegate onWallPostDone = null;

	public delegate void OnGroupJoinDoneDelegate(string response);
	public static OnGroupJoinDoneDelegate onGroupJoinDone = null;

	public delegate void OnRequestDoneDelegate(string response);
	public static OnRequestDoneDelegate onRequestDone = null;

	/// <summary>
	/// The string sent to Java as the friends request type, and the key that picks inviteFriends or
	/// requestFriends. The private constructor keeps the class from being created.
	/// </summary>
	public class RequestType
	{
		public const string INVITE = "invite";
		public const string REQUEST = "request";

		private RequestType()
		{
		}
	}

	/// <summary>
	/// The initizlize flag.
	/// </summary>
	public static bool isInit = false;
	/// <summary>
	/// Set by Login. GetFriendsList checks this flag instead of asking Java through IsLogged.
	/// </summary>
	static bool isLogin = false;

	/// <summary>
	/// Current android library
	/// </summary>
	static AndroidJavaClass vksdk;

	/// <summary>
	/// Current user info token.
	/// </summary>
	static JToken me = null;

	/// <summary>
	/// Current user id
	/// </summary>
	public static string id;

	/// <summary>
	/// Friend info response token.
	/// </summary>
	static List<JToken> inviteFriends = new List<JToken>();
	/// <summary>
	/// Friend caches for each request type. While a cache has entries, GetFriendsList returns it
	/// without calling Java.
	/// </summary>
	static List<JToken> requestFriends = new List<JToken>();

	static string appID = "YOUR_VK_APP_ID";
	const string clientSecret = "YOUR_VK_CLIENT_SECRET";

	/// <summary>
	/// Profile fields requested by the GetMe call that OnLoginDone makes.
	/// </summary>
	const string GET_ME_FIELDS = "photo_50, bdate, sex, city, country";

	/// <summary>
	/// Set by Login, replacing any earlier callback. OnGetMeDone runs it once after a successful
	/// profile fetch and then clears it.
	/// </summary>
	static Action loginCallback;

	#region WALL

	/// <summary>
	/// True from the Java WallPost call in the three-argument overload until WallPostDone arrives.
	/// </summary>
	static bool wallPostStart = false;

	#endregion

	#region NOTIFICATION

	/// <summary>
	/// True from the Java notification call until NotificationDone arrives.
	/// </summary>
	static bool sendAppStart = false;

	#endregion

	#region FRIENDS

	/// <summary>
	/// The last GetFriendsList arguments, so ReloginGetFriendsList can repeat the request after a
	/// login.
	/// </summary>
	static int gCount = 0;
	static int gOffset = 0;
	static string gRequestType = String.Empty;

	const string GET_FRIENDS_FIELDS = "name, photo_50, has_mobile";
	/// <summary>
	/// Page size for friend fetches; GetFriendsListDone pages through the list in steps of this
	/// size.
	/// </summary>
	const int GET_FRIENDS_LIMIT = 1000;
	/// <summary>
	/// Per-instance paging state. remains counts friends not yet requested and currentOffset is the
	/// start of the next page. Both read 0 when no paging is in progress.
	/// </summary>
	int remains = 0;
	int currentOffset = 0;

	#endregion

	#region INITIALIZE

	/// <summary>
	/// Init vk sdk.
	/// </summary>
	public static void Initialize(string appID)
	{
		// Repeat calls do nothing, so only one VKSDK GameObject and Java class handle exist.
		if (isInit) {
			return;
		}
			
		DebugLogger.StepTracking("Authorization", "Initialize VK");
		//Init class and instance object
		var obj = new GameObject("VKSDK");
		obj.AddComponent<VKSDK>();
		obj.AddComponent<DontDestroyOnLoad>();

		vksdk = new AndroidJavaClass("com.vk.unity.VK");

		isInit = true;

		// Stored under the APP_ID key and saved to disk right away.
		PlayerPrefs.SetString("APP_ID", appID);
		PlayerPrefs.Save();

		// Login passes this persistent data path to Java.
		FileManager.CreateDirectory(FileManager.GetPersistentDataPath() + "/VK_TOKEN/");
		FileManager.CreateDirectory(FileManager.GetPersistentDataPath() + "/VK_NOTIFICATION/");
	}

	#endregion

	#region AUTHORIZATION

	public static void Login(bool revoke, Action callback = null)
	{
		DebugLogger.StepTracking("Authorization", $"Login revoke {revoke}");

		Debug.Log("UNITY_INTERNAL_VKINIT = " + PlayerPrefs.GetString("INIT_VK"));
		Debug.Log("UNITY_INTERNAL_GLOBALSTOP = " + PlayerPrefs.GetString("GLOBAL_STOP"));

		// These locals hide the static isInit. They decide only the flags sent to the Java Login
		// call.
		bool isInit = false;
		bool isGlobalStop = false;

		loginCallback = callback;

		// Without revoke, each flag is true only if its pref is exactly "TRUE". With revoke, both
		// are sent as false.
		if (!revoke) {
			if (PlayerPrefs.GetString("INIT_VK") == "TRUE") {
				isInit = true;
			}
			if (PlayerPrefs.GetString("GLOBAL_STOP") == "TRUE") {
				isGlobalStop = true;
			}
		} else {
			isInit = false;
			isGlobalStop = false;
		}
		Debug.Log("UNITY LOGIN");
		isLogin = true;
		vksdk.CallStatic("Login", isInit, isGlobalStop, FileManager.GetPersistentDataPath ());
	}

	/// <summary>
	/// A READY reply does not raise onLoginDone yet. It fires only after OnGetMeDone has the
	/// profile, so retry handlers run once the user id is known.
	/// </summary>
	public void OnLoginDone(string status)
	{
		DebugLogger.StepTracking("Authorization", $"OnLoginDone VK status {status}");
		Debug.Log("VK Login status: " + status);
		if (status.Contains(ResponseStatus.READY.ToString())) {
			Debug.Log("VKSDK Get Me");
			vksdk.CallStatic("GetMe", GET_ME_FIELDS);
		} else {
			// Marks the session as not initialised, so the next Login(false) sends isInit as
			// false.
			PlayerPrefs.SetString("INIT_VK", "FALSE");

			if (onLoginDone != null)
				onLoginDone(ResponseStatus.ERROR);
		}
	}

	/// <summary>
	/// Logout 
	/// </summary>
	public static void Logout()
	{
		DebugLogger.StepTracking("Authorization", "Logoout VK");
		vksdk.CallStatic("Logout");
	}

	/// <summary>
	/// Return the authorization status required for the request .
	/// </summary>
	public static bool IsLogged()
	{
		return vksdk.CallStatic<bool>("IsLoggedIn");
	}

	#endregion

	/// <summary>
	/// Calls the handler with true at once, so the relogin in NotificationDone goes ahead without
	/// asking the user.
	/// </summary>
	static void ReloginAlert(Action<bool> ReloginVKMethod)
	{
		ReloginVKMethod(true);
	}

	#region WALL POST

	/// <summary>
	/// Arguments saved for the relogin handlers, which post again with these values.
	/// </summary>
	static string wMessage = String.Empty;
	static string wUrlLink = String.Empty;
	static string wPhotoLink = String.Empty;
	static string wUserId = String.Empty;

	/// <summary>
	/// With no network, reports ERROR through onWallPostDone and makes no call. If the user is
	/// logged out, ReloginWallSelf repeats the post after login.
	/// </summary>
	public static void WallPost(string message, string urlLink, string photoLink)
	{
		if (!Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable()) {
			if (onWallPostDone != null)
				onWallPostDone(ResponseStatus.ERROR.ToString());
			return;
		}

		wMessage = message;
		wUrlLink = urlLink;
		wPhotoLink = photoLink;

		if (!IsLogged()) {
			onLoginDone += ReloginWallSelf;
			Login (false);
		} else {
			methodExecTime = Time.realtimeSinceStartup;
			wallPostStart = true;
			vksdk.CallStatic("WallPost", message, urlLink, photoLink);
		}
	}

	/// <summary>
	/// Unlike the three-argument overload, this one has no network check and doesn't set
	/// methodExecTime or wallPostStart.
	/// </summary>
	public static void WallPost(string message, string urlLink, string userId, string photoLink)
	{
		Debug.Log("WallPost    message: " + message);
		Debug.Log("WallPost    urlLink: " + urlLink);
		Debug.Log("WallPost    userId: " + userId);
		Debug.Log("WallPost    photoLink: " + photoLink);

		wMessage = message;
		wUrlLink = urlLink;
		wUserId = userId;
		wPhotoLink = photoLink;

		if (!IsLogged()) {
			onLoginDone += ReloginWallUser;
			Login (false);
		} else {
			vksdk.CallStatic("WallPost", message, urlLink, userId, photoLink);
		}
	}

	/// <summary>
	/// Unsubscribes first, so each relogin triggers at most one retry. On a login ERROR the post is
	/// reported as failed rather than retried.
	/// </summary>
	static void ReloginWallSelf(ResponseStatus resStatus)
	{
		onLoginDone -= ReloginWallSelf;
		if (resStatus == ResponseStatus.ERROR) {
			if (onWallPostDone != null)
				onWallPostDone(ResponseStatus.ERROR.ToString());
			return;
		}
		WallPost(wMessage, wUrlLink, wPhotoLink);
		Debug.Log("Relogin self wall done");
	}

	static void ReloginWallUser(ResponseStatus resStatus)
	{
		onLoginDone -= ReloginWallUser;
		if (resStatus == ResponseStatus.ERROR) {
			if (onWallPostDone != null)
				onWallPostDone(ResponseStatus.ERROR.ToString());
			return;
		}
		WallPost(wMessage, wUrlLink, wUserId, wPhotoLink);
		Debug.Log("Relogin user wall done");
	}

	/// <summary>
	/// The reply is passed to onWallPostDone unchanged, error or not. The error check only logs.
	/// </summary>
	public void WallPostDone(string response)
	{
		wallPostStart = false;
		Debug.Log("Wall response: " + response);
		if (response.Contains(ResponseStatus.ERROR.ToString()) || response.Contains("Access denied")) {
			Debug.Log("Error wall posting");
		}

		if (onWallPostDone != null)
			onWallPostDone(response);
	}

	#endregion

	#region NOTIFICATION

	static string nUserId = string.Empty;
	static string nMessage = string.Empty;
	static string nRequestType = String.Empty;
	static string nName = String.Empty;

	/// <summary>
	/// The limit check uses &gt;. With a limit of 5, a count of 5 still sends and becomes 6, and
	/// the next call stops. A call that must log in first adds to the count twice, because the
	/// retry comes back into this method.
	/// </summary>
	public static void SendAppNotification(string message, string user_id, string requestType, string name)
	{
		if (UserData.instance.sendRequestCount > Controls.instance.sendRequestLimit) {
			Debug.Log("YOU EXCEEDED REQUEST DAILY LIMIT");
			return;
		}

		if (!Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable()) {
			Debug.Log("INTERNET NOT AVAILABLE!");
			if (onNotificationDone != null)
				onNotificationDone(ResponseStatus.ERROR.ToString());
			return;
		}

		UserData.instance.sendRequestCount++;

		nUserId = user_id;
		nMessage = message;
		nRequestType = requestType;
		nName = name;

		if (!IsLogged()) {
			onLoginDone += ReloginNotification;
			Login (false);
		} else {
			methodExecTime = Time.realtimeSinceStartup;
			sendAppStart = true;
			vksdk.CallStatic("SendAppNotification", user_id, message, requestType, name);
		}
	}

	/// <summary>
	/// Ignores resStatus, so the notification is sent again even after a failed login.
	/// </summary>
	static void ReloginNotification(ResponseStatus resStatus)
	{
		onLoginDone -= ReloginNotification;
		SendAppNotification(nMessage, nUserId, nRequestType, nName);
		Debug.Log("Relogin notification done");
	}

	public void NotificationDone(string response)
	{
		sendAppStart = false;
		Debug.Log(string.Format("NotificationDone: {0}", response));
		if (response.Contains(ResponseStatus.ERROR.ToString()) || response.Contains("Access denied")) {
			Debug.Log("Error notification");
		} else if (response.Contains("revoke access")) {
			// A "revoke access" reply triggers Login(true) with the retry handler, which sends the
			// saved notification again after login.
			ReloginAlert(isShow => 
				{
					if (isShow) {
						onLoginDone += ReloginNotification;
						Login (true);
					}
				});
		}
		if (onNotificationDone != null)
			onNotificationDone(response);
	}

	#endregion

	/// <summary>
	/// Gets the friends list.
	/// </summary>
	/// <param name="extended">If set to <c>true</c> extended.</param>
	public static void GetFriendsList(
		string requestType = RequestType.INVITE,
		bool forced = false,
		int count = GET_FRIENDS_LIMIT, 
		int offset = 0, 
		int extended = 1,
		string fields = GET_FRIENDS_FIELDS)
	{
		// The caller's arguments are saved first, for ReloginGetFriendsList.
		gCount = count;
		gOffset = offset;
		gRequestType = requestType;

		reqType = requestType;

		// forced empties only the cache for the requested type, so that type is fetched again.
		if (forced) {
			if (requestType == RequestType.INVITE) {
				inviteFriends.Clear ();
			} else {
				requestFriends.Clear ();
			}
		}

		// The invite cache answers any type other than REQUEST, and the request cache any type
		// other than INVITE. For example, "invite" with cached invite friends returns at once.
		if (inviteFriends.Count > 0 && requestType != RequestType.REQUEST) {
			if (onGetFriendsListDone != null)
			{
				reqType = RequestType.INVITE;
				onGetFriendsListDone(inviteFriends);
			}
			return;
		}
		if (requestFriends.Count > 0 && requestType != RequestType.INVITE) {
			if (onGetFriendsListDone != null)
			{
				reqType = RequestType.REQUEST;
				onGetFriendsListDone(requestFriends);
			}
			return;
		}

		if (!isLogin) {
			onLoginDone += ReloginGetFriendsList;
			Login (false);
		} else {
			Debug.Log("CAll GET_FRIENDS_LIST requestType: " + requestType);
			vksdk.CallStatic("GetFriendsList", extended, count, offset, requestType, fields);
		}
	}

	/// <summary>
	/// Handles one page. The first page (currentOffset 0) clears the target cache.
	/// </summary>
	public void GetFriendsListDone(string response)
	{
		Debug.Log("Friends list response = " + response);
		if (currentOffset == 0 && reqType == RequestType.INVITE) {
			inviteFriends.Clear ();
		} else if (currentOffset == 0) {
			requestFriends.Clear ();
		}

		if (response.Contains(ResponseStatus.ERROR.ToString())) {
			Debug.Log("Error get friends list");
			// An error ends paging, so the next request starts from offset 0.
			remains = 0;
			currentOffset = 0;
		} else {
			JToken token = JToken.Parse(response);
			int friends_count = (int)token ["response"] ["count"];
			JArray items = (JArray)token ["response"] ["items"];
			Debug.Log("FriendList request count = " + friends_count);
			if (friends_count == 0) {
				Debug.Log("Friends not exists");
				if (onGetFriendsListDone != null)
					onGetFriendsListDone(new List<JToken>());
				return;
			}
				
			// remains is set to the total only on the first page, while it is still 0 or below.
			if (remains <= 0) {
				remains = friends_count;
			}

			foreach (JToken friend in items) {
				// Deactivated accounts are left out of the cache.
				if (friend["deactivated"] != null)
					continue;
				if (reqType == RequestType.INVITE) {
					inviteFriends.Add(friend);
				} else {
					requestFriends.Add(friend);
				}
			}

			// If every friend on the page was deactivated, the current type's cache is still
			// empty. An empty list is reported and paging stops.
			if (CheckForNotExistFriends (RequestType.INVITE, inviteFriends.Count)) {
				return;
			}
			if (CheckForNotExistFriends (RequestType.REQUEST, requestFriends.Count)) {
				return;
			}

			Debug.Log ("remains: " + remains + "   GET_FRIENDS_LIMIT: " + GET_FRIENDS_LIMIT);
			// On the last page, currentOffset is reset and GetFriendsList is called. It finds the
			// cache filled, so it reports the whole list through onGetFriendsListDone.
			if (remains <= GET_FRIENDS_LIMIT) {
				currentOffset = 0;
				GetFriendsList (reqType, false, GET_FRIENDS_LIMIT, currentOffset, 1, GET_FRIENDS_FIELDS);
			} 
			remains -= GET_FRIENDS_LIMIT;
			Debug.Log ("Remains request = " + remains);

			// Trace with 2500 friends. After page 1, remains is 1500 and the offset is 1000. After
			// page 2, remains is 500 and the offset is 2000. Page 3 delivers the list, and remains
			// drops to -500, which the next first page replaces with a new total.
			if (remains > 0) {
				Debug.Log ("Repeat request with offset arg");
				currentOffset = friends_count - remains;
				vksdk.CallStatic("GetFriendsList", 1, GET_FRIENDS_LIMIT, currentOffset, reqType, GET_FRIENDS_FIELDS);
			}
		}
	}

	/// <summary>
	/// Returns true and reports an empty list only when req is the type being fetched and its cache
	/// is empty.
	/// </summary>
	bool CheckForNotExistFriends(string req, int count)
	{
		if (reqType == req && count == 0) {
			Debug.LogWarning ("##### " + req + " friends not exists");
			if (onGetFriendsListDone != null)
				onGetFriendsListDone(new List<JToken>());
			return true;
		}
		return false;
	}

	/// <summary>
	/// Repeats the saved request whatever the login result, with extended as 1 and the default
	/// fields.
	/// </summary>
	static void ReloginGetFriendsList(ResponseStatus resStatus)
	{
		onLoginDone -= ReloginGetFriendsList;
		GetFriendsList (gRequestType, false, gCount, gOffset, 1, GET_FRIENDS_FIELDS);
	}

	#region GET ME

	/// <summary>
	/// Gets the me.
	/// </summary>
	public static void GetMe()
	{
		// Returns the profile cached by the last OnGetMeDone rather than asking Java again. me is
		// assigned only there.
		Main.instance.saveBlock = true;
		onGetMeDone (me.Contains(ResponseStatus.ERROR.ToString()) ? null : me);
	}

	/// <summary>
	/// Gets called when get me done.
	/// </summary>
	/// <param name="response">Response.</param>
	public void OnGetMeDone(string response)
	{
		Debug.Log("OnGetMeDone");
		Debug.Log("response: " + response);
		if (!response.Contains(ResponseStatus.ERROR.ToString()))
		{
			me = JToken.Parse(response);
			// The user id is read from the first element of the "response" array.
			id = me ["response"] [0] ["id"].ToString();
			Debug.Log("id: " + id);
			if (loginCallback != null) {
				// A different account than the saved, nonzero settings id clears friends and
				// resets lastTale before the callback runs.
				if (SettingsManager.GetId () != "0" && id != SettingsManager.GetId ()) {
					FriendsManager.Clear ();
					UserData.instance.lastTale = 0;
				}
				loginCallback ();
				loginCallback = null;
			}

			// Raising READY here is what fires the pending Relogin handlers.
			if (onLoginDone != null)
				onLoginDone(ResponseStatus.READY);
		} else {
			PlayerPrefs.SetString("INIT_VK", "FALSE");

			if (onLoginDone != null)
				onLoginDone(ResponseStatus.ERROR);
		}
	}

	#endregion

	/// <summary>
	/// Deletes the app requests.
	/// </summary>
	public static void DeleteAppRequests()
	{
		vksdk.CallStatic("DeleteAppRequests");
	}

	public static void FirstRun()
	{
		// Sends the app id field and client secret to Java, then saves user data.
		vksdk.CallStatic("FirstRun", appID, clientSecret);
		UserData.instance.Save(false);
	}

	public static void GroupJoin(string groupID, string notSure = "0")
	{
		vksdk.CallStatic("GroupJoin", groupID, notSure);
	}

	public void GroupJoinDone(string response)
	{
		Debug.Log("GroupJoinDone: " + response);
		// On an error the join is only logged; onGroupJoinDone is not called.
		if (response.Contains(ResponseStatus.ERROR.ToString()))
		{
			Debug.Log("Can't join to group");
		} else {
			if (onGroupJoinDone != null)
				onGroupJoinDone(response);
		}
	}

	/// <summary>
	/// Called from Java. Only "TRUE" or "FALSE" change the INIT_VK pref that Login reads, but
	/// PlayerPrefs are saved for any value.
	/// </summary>
	public void SetIsInitVK(string value)
	{
		if (value == "TRUE") {
			PlayerPrefs.SetString("INIT_VK", "TRUE");
		} else if (value == "FALSE") {
			PlayerPrefs.SetString("INIT_VK", "FALSE");
		}
		Debug.Log("SET INIT_VK DONE");
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Same pattern for the GLOBAL_STOP pref that Login reads.
	/// </summary>
	public void SetGlobalStop(string value)
	{
		if (value == "TRUE") {
			PlayerPrefs.SetString("GLOBAL_STOP", "TRUE");
		} else if (value == "FALSE") {
			PlayerPrefs.SetString("GLOBAL_STOP", "FALSE");
		}
		Debug.Log("SET GLOBAL_STOP DONE");
		PlayerPrefs.Save();
	}

	void Update()
	{
	}

	/// <summary>
	/// A reply counts as success unless it contains "ERROR" or "Access denied".
	/// </summary>
	public static bool Success(string response)
	{
		if (response.Contains(ResponseStatus.ERROR.ToString()) || response.Contains("Access denied")) {
			return false;
		} else {
			return true;
		}
	}

	public static bool ConsumePurchaseToVk(int apiVersion, string purchaseToken)
	{
		var result = false;
		result = vksdk.CallStatic<bool> ("ConsumePurchaseToVk", apiVersion, purchaseToken);
		return result;
	}

	public static void CallVKRequest(string requestName, params string[] param)
	{
		// "VKRequestDone" tells Java which method of the VKSDK object should receive the reply.
		vksdk.CallStatic("CallVKRequest", requestName, "VKRequestDone", param);
	}

	public void VKRequestDone(string response)
	{
		Debug.Log("VK REQUEST DONE! Response: " + response);
		if (onRequestDone != null)
			onRequestDone(response);
	}
}
