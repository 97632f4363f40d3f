/*
 * Fills one row of a champion list with a user's name, avatar, points and cup sprite. Pressing its
 * send-life button, while the request count is within the limit and the row is not the player's
 * own, sends a life request and opens a confirmation window. SetUserId should run before SetName,
 * because the fallback name depends on user_id.
 */
using UnityEngine;
using System;
using TALTETRA;

public class ChampionPanelItemController : MonoBehaviour {
	[SerializeField] private UILabel userName;
	[SerializeField] private DownloadTexTop userPhoto;
	[SerializeField] private UILabel points;
	[SerializeField] private UISprite cup;
	[SerializeField] private UIWidget userTexture;
	[SerializeField] private GameObject sendLifeBtn;
	[SerializeField] private string user_id = string.Empty;

	void Start () {
		UIEventListener.Get (sendLifeBtn).onPress += OnSendLife;
	}

	private void OnSendLife (GameObject btn, bool isPressed) {
		// Acts on press-down only, and a count equal to the limit still passes.
		if (isPressed && UserData.instance.sendRequestCount <= Controls.instance.sendRequestLimit) {
			if (user_id != "self") {
				TALTETRA.RequestVirality.GiveLife (user_id, null);

				ViralityLibItem viralityLibItem = ViralityLibrary.instance.GetByType (2);
				Action confirm = () => {
					WindowsManager.instance.ShowLoading();
					Debug.Log("Send life to user");
				};
				// The confirmation text is the localized request-confirm template with {text}
				// replaced by the wall message of virality library entry type 2.
				string message = LocaleManager.instance.GetItem("request-confirm").Replace("{text}", viralityLibItem.wallMessage);
				WindowsManager.instance.ShowConfirm("Title", message, confirm, null, "Confirm");
			}
		}
	}

	public void OnNotificationDone (string response) {
		WindowsManager.instance.HideLoading(true);
	}

	public void SetUserId (string userId) {
		user_id = userId;
	}
	
	public void SetName (string userName) {
		this.userName.text = userName;

		// A printed width under 7 is taken as an empty name; the replacement depends on whether
		// the row is marked "self".
		if (this.userName.width < 7) {
			if(user_id == "self"){
				this.userName.text = LocaleManager.instance.GetItem ("label_you");
			}else{
				this.userName.text = LocaleManager.instance.GetItem ("label_your_friend");
			}
		}
	}
	
	public void SetAvatar (string avatarUrl) {
		userPhoto.url = avatarUrl;
	}
	
	public void SetPoints (int userPoints) {
		points.text = userPoints.ToString();
	}
	
	public void SetCup (string spriteName) {
		cup.spriteName = spriteName;
	}
}
