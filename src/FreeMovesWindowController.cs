/*
 * After a lost level, offers extra turns or a bomb-related boost in exchange for inviting one
 * friend. The ask button fetches invitable friends and picks one at random who was not asked
 * within the virality lifetime. If no such friend is left, it falls back once to the full friend
 * list, then shows an error. A successful response applies the boost and resumes play, or runs the
 * stored action. A failed response marks that friend and tries another one.
 */
using UnityEngine;
using System.Collections.Generic;
using ZalmeNex;
using Newtonsoft.Json.Linq;   

public class FreeMovesWindowController : WindowController 
{
	/// <summary>
	/// Number of boosts applied after a successful invite; the same number is shown in the turns
	/// description.
	/// </summary>
	const int AFTER_INVITE_BOOSTS_COUNT = 3;

	[SerializeField]
	UILabel titleLabel;

	[SerializeField]
	UILabel textLabel;

	[SerializeField]
	GameObject cancelButton;

	[SerializeField]
	GameObject askButton;

	[SerializeField]
	DownloadTexture avatar;

	LevelData _levelData;
	BoostLibItem _boostItem;
	bool _isTurn;
	System.Action _action;
	ViralityLibItem _virLibItem;
	/// <summary>
	/// Set when the full-friend-list fallback has started, so the next call to GetFriends ends with
	/// an error instead of fetching again.
	/// </summary>
	bool _isGetFriends;
    /// <summary>
    /// True while picking from the invite list; the fallback sets it to false. On the "ok"
    /// platform, false makes the send use Notification instead of Invite.
    /// </summary>
    bool _inviteFriend;
	string[] _pids = new string[]{};
	List<JToken> _friends = new List<JToken>();

	protected override void Start()
	{
		// LoadMarketItem and the labels read _isTurn and _levelData, so Load has to run before
		// Start.
		isCenter = true;

		LoadMarketItem();
		_virLibItem = ViralityLibrary.instance.GetByType(7);
		base.Start();

		if (_isTurn)
		{
			titleLabel.text = LocaleManager.instance.GetItem("windows.addTurns.title");
			textLabel.text = LocaleManager.instance.GetItem("windows.addTurns.description", "{n}", AFTER_INVITE_BOOSTS_COUNT);
		}
		else
		{
			titleLabel.text = LocaleManager.instance.GetItem("window-additional-timer-bomb-title");
			textLabel.text = LocaleManager.instance.GetItem("window-free-timer-bomb");
		}

		UIEventListener.Get(cancelButton).onClick += (GameObject) => {
			Close(false);
			WindowsManager.instance.ShowLevelFail(_levelData);
		};

		UIEventListener.Get(askButton).onClick += (GameObject) => {
			// At or over the daily request limit, only an alert is shown.
			if (UserData.instance.sendRequestCount >= Controls.instance.sendRequestLimit) {
				WindowsManager.instance.ShowAlert(LocaleManager.instance.GetItem("daily-virality-limited-title"), LocaleManager.instance.GetItem("daily-virality-limited-desc"), false);
			} else {
				WindowsManager.instance.ShowLoading();
				_isGetFriends = false;
				_inviteFriend = true;
				PlatformCurrent.GetFriendsInvite(FriendsInvite);
			}

		};
	}

	/// <summary>
	/// Picks a random friend, removes them from the pool and sends if they were not asked recently;
	/// otherwise it recurses on the smaller pool, so n friends allow at most n picks. Ids come from
	/// "uid" on "ok" and from "id" elsewhere. On PlatformFB the recent-request check uses the full
	/// name instead of the id.
	/// </summary>
	private void FriendsInvite(List<JToken> friends)
	{
		_friends = friends;

		if (_friends.Count > 0) {
			int index = Random.Range (0, _friends.Count);
			string pid;
			if (SettingsManager.IsPlatform ("ok")) {
				pid = (string)friends [index] ["uid"];
			} else {
				pid = (string)friends [index] ["id"];
			}
			string name = (string)friends [index] ["first_name"] + " " + (string)friends [index] ["last_name"];
			_friends.RemoveAt (index);
			if ((SettingsManager.IsPlatform (PlatformFB.name) && !IsNotificationFriend (name))
				|| (!SettingsManager.IsPlatform (PlatformFB.name) && !IsNotificationFriend (pid))) {
				_pids = new string[]{ pid };
				if (SettingsManager.IsPlatform ("ok") && !_inviteFriend) {
					PlatformCurrent.Notification (_virLibItem.wallMessage, _pids, CallBackFriendInvite);
				} else {
					PlatformCurrent.Invite (_virLibItem.wallMessage, _pids, CallBackFriendInvite);
				}

			} else if (_friends.Count > 0) {
				FriendsInvite (_friends);
			} else {
                _inviteFriend = false;
				GetFriends ();
			}
		} else {
            _inviteFriend = false;
			GetFriends ();
		}
	}

