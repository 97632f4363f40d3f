/*
 * Lets the player join two community groups on the current platform or, once joined, open their
 * pages. Membership is checked on Start and again whenever the app resumes from pause. Each check
 * sets its button's label and "Tick" child. The tick also decides what a click does: without it
 * the click asks the platform to join, with it the click opens the group's URL.
 */
using UnityEngine; 

public class JoinGroupsController : WindowController
{ 
	[SerializeField]
    private GameObject _joinVkGroupBtn;

	[SerializeField]
	private GameObject _joinFairytaleGroupBtn;

	[SerializeField]
	private GameObject _closeBtn;

    [SerializeField]
    private SocialGroupId _socialGroupId;

    [SerializeField]
    private SocialGroupUrl _socialGroupUrl;

    /// <summary>
    /// Inspector-set group ids, one per button; the URL struct below pairs with it field by field.
    /// </summary>
    [System.Serializable]
    struct SocialGroupId
    {
        public string idGroupGameVk;
        public string idGroupGameFairytale;
    }
    [System.Serializable]
    struct SocialGroupUrl
    {
        public string urlGroupGameVk;
        public string urlGroupGameFairytale;
    }

    protected override void Start()
    {
        showHider = true;

		base.Start();

		UIEventListener.Get(_joinVkGroupBtn).onClick += OnJoinVkGroup;
		UIEventListener.Get(_joinFairytaleGroupBtn).onClick += OnJoinFairytaleGroup;
		// Closes on press-down.
		UIEventListener.Get(_closeBtn).onPress += OnClosed;

		IsMemberGroup ();

		Open();
    }

	void OnClosed (GameObject btn, bool isPressed)
	{
		if (isPressed)
		{
			Close();
		}
	}

	private void OnJoinVkGroup (GameObject btn)
	{
        JoinGoGroup(btn, _socialGroupId.idGroupGameVk, _socialGroupUrl.urlGroupGameVk);
	}

    private void OnJoinFairytaleGroup(GameObject btn)
	{
		JoinGoGroup(btn, _socialGroupId.idGroupGameFairytale, _socialGroupUrl.urlGroupGameFairytale);
	}

    /// <summary>
    /// The work is passed to NetworkChecker.CheckConnection as an action. Inside it, an inactive
    /// Tick means a join request, whose result sets the label to "go-group" or "join-group" and
    /// shows or hides the tick. An active Tick means the URL is opened.
    /// </summary>
    private void JoinGoGroup(GameObject btn, string idGroup, string urlGroup)
	{
        Debug.Log("JoinGoGroup");
        System.Action action = delegate
        {
            Debug.Log("JoinGoGroup 1");
            if (!btn.transform.Find("Tick").gameObject.activeInHierarchy)
            {
                Debug.Log("JoinGoGroup 2");
                PlatformCurrent.JoinGroup(idGroup, (join) =>
                {
                    Debug.Log("JoinGoGroup idGroup: " + idGroup);
                    btn.transform.Find("Label").GetComponent<UILabel>().text = LocaleManager.instance.GetItem(join ? "go-group" : "join-group");
                    CheckTick(btn, join);
                });
            }
            else
            {
                Debug.Log("JoinGoGroup urlGroup: " + urlGroup);
                Application.OpenURL(urlGroup);
            }
        };

        NetworkChecker.CheckConnection(action);
	}

	private void CheckTick(GameObject btn, bool check)
	{
		btn.transform.Find ("Tick").gameObject.SetActive (check);
	}

	/// <summary>
	/// Membership is checked again only on resume, not on pause.
	/// </summary>
	void OnApplicationPause (bool pause)
	{
		if(!pause)
		{
			IsMemberGroup ();
		}
	}

	/// <summary>
	/// Checks idGroupGameFairytale first and starts the idGroupGameVk check only inside that
	/// callback. The two checks run one after the other, and the Vk button updates only after the
	/// first callback returns.
	/// </summary>
	void IsMemberGroup()
	{
		System.Action groupVK = delegate ()
        {
			PlatformCurrent.IsMemberGroup(_socialGroupId.idGroupGameVk, SettingsManager.GetId(), (isMember) => 
			{
				var label = _joinVkGroupBtn.transform.Find("Label").GetComponent<UILabel>();
				label.text = LocaleManager.instance.GetItem(isMember ? "go-group" : "join-group");
				CheckTick (_joinVkGroupBtn, isMember);
			});
		};

		PlatformCurrent.IsMemberGroup(_socialGroupId.idGroupGameFairytale, SettingsManager.GetId(), (isMember) => 
		{
			var label = _joinFairytaleGroupBtn.transform.Find("Label").GetComponent<UILabel>();
			label.text = LocaleManager.instance.GetItem(isMember ? "go-group" : "join-group");
			CheckTick (_joinFairytaleGroupBtn, isMember);
			groupVK ();
		});
	}
}
