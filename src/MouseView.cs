/*
 * Switches a mouse between idle, running and cheese-taking looks by activating exactly one of
 * three child objects; Start shows idle, and Remove destroys the object.
 */
using UnityEngine;

public class MouseView : MonoBehaviour {
	[SerializeField]
	private GameObject mouseStayView;
	[SerializeField]
	private GameObject mouseRunView;
	[SerializeField]
	private GameObject mouseTakeCheeseView;

	void Start() {
		SetIdle();
	}

	public void SetIdle() {
		mouseStayView.SetActive(true);
		mouseRunView.SetActive(false);
		mouseTakeCheeseView.SetActive(false);
	}

	public void SetRun() {
		mouseStayView.SetActive(false);
		mouseRunView.SetActive(true);
		mouseTakeCheeseView.SetActive(false);
	}

	public void SetTakeCheese() {
		mouseStayView.SetActive(false);
		mouseRunView.SetActive(false);
		mouseTakeCheeseView.SetActive(true);
	}

	public void Remove() {
		Destroy(gameObject);
	}

}
