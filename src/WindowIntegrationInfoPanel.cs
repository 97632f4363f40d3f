using UnityEngine;

/// <summary>
/// The rules panel of the event window, shown by its info button and hidden by its own close
/// button.
/// </summary>
public class WindowIntegrationInfoPanel : MonoBehaviour
{
	[SerializeField]
	private UILabel _description;
	[SerializeField]
	private GameObject _closeBtn;

	public void load()
	{
		_description.text = LocaleManager.instance.GetItem("window-integrationInfo-description");
		UIEventListener.Get(_closeBtn).onClick += OnCloseBtnClick;
		gameObject.SetActive(false);
	}

	public void RemoveListner()
	{
		UIEventListener.Get(_closeBtn).onClick -= OnCloseBtnClick;
	}

	private void OnCloseBtnClick(GameObject btn)
	{
		gameObject.SetActive(false);
	}
}
