/*
 * A news window: Load points its DownloadTexture at a URL and enables that component, and the
 * cancel and next buttons, wired in Start, both simply close the window.
 */
using UnityEngine;

public class NewsWindowController : WindowController 
{
    [SerializeField]
    private GameObject cancelButton;

    [SerializeField]
    private GameObject nextButton;

	[SerializeField]
	private DownloadTexture news;

    protected override void Start()
    {
        base.Start();

        UIEventListener.Get(cancelButton).onClick += delegate(GameObject GameObject) {
                Close();
			};
        UIEventListener.Get(nextButton).onClick += delegate(GameObject GameObject) {
				Close();
			};
    }

	public void Load(string newsUrl)
    {
		news.url = newsUrl;
		news.enabled = true;
    }
}
