/*
 * Connects the Later and Rate buttons to the rate window: Later closes the window and Rate hands
 * off to RateApp.
 */
using UnityEngine;

public class RateAppButtonsConroller : MonoBehaviour
{    
    [SerializeField]
    private RateAppWindowController windowController;

    [SerializeField]
    private RateAppButtonsView buttonsView;


    private void Start()
    {
        UIEventListener.Get(buttonsView.LaterButton).onPress += OnLaterClick;
        UIEventListener.Get(buttonsView.RateButton).onPress += OnRateClick;
    }
    
    /// <summary>
    /// Acts on press-down only; the release call arrives with isPressed false and is ignored.
    /// </summary>
    private void OnLaterClick(GameObject btn, bool isPressed)
    {
        if (isPressed)
        {
            windowController.Close(false);
        }
    }

    private void OnRateClick(GameObject btn, bool isPressed)
    {
        if (isPressed)
        {
            windowController.RateApp();
        }
    }
}
