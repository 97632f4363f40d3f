using UnityEngine;

/// <summary>
/// The event window (Windows/WindowIntegration): its content is the event's
/// CurrentIntegrationWindowController; the window closes on its close button or when the event's
/// time runs out.
/// </summary>
public class WindowIntegrationController : WindowController
{
	[SerializeField]
	private CurrentIntegrationWindowController _content;

	public void Load(string integrationTextId)
	{
		Open(true);
		_content.Init(integrationTextId, Screen.orientation.ToString());
		_content.onTimeEnd = () => Close();
		UIEventListener.Get(_content._closeBtn).onClick += OnCloseBtnClick;
	}

	private void OnCloseBtnClick(GameObject btn)
	{
		Close();
	}
}
