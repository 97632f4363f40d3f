/*
 * Handles the accept button on a message row. A click runs a connection check, then looks up the
 * row's virality item. If that item grants lives while the user's lives are full, a confirmation
 * comes first. ClickProcess applies the reward, accepts the request, lowers the message count,
 * slides the row off to x=-560 and destroys it once the slide ends. Update removes the row the
 * same way when its timer expires.
 */
using UnityEngine;
using TALTETRA;

public class acceptMessage : MonoBehaviour
{
	MessageUI presentWinController;
	MessageController presentController;
	float fadeTime = 0.15f;
	MessageUI messageUIScript;

	// Use this for initialization
	void Start ()
	{
		// These references come from the first matching objects found in the scene at Start.
		presentWinController = FindObjectOfType<MessageUI> ();
		presentController = FindObjectOfType<MessageController> ();
		messageUIScript = FindObjectOfType<MessageUI> ();
	}

	void OnClick()
	{
		NetworkChecker.CheckConnection(Accept, null);
	}

	void Accept()
	{
		ViralityLibItem influence  = ViralityLibrary.instance.GetItem (presentController.viralityID);
		System.Action viewInfluenceMessage = () => {
			ClickProcess();
		};
		if(influence.drops.GetLivesItem() != null && UserData.instance.life.isFull){
			WindowsManager.instance.ShowConfirm("Title", LocaleManager.instance.GetItem("gifts-lost-lives"), viewInfluenceMessage, null, "Confirm");
		}else{
			ClickProcess();
		}
	}

	void ClickProcess(){
		// Reaching the daily request limit disables every button tagged AcceptButtonsPR and shows
		// an alert. The code below still runs afterwards.
		if(UserData.instance.sendRequestCount >= Controls.instance.sendRequestLimit){
			GameObject[] butListOther = GameObject.FindGameObjectsWithTag("AcceptButtonsPR");
			foreach(GameObject button in butListOther){
				NguiHelper.setButtonEnabled(button.GetComponent<UIButton>(), false);
			}
			Debug.Log("YOU EXCEEDED REQUEST DAILY LIMIT");
			WindowsManager.instance.ShowAlert(LocaleManager.instance.GetItem("daily-virality-limited-title"), LocaleManager.instance.GetItem("daily-virality-limited-desc"), false, null);
		}
		ViralityLibItem viralityLibItem  = ViralityLibrary.instance.GetItem (presentController.viralityID);
		// Items of type 14 skip the reward and accept step, but the row is still animated out and
		// destroyed.
		if (viralityLibItem.type != 14)
		{
			presentWinController.ApplyDrop(viralityLibItem,presentController.friend_id);
			RequestVirality.Accept(presentController.notificationID, null);
			messageUIScript.DecreaseVirality (presentWinController.contentWindows);
		}
		AudioManager.instance.Play ("buy", false, null);
		TweenPosition.Begin (presentController.gameObject, fadeTime, new Vector3 (-560, presentController.gameObject.transform.localPosition.y, 0));
		// Destroying after fadeTime lets the slide tween finish first.
		Destroy (presentController.gameObject, fadeTime);
	}

	// Update is called once per frame
	void Update()
	{
		if(presentController.timeExpired)
		{
			TweenPosition.Begin (presentController.gameObject, fadeTime, new Vector3 (-560, presentController.gameObject.transform.localPosition.y, 0));
			// Asks the message UI to re-sort its grid around the removed row's y.
			// DontRequireReceiver avoids an error when no handler exists.
			presentWinController.SendMessage ("ResortGrid",presentController.transform.localPosition.y ,SendMessageOptions.DontRequireReceiver);
			Destroy (transform.parent.gameObject, fadeTime);
			return ;
		}
	}

	void OnDestroy()
	{
		// Also re-sorts the grid when this component is destroyed.
		presentWinController.SendMessage ("ResortGrid",presentController.transform.localPosition.y ,SendMessageOptions.DontRequireReceiver);
	}
}
