/*
 * Shows a title and message. The confirm button runs the optional callback from Load, if one is
 * set, and then closes. With fullLifes, the message goes into the Desc label of a "Full" panel
 * instead, and the plain text label is hidden.
 */
using UnityEngine;


public class AlertWindowController : WindowController
{
    [SerializeField] private UILabel titleLabel;
    [SerializeField] private UILabel textLabel;

    [SerializeField] private GameObject confirmButton;

    private System.Action confirmCallback;

    protected override void Start()
    {
        base.Start();

        UIEventListener.Get(confirmButton).onClick += (_) =>
        {
            if (confirmCallback != null)
            {
                confirmCallback();
            }

            this.Close();
        };
    }

    public void Load(string title, string text, bool fullLifes, System.Action callback = null)
    {
        this.titleLabel.text = title;
        this.textLabel.text = text;
        this.confirmCallback = callback;
        if (fullLifes)
        {
            // "Full" is a sibling of textLabel under the same parent transform.
            var fullPlane = textLabel.gameObject.transform.parent.Find("Full").gameObject;
            textLabel.gameObject.SetActive(false);
            fullPlane.SetActive(true);
            fullPlane.transform.Find("Desc").GetComponent<UILabel>().text = text;
        }
    }
}
