/*
 * Holds the rate window's three button objects, set in the inspector, and exposes them read-only
 * to controllers that attach handlers.
 */
using UnityEngine;

public class RateAppButtonsView : MonoBehaviour
{
    public GameObject NoButton 
    {
        get
        {
            return noButton;
        }
    }

    public GameObject LaterButton
    {
        get
        {
            return laterButton;
        }
    }

    public GameObject RateButton
    {
        get
        {
            return rateButton;
        }
    }

    [SerializeField]
    private GameObject noButton;
    [SerializeField]
    private GameObject laterButton;
    [SerializeField]
    private GameObject rateButton;
}
