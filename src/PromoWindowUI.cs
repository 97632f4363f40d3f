/*
 * Holds one orientation's promo title, text and confirm button; a confirm click invokes
 * onConfirmClickEvent, which the owning window must set before any click, since it is called
 * without a null check.
 */
using UnityEngine;

public class PromoWindowUI : MonoBehaviour
{
    public System.Action onConfirmClickEvent;
    [SerializeField]
    private UILabel title;
    [SerializeField]
    private UILabel text;
    [SerializeField]
    private UIImageButton confirmBtn;

    public void SetTitle(string title)
    {
        this.title.text = title;
    }

    public void SetText(string text)
    {
        this.text.text = text;
    }

    private void Start()
    {
        UIEventListener.Get(confirmBtn.gameObject).onClick += OnConfirmClick;
    }

    private void OnConfirmClick(GameObject button)
    {
        onConfirmClickEvent();
    }
}
