/*
 * Shows one friend row with a checkbox in the friends tab window and keeps that window's selection
 * lists in step: on the all-friends tab a checked row adds its social id to onInviteIDs, on the
 * other tab to onAskIDs, and unchecking removes it. Load fills the row inside an Android JNI local
 * frame, logging which friend fields were null if anything throws, then sets the toggle from the
 * lists.
 */
using UnityEngine;

public class FriendPanel : MonoBehaviour {
	[SerializeField] public DownloadTexture avatar;
	[SerializeField] public UILabel firstName;
	[SerializeField] public UILabel lastName;
	[SerializeField] public UILabel levels;
	[SerializeField] public UILabel stars;
	[SerializeField] public UIToggle toggle;
	TabFriendsWindowController tabFriendsWinController;
	public BaseFriendData data;


	protected void Awake (){
		// The window controller is looked up once here and used by every later toggle handler.
		tabFriendsWinController = FindObjectOfType<TabFriendsWindowController> ();
		UIEventListener.Get(toggle.gameObject).onClick += OnCheckFieldClick;
	}

	public void Load (BaseFriendData friend) {
		
		
		AndroidJNI.AttachCurrentThread();
		AndroidJNI.PushLocalFrame(0);
		try {
			data = friend;
			avatar.enabled = false; // force refresh
			avatar.url = friend.AvatarUrl;
			avatar.enabled = true;
			firstName.text = friend.FirstName;
			lastName.text = friend.LastName;
			
			// If either name prints narrower than 7, both are replaced by one localized fallback.
			if (firstName.width < 7 || lastName.width < 7) {
				firstName.text = LocaleManager.instance.GetItem ("label_your_friend");
				lastName.text = string.Empty;
			}						
			if (levels != null) {
				// Level and stars come from FriendsManager's FriendData for this social id, not
				// from the passed friend.
				FriendData fd = FriendsManager.GetBySocialId (friend.SocialId) as FriendData;
				levels.text = fd.Level.ToString ();
			}					
			if (stars != null) {
				FriendData fd = FriendsManager.GetBySocialId (friend.SocialId) as FriendData;
				stars.text = fd.SumStars.ToString ();
			}
		}		
		catch (System.Exception ex){
			UnityEngine.Debug.LogError (ex.Message);
			UnityEngine.Debug.Log ("friend is null: " + (friend == null));
			UnityEngine.Debug.Log ("friend.AvatarUrl is null: " + (friend.AvatarUrl == null));
			UnityEngine.Debug.Log ("friend.FirstName is null: " + (friend.FirstName == null));
			UnityEngine.Debug.Log ("friend.LastName is null: " + (friend.LastName == null));
			UnityEngine.Debug.Log ("friend.SocialId is null: " + (friend.SocialId == null));
		}
		finally{
			// PopLocalFrame runs even after an exception, pairing the PushLocalFrame above.
			AndroidJNI.PopLocalFrame(System.IntPtr.Zero);
		}


		SetToogleOnLoad ();
	}

	private void OnCheckFieldClick (GameObject btn) {
		if (toggle.value) {
			if (tabFriendsWinController.isAllFriendTab && !tabFriendsWinController.onInviteIDs.Contains (data.SocialId)) {
				tabFriendsWinController.onInviteIDs.Add (data.SocialId);
				// With 0 the select-all state changes when the list reaches the friend count, e.g.
				// 20 of 20; after a removal, 1 checks against 19, the count just below full.
				TryChangeAllCheckState (tabFriendsWinController.onInviteIDs.Count, tabFriendsWinController.GetNonAppFriendsData ().Count, 0);
			} else {
				if (!tabFriendsWinController.isAllFriendTab && !tabFriendsWinController.onAskIDs.Contains (data.SocialId)) {
					tabFriendsWinController.onAskIDs.Add (data.SocialId);
					TryChangeAllCheckState (tabFriendsWinController.onAskIDs.Count, tabFriendsWinController.GetInAppFriendsData ().Count, 0);
				}
			}
		} else {
			if (tabFriendsWinController.isAllFriendTab) {
				tabFriendsWinController.onInviteIDs.Remove (data.SocialId);
				TryChangeAllCheckState (tabFriendsWinController.onInviteIDs.Count, tabFriendsWinController.GetNonAppFriendsData ().Count, 1);
			} else {
				tabFriendsWinController.onAskIDs.Remove (data.SocialId);
				TryChangeAllCheckState (tabFriendsWinController.onAskIDs.Count, tabFriendsWinController.GetInAppFriendsData ().Count, 1);
			}
		}
	}

	private void TryChangeAllCheckState (int colIDs, int friendsCol, int universal) {
		if (colIDs == (friendsCol - universal)) tabFriendsWinController.SetAllCheckStateSingle ();
	}

	/// <summary>
	/// Sets the toggle and list membership without calling TryChangeAllCheckState, unlike a click.
	/// </summary>
	public void SetCheckState (bool state) {
		toggle.value = state;
		if (state) {
			if (tabFriendsWinController.isAllFriendTab && !tabFriendsWinController.onInviteIDs.Contains (data.SocialId)) {
				tabFriendsWinController.onInviteIDs.Add (data.SocialId);
			} else if (!tabFriendsWinController.isAllFriendTab && !tabFriendsWinController.onAskIDs.Contains (data.SocialId)) {
				tabFriendsWinController.onAskIDs.Add (data.SocialId);
			}
		} else {
			if (tabFriendsWinController.isAllFriendTab) {
				tabFriendsWinController.onInviteIDs.Remove (data.SocialId);
			} else {
				tabFriendsWinController.onAskIDs.Remove (data.SocialId);
			}
		}
	}

	private void SetToogleOnLoad () {
		// Only clears toggles whose id is missing from the active tab's list; a listed id leaves
		// the toggle as it was.
		if (tabFriendsWinController.isAllFriendTab && !tabFriendsWinController.onInviteIDs.Contains (data.SocialId)) {
			toggle.value = false;
		} else if (!tabFriendsWinController.isAllFriendTab && !tabFriendsWinController.onAskIDs.Contains (data.SocialId)) {
			toggle.value = false;
		}
	}
}
