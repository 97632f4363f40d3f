/*
 * A settings panel of five on/off toggles bound to UserData notification flags: a master switch
 * and four categories. Each toggle acts on press-down, flips its flag, keeps the master
 * consistent, then redraws all five through UpdateTriger, which SetupTriger turns into sprite
 * names, an on/off label and mirrored positions. The OK button resumes PlayPanel when in a level
 * scene and closes the owning notification window.
 */
using UnityEngine;

public class NotificationPanel : MonoBehaviour
{
	[SerializeField]
	private UISprite mainTriger;
	[SerializeField]
	private UILabel mainTrigerLabel;
	[SerializeField]
	private UISprite mainBK;

	[SerializeField]
	private UISprite liveTriger;
	[SerializeField]
	private UILabel liveTrigerLabel;
	[SerializeField]
	private UISprite liveBK;

	[SerializeField]
	private UISprite newsTriger;
	[SerializeField]
	private UILabel newsTrigerLabel;
	[SerializeField]
	private UISprite newsBK;

	[SerializeField]
	private UISprite specialTriger;
	[SerializeField]
	private UILabel speciaTrigerLabel;
	[SerializeField]
	private UISprite specialBK;

	[SerializeField]
	private UISprite postsTriger;
	[SerializeField]
	private UILabel postsTrigerLabel;
	[SerializeField]
	private UISprite postsBK;

	[SerializeField]
	private GameObject okBtn;

	[SerializeField]
	private NotificationWindowController notification;

	private void Start()
	{
		UIEventListener.Get(mainTriger.gameObject).onPress += MainNotification;
		UIEventListener.Get(liveTriger.gameObject).onPress += LiveNotification;
		UIEventListener.Get(newsTriger.gameObject).onPress += NewsNotification;
		UIEventListener.Get(specialTriger.gameObject).onPress += SpecialNotification;
		UIEventListener.Get(postsTriger.gameObject).onPress += PostsNotification;
		UIEventListener.Get(okBtn).onPress += OK;

		UpdateTriger();
	}

	/// <summary>
	/// Redraws every toggle from UserData, so it is also called from outside when the panel becomes
	/// visible again after the flags may have changed.
	/// </summary>
	public void UpdateTriger()
	{
		SetupTriger(UserData.instance.mainNotification, mainTriger, mainBK, mainTrigerLabel);
		SetupTriger(UserData.instance.liveNotification, liveTriger, liveBK, liveTrigerLabel);
		SetupTriger(UserData.instance.newsNotification, newsTriger, newsBK, newsTrigerLabel);
		SetupTriger(UserData.instance.specialNotification, specialTriger, specialBK, speciaTrigerLabel);
		SetupTriger(UserData.instance.postsNotification, postsTriger, postsBK, postsTrigerLabel);
	}

	private void MainNotification(GameObject btn, bool onPress) 
	{
		// Press events fire on both down and up; returning on release makes each tap toggle once.
		if (!onPress)
		{
			return;
		}
        // The master switch forces all four categories to its new value, so turning it off clears
        // live, news, special and posts together.
        UserData.instance.mainNotification = !UserData.instance.mainNotification;
		UserData.instance.liveNotification = UserData.instance.mainNotification;
		UserData.instance.newsNotification = UserData.instance.mainNotification;
		UserData.instance.specialNotification = UserData.instance.mainNotification;
		UserData.instance.postsNotification = UserData.instance.mainNotification;

		UpdateTriger();
	}

	private void LiveNotification(GameObject btn, bool onPress) 
	{
		if (!onPress)
		{
			return;
		}
		UserData.instance.liveNotification = !UserData.instance.liveNotification;

		// Turning a category on also turns the master on; turning it off clears the master only
		// when all four categories are now off. The other three category handlers repeat this
		// rule.
		if (UserData.instance.liveNotification)
		{
			UserData.instance.mainNotification = true;
		}else if (!UserData.instance.liveNotification && !UserData.instance.newsNotification
			&& !UserData.instance.specialNotification && !UserData.instance.postsNotification)
		{
			UserData.instance.mainNotification = false;
		}
		UpdateTriger();
	}

	private void NewsNotification(GameObject btn, bool onPress) 
	{
		if (!onPress)
		{
			return;
		}
		UserData.instance.newsNotification = !UserData.instance.newsNotification;
		
		if (UserData.instance.newsNotification)
		{
			UserData.instance.mainNotification = true;
		}else if (!UserData.instance.liveNotification && !UserData.instance.newsNotification
			&& !UserData.instance.specialNotification && !UserData.instance.postsNotification)
		{
			UserData.instance.mainNotification = false;
		}
		UpdateTriger();
	}

	private void SpecialNotification(GameObject btn, bool onPress) 
	{
		if (!onPress)
		{
			return;
		}
		UserData.instance.specialNotification = !UserData.instance.specialNotification;

		if (UserData.instance.specialNotification)
		{
			UserData.instance.mainNotification = true;
		}else if (!UserData.instance.liveNotification && !UserData.instance.newsNotification
			&& !UserData.instance.specialNotification && !UserData.instance.postsNotification)
		{
			UserData.instance.mainNotification = false;
		}
		UpdateTriger();
	}

	private void PostsNotification(GameObject btn, bool onPress) 
	{
		if (!onPress)
		{
			return;
		}
		UserData.instance.postsNotification = !UserData.instance.postsNotification;
		
		if (UserData.instance.postsNotification)
		{
			UserData.instance.mainNotification = true;
		}else if (!UserData.instance.liveNotification && !UserData.instance.newsNotification
			&& !UserData.instance.specialNotification && !UserData.instance.postsNotification)
		{
			UserData.instance.mainNotification = false;
		}
		UpdateTriger();
	}
	
	private void SetupTriger(bool triger, UISprite trigerBtn, UISprite back, UILabel label)
	{
		// On and off use paired sprite names; when on, the knob sits at x 30 and the label at x
		// -15, and both mirror to the other side when off.
		string trigerBtnSprite = triger ? "btn01_01" : "btn01_02";
		string backBtnSprite = triger ? "btn02_01" : "btn02_02";
		string labelNotification = triger ? LocaleManager.instance.GetItem("on") : LocaleManager.instance.GetItem("off");
		Vector3 trigerBtnPosition = triger ? new Vector3(30, 0) : new Vector3(-30, 0);
		Vector3 labelPosition = triger ? new Vector3(-15, 0) : new Vector3(15, 0);

		trigerBtn.spriteName = trigerBtnSprite;
		back.spriteName = backBtnSprite;
		label.text = labelNotification;
		label.transform.localPosition = labelPosition;
		trigerBtn.transform.localPosition = trigerBtnPosition;
	}

	private void OK(GameObject btn, bool onPress)
	{
		if (!onPress)
		{
			return;
		}
        // PlayPanel is resumed only in a level scene; elsewhere the window just closes.
        if (SceneManager.instance.IsLevelScene())
        {
            PlayPanel.instance.Resume();
        }

        notification.Close();
	}
}
