/*
 * Handles the cancel button on a message row. After a connection check, it cancels the request by
 * the parent's notification id, lowers the message count, slides the row to x=-560 and destroys it
 * after fadeTime.
 */
using UnityEngine;
using TALTETRA;

public class cancelMessage : MonoBehaviour {
	MessageUI presentWinController;
	float fadeTime = 0.15f;
	MessageUI messageUIScript;

	void Start ()
	{
		presentWinController = FindObjectOfType<MessageUI> ();
		messageUIScript = FindObjectOfType<MessageUI> ();
	}

	void OnClick ()
	{
		NetworkChecker.CheckConnection(Cancel, null);
	}

	void Cancel()
	{
		RequestVirality.Cancel( transform.parent.gameObject.GetComponent<MessageController> ().notificationID, null);
		messageUIScript.DecreaseVirality (presentWinController.contentWindows);
		TweenPosition.Begin (transform.parent.gameObject, fadeTime, new Vector3 (-560, transform.parent.gameObject.transform.localPosition.y, 0));
		Destroy (transform.parent.gameObject, fadeTime);
	}
}
