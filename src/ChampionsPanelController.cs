/*
 * Builds a panel of ranked players with cup icons, plus a button that sends a life to each listed
 * player who is not the local user. Start first parks the panel far off-screen. It then starts a
 * coroutine that checks the button state right away, waits two frames, sizes the background and
 * moves the panel next to the parent's Background sprite. The send-all button is only switched on
 * if Load queued another player before Start ran.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChampionsPanelController : MonoBehaviour
{
	const int MAX_ITEMS_COUNT = 3;

	[SerializeField]
	GameObject item;

	[SerializeField]
	UIGrid grid;

	[SerializeField]
	UISprite back;

	[SerializeField]
	GameObject sendAllBtn;

	[SerializeField]
	UISprite sendAllBG;	

	[SerializeField]
	Transform btnPlace;

	/// <summary>
	/// IDs that Load added for players other than "self"; the send-all click walks this list.
	/// </summary>
	List<string> waitSendUserID = new List<string>();

	const string goldCupSprite = "ico_record_gold_80x80";
	const string silverCupSprite = "ico_record_silver_80x80";
	const string bronzeCupSprite = "ico_record_bronze_80x80";
	private bool isSendAllAvailable;

	void Awake ()
	{
		isSendAllAvailable = false;
	}

	void Start ()
	{
		transform.localPosition = new Vector3 (10000f, 10000f, 10000f);
		UIEventListener.Get(sendAllBtn).onClick += OnSendAllClick;
		sendAllBtn.SetActive (false);
		StartCoroutine (Resize ());
	}

	/// <summary>
	/// Writes the data into the template item's component, then clones the template into the grid,
	/// so the template is overwritten on every call. A currentNum of 0 gets gold, 1 gets silver,
	/// and any other value gets bronze.
	/// </summary>
	public void Load(int currentNum, string userID, bool isUserMobile, string userName, string avatarUrl, int points)
	{
		var tmpGrid = item.GetComponent<ChampionPanelItemController> ();
		tmpGrid.SetUserId (userID);
		tmpGrid.SetName(userName);
		tmpGrid.SetAvatar (avatarUrl);
		tmpGrid.SetPoints (points);
		if (currentNum == 0)
		{
			tmpGrid.SetCup(goldCupSprite);
		}
		else if (currentNum == 1)
		{			
			tmpGrid.SetCup(silverCupSprite);
		}
		else
		{
			tmpGrid.SetCup(bronzeCupSprite);
		}
		NGUITools.AddChild (grid.gameObject, item);

		// The last call decides isSendAllAvailable: a "self" entry clears it, and any other ID
		// sets it and is queued.
		if (userID != "self")
		{
			isSendAllAvailable = true;
			waitSendUserID.Add (userID);
		} else {
			isSendAllAvailable = false;
		}
	}

	IEnumerator Resize ()
	{
		if (isSendAllAvailable && !sendAllBtn.activeSelf) {
			sendAllBtn.SetActive (true);

		}

		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		FitBack ();
		SetPosition ();
	}

	private void FitBack()
	{
		if (sendAllBtn.activeSelf) {
			// The height is the button place's distance in the background's unscaled units plus
			// 90. For example, y = -180 with scale 1 gives 270. Without the button, the send-all
			// backdrop height is subtracted.
			back.height = (int)(Math.Abs(btnPlace.localPosition.y) / back.transform.localScale.y + 90);
		} else {
			back.height = (int)(Math.Abs(btnPlace.localPosition.y) / back.transform.localScale.y + 90) - sendAllBG.height;
		}
	}

	public void SetPosition()
	{
		// X is the parent Background's scaled width. Y shifts the panel by half the height
		// difference, using integer division: a background of 600 and a back of 270 gives -165.
		var background = transform.parent.Find("Background").gameObject;
		var bgSprite = background.GetComponent<UISprite> ();
		transform.localPosition = new Vector3(bgSprite.width * background.transform.localScale.x,
			-(bgSprite.height - back.height) / 2, 0);
	}

	private void OnSendAllClick(GameObject btn)
	{
		// Acts only while today's send count is below the limit. For each waiting ID it gives a
		// life, then shows a confirm whose {text} is filled with the wall message of virality type
		// 2. Confirming shows the loading overlay.
		if (UserData.instance.sendRequestCount < Controls.instance.sendRequestLimit) {
			if (waitSendUserID != null) {
				foreach (var ID in waitSendUserID) {
					TALTETRA.RequestVirality.GiveLife (ID, null);
					var virItem = ViralityLibrary.instance.GetByType (2);
					Action action = delegate {
						WindowsManager.instance.ShowLoading ();
					};
					string messageToSend = LocaleManager.instance.GetItem ("request-confirm");
					messageToSend = messageToSend.Replace ("{text}", virItem.wallMessage);
					WindowsManager.instance.ShowConfirm ("Title", messageToSend, action, null, "Confirm");
				}
			}
		}
	}

	/// <summary>
	/// Hides the loading overlay that the confirm action showed.
	/// </summary>
	public void OnNotificationDone(string response)
	{
		WindowsManager.instance.HideLoading (true);
	}
}
