/*
 * A window that offers to invite one non-app friend and rewards a successful invite with the
 * weekly bonus. Start disables the invite button and asks the server for one NOT_APP_FRIEND pid.
 * OnFriendGet looks the friend up, shows name and avatar and enables the button, or closes the
 * window. A successful invite requests the bonus, whose drops are applied, logged and shown before
 * the map opens.
 */
using Newtonsoft.Json.Linq;
using TALTETRA;
using System;
using System.Collections.Generic;
using UnityEngine;

public class WeeklyInviteWindowController : WindowController
{
	[SerializeField]
	private UILabel description;

	[SerializeField]
	private UISprite icon;

	[SerializeField]
	private UILabel info;

	[SerializeField]
	private DownloadTexture friendAvatar;

	[SerializeField]
	private UILabel friendName;

	[SerializeField]
	private GameObject cancelButton;

	[SerializeField]
	private GameObject inviteButton;

	private Action inviteCallback;

	private BaseFriendData friend;

	protected override void Start()
	{
		base.Start();

		inviteButton.GetComponent<UIImageButton>().enabled = false;
		UIEventListener.Get(cancelButton).onClick += OnCancelButtonClick;
		UIEventListener.Get(inviteButton).onClick += OnInviteButtonClick;
		LoadFriend();
	}

	public void Load(Action inviteCallback)
	{
		this.inviteCallback = inviteCallback;
	}

	private void OnCancelButtonClick(GameObject btn)
	{
		Close(false);
	}

	private void LoadFriend() {
		RequestVirality.GetFilter(FilterType.NOT_APP_FRIEND, 1, OnFriendGet);
	}

	/// <summary>
	/// An ERROR status leaves the window open with the invite button still disabled. Only the first
	/// pid of the comma-separated list is used.
	/// </summary>
	private void OnFriendGet(Request.ResponseStatus status, string response) {
		if (status == Request.ResponseStatus.ERROR) {
			return;
		}

		JToken data = JToken.Parse(response)["response"]["data"];

		if(data["pids"] == null) {
			Close(false);
			return;
		}

		string[] pids = data["pids"].ToString().Split(',');

		friend = FriendsManager.GetBySocialId(pids[0]);
		if (friend == null) {
			Close(false);
			return;
		}
		inviteButton.GetComponent<UIImageButton>().enabled = true;
		ShowFriendInfo();
	}

	private void ShowFriendInfo() {
		friendName.text = friend.FirstName + " " + friend.LastName;
		friendAvatar.url = friend.AvatarUrl;
		friendAvatar.enabled = true;
	}

	/// <summary>
	/// The transaction is logged right after the invite call, before any response arrives. Each
	/// Success response sends its own weekly bonus request; any other state shows the internet
	/// error alert.
	/// </summary>
	private void OnInviteButtonClick(GameObject btn) {
		string[] ids = new string[1];
		ids.SetValue(friend.SocialId, 0);
        var viralityLibraryInfo = ViralityLibrary.instance.GetByType(ViralityLibType.WEEK_INVITE);
		PlatformCurrent.Invite(viralityLibraryInfo.wallMessage, ids, delegate(List<SocialResponse> socialResponse)
		{
			foreach (SocialResponse current in socialResponse)
			{
				if (current.state == SocialResponseState.Success)
				{
					TALTETRA.RequestMarket.WeeklyBonus(OnWeeklyBonusGet);
				}
				else
				{
					WindowsManager.instance.ShowAlert(LocaleManager.instance.GetItem("window-error-internet-alert-title"), LocaleManager.instance.GetItem("window-error-internet-alert"), false, null);
				}
			}
		});
        LogTable.AddTransactionVirality(viralityLibraryInfo.id, true, friend.SocialId, UserData.instance.socialID, "send");
	}

	/// <summary>
	/// Only the first entry of data.drops is applied; boost items and the second currency are
	/// logged separately. A response carrying an error closes the window and opens the map with no
	/// bonus, and a non-OK status does nothing.
	/// </summary>
	private void OnWeeklyBonusGet(TALTETRA.Request.ResponseStatus status, string response) {
		if (status == TALTETRA.Request.ResponseStatus.OK) {
			JToken responseToken = JToken.Parse(response)["response"];
			if (responseToken["error"] == null) {
				JToken dropsToken = responseToken["data"]["drops"][0];
				Drops drops = new Drops(dropsToken);
				UserData.instance.ApplyDrops(drops);
				foreach (BoostDropItem item in drops.GetBoostItems()) {
					LogTable.AddTransactionGifts(LogTable.TransactionType.ALCHEMY, item.libItem, 0);
				}

				if (drops.GetCurrency2Count() > 0) {
					LogTable.AddTransactionGifts(LogTable.TransactionType.ALCHEMY, 0, drops.GetCurrency2Count());
				}

				Close(false);

				WindowsManager.instance.ShowBonusReceived(drops, SceneManager.instance.ShowMap);
			} else {
				Close(false);
                SceneManager.instance.ShowMap();
			}
		}
	}
}