	/// <summary>
	/// The first call fetches all friends into FriendsInvite. A second call means both lists ran
	/// out, so loading is hidden and an error alert is shown.
	/// </summary>
	private void GetFriends()
	{
		if (!_isGetFriends) {
			_isGetFriends = true;
			PlatformCurrent.GetFriends (FriendsInvite);
		} else {
			WindowsManager.instance.HideLoading (true);
			WindowsManager.instance.ShowAlert (LocaleManager.instance.GetItem("window-error-title"), LocaleManager.instance.GetItem("free-moves-not-friends-desc"), false);
		}
	}

	/// <summary>
	/// True when the stored timestamp is within viralityLifetime of now. For example, a lifetime of
	/// 100 and a stored time 40 ago returns true; 150 ago returns false.
	/// </summary>
	private bool IsNotificationFriend(string friendId)
	{
		if (UserData.instance.friendsRequestLife.ContainsKey (friendId)) {
			int time = System.Convert.ToInt32 (UserData.instance.friendsRequestLife [friendId]);
				if (PFExtension.GetTimestamp () - time <= Controls.instance.viralityLifetime) {
					return true;
				}
		}		
		return false;
	}

	/// <summary>
	/// Only the first response is read. Success closes the window and records the friend. It then
	/// applies the boost and resumes play in turn mode, or calls _action otherwise, and logs the
	/// transaction. Fail records the friend and retries with the remaining pool. Any other state,
	/// or an empty list, only hides loading.
	/// </summary>
	private void CallBackFriendInvite(List<SocialResponse> socialResponse)
	{	
		if (socialResponse.Count > 0) {
			var response = socialResponse[0];
			switch (response.state) {
			case SocialResponseState.Success:				
				WindowsManager.instance.HideLoading (true);
				Close ();
				LevelScene.levelData.boostAsked = true;

				UserData.instance.AddFriendsRequestLife(response.friendId);

				if (_isTurn) {
					_levelData.ApplyRestrictionBoost(_boostItem, AFTER_INVITE_BOOSTS_COUNT);
					PlayPanel.instance.isPrimaryPlayLoop = false;
					PlayPanel.instance.ResumeGame ();
				} else {
					_action();
				}

				LogTable.AddTransactionVirality (_virLibItem.id, false, UserData.instance.socialID, _pids [0]);

				break;
			case SocialResponseState.Fail:
				UserData.instance.AddFriendsRequestLife(response.friendId);

				FriendsInvite(_friends);

				break;
			default:
				WindowsManager.instance.HideLoading (true);
				break;
			}
		} else {
			WindowsManager.instance.HideLoading (true);
		}
		socialResponse.Clear ();
	}

	public void Load(LevelData levelData, bool isTurn, System.Action action)
	{
		_levelData = levelData;
		Open();

		_isTurn = isTurn;
		_action = action;
	}

	/// <summary>
	/// Takes the first boost that matches. In turn mode that is extra turns after a loss on
	/// turn-restricted levels, or a timer skip on other levels. Otherwise it is the bomb boost. If
	/// nothing matches, _boostItem stays null.
	/// </summary>
	private void LoadMarketItem ()
	{
		foreach(var boost in BoostLibrary.instance.items)
		{
			if(_isTurn)
			{
				if (_levelData.levelLib.restriction.isTurnType ? boost.isAdditionalTurnsAfterLose : boost.isTimerSkip)
				{
					_boostItem = boost;
					break;
				}
			}
			else
			{
				if (boost.isAddTurnAfterLoseBomb)
				{
					_boostItem = boost;
					break;
				}
			}
		}
	}
}
