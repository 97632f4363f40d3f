/*
 * Widens a window's title background to the title label's width plus 60 pixels when it starts.
 */
using UnityEngine;


public class BaseWindowController : MonoBehaviour
{
    [SerializeField]
    private UILabel titleText;
    [SerializeField]
    private UISprite titleBackground;

    void Start()
    {
        this.titleBackground.width = this.titleText.width + 60;
    }

    private void Update()
    {
    }
}
