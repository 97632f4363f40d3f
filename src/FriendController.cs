/*
 * Renders one friend entry in a scrolling list: InfiniteItemBehavior calls Load with a FriendData
 * object to fill name, online state, level, stars and avatar. The gift button either hands the
 * friend's social id to the FriendsWindowController callback or, once the daily request limit is
 * reached, disables every gift button and shows an alert.
 */
using TALTETRA;
using UnityEngine;
using System;

public class FriendController : MonoBehaviour {
	[SerializeField] protected UILabel nameLabel;
	[SerializeField] protected UITexture avatarIcon;
	[SerializeField] protected UILabel levelLabel;
	[SerializeField] protected UILabel starLabel;
	[SerializeField] protected UIButton giftButton;
	[SerializeField] protected UILabel onlineLabel;

	private FriendData friendData;
    private GameObject[] friendGiftButtons;

	private void Awake () {
		// Registers Load as the loader InfiniteItemBehavior invokes with this row's data.
		this.GetComponent<InfiniteItemBehavior>().loadProcess = Load;
		avatarIcon.gameObject.GetComponent<DownloadTexture>().gameObject.SetActive(false);
	}

	private void Start () {
		UIEventListener.Get(giftButton.gameObject).onClick += onButtonClick;
	}

	/*
	 * Set's data
	 * @param data FriendData 
	 * @return void
	*/
	public void Load (object data) {
		// The as cast yields null for any other type, and the calls below would then throw.
		friendData = data as FriendData;
		
		SetName(friendData.FirstName);
		SetOnline(friendData.IsOnline);
		SetLevel(friendData.Level);
		SetTotalStars(friendData.SumStars);
		SetAvatar(friendData.AvatarUrl);
	}

	private void onButtonClick (GameObject btn) {
		// At or above the limit, every object tagged FriendGiftButton is disabled, not just this
		// one.
		if (UserData.instance.sendRequestCount >= Controls.instance.sendRequestLimit) {
			Debug.Log("YOU EXCEEDED REQUEST DAILY LIMIT");

            friendGiftButtons = GameObject.FindGameObjectsWithTag("FriendGiftButton");
            foreach (GameObject item in friendGiftButtons) {
                NguiHelper.setButtonEnabled(item.GetComponent<UIButton>(), false);
            }

			WindowsManager.instance.ShowAlert(LocaleManager.instance.GetItem("daily-virality-limited-title"),
			                                  LocaleManager.instance.GetItem("daily-virality-limited-desc"), false, null);
			return;
		}

        // Only the first FriendsWindowController found is used, and nothing happens when it has no
        // callback.
        FriendsWindowController controller = UnityEngine.Object.FindObjectOfType<FriendsWindowController>();
		if (controller.onClickCallback != null) {
			controller.onClickCallback(friendData.SocialId, controller);
		}
	}

	/**
	 * Set's name
	 * @param name Name
	 * @return void
	*/
	public void SetName (string name) {
		nameLabel.text = name;

		// A printed width under 7 is treated as an empty name.
		if (nameLabel.width < 7) {
			nameLabel.text = LocaleManager.instance.GetItem ("label_your_friend");
		}
	}

	/**
	 * Set's User is online
	 * @param online bool
	 * @return void
	*/
	public void SetOnline (bool online) {
		string onlineText = online ? LocaleManager.instance.GetItem ("is_online") : LocaleManager.instance.GetItem ("is_offline");
		// Green for online, red for offline.
		Color color = online ? new Color (0.0f, 1.0f, 0.0f) : new Color (1.0f, 0.0f, 0.0f);

		onlineLabel.text = onlineText;
		onlineLabel.color = color;
	}

	/**
	 * Set's level
	 * @param level Level
	 * @return void
	*/
	public void SetLevel (int level) {
		levelLabel.text = level.ToString();
	}

	/**
	 * Set's total star
	 * @param totalStars TotalStars
	 * @return void
	*/
	public void SetTotalStars (int totalStars) {
		starLabel.text = totalStars.ToString();
	}

	/**
	 * Set's avatar
	 * @param avatarUrl AvatarUrl
	 * @return void
	*/
	public void SetAvatar (string avatarUrl) {
		// Deactivates the DownloadTexture object, sets its url, then reactivates it, so the
		// component comes back enabled with the new url.
		avatarIcon.gameObject.GetComponent<DownloadTexture>().gameObject.SetActive(false);
		avatarIcon.gameObject.GetComponent<DownloadTexture>().url = avatarUrl;
		avatarIcon.gameObject.GetComponent<DownloadTexture>().gameObject.SetActive(true);
	}
}
