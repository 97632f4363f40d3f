/*
 * Displays the supersale reward on a label and, when the button is clicked, opens the offer
 * window, hiding this object afterwards if the sale is no longer available.
 */
using UnityEngine;

public class SupersaleButtonController : MonoBehaviour
{
	[SerializeField] private GameObject _button;
	[SerializeField] private UILabel _countLabel;

	// Use this for initialization
	void Start ()
	{
		_countLabel.text = SupersaleManager.Instance.RewardValue.ToString(); 
		if (_button != null)
		{
			UIEventListener.Get(_button).onClick += OnButtonClick;
		}
	}

	private void OnButtonClick(GameObject btn)
	{
		WindowsManager.instance.ShowSupersaleOffer(TryHideButton);
	}

	private void TryHideButton()
	{
		SupersaleManager.Instance.CheckSupersaleAvailability((isAvailable => { if (this == null) return; if (!isAvailable) gameObject.SetActive(false); }));
	}
}
