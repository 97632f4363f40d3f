/*
 * Window that shows a loading indicator, wires its close and send buttons, and asks the server for
 * an app friend. The request's reply is a JSON string whose response.data array decides what
 * happens. A failed status or an empty array hides the loading indicator and closes the window.
 */
using Newtonsoft.Json.Linq;
using TALTETRA;
using static TALTETRA.Request;
using UnityEngine;

public class ReturnFriendWindowController : WindowController
{
    [SerializeField]
    private GameObject closeBtn;
    [SerializeField]
    private GameObject sendBtn;
    [SerializeField]
    private UILabel text;
    [SerializeField]
    private DownloadTexture friendAvatar;
    [SerializeField]
    private DownloadTexture myAvatar;
    [SerializeField]
    private UISprite friendReward;
    [SerializeField]
    private UILabel myRewardCount;
    
    protected override void Start()
    {
        // The loading indicator goes up before base setup and stays until the request answers.
        WindowsManager.instance.ShowLoading();

        base.Start();

        UIEventListener.Get(closeBtn).onPress += OnCloseClick;
        UIEventListener.Get(sendBtn).onPress += OnSendClick;
        
        LoadFriend();
    }

    private void OnCloseClick(GameObject btn, bool isPressed)
    {
        if (isPressed)
        {
            Close(false);
        }
    }

    private void OnSendClick(GameObject btn, bool isPressed)
    {
        if (isPressed)
        {
        }
    }

    private void LoadFriend()
    {
        // Requests the APP_FRIEND filter with 1 as the second argument; the callback gets the
        // status and the raw reply text.
        RequestVirality.GetFilter(FilterType.APP_FRIEND, 1,
            (status, friendsId) =>
            {
                // Parsed only on a successful status, so a failed request or a reply without
                // "response.data" reaches the close branch.
                JArray json = status == ResponseStatus.Success ? (JArray) JToken.Parse(friendsId)["response"]["data"] : null;
                
                // To get this far the data value must be a JSON array, because the cast above
                // throws InvalidCastException for any other token type. A null result or zero
                // entries lead to closing.
                if(json != null && json.Count > 0)
                {
                }
                else
                {
                    // The loading indicator is hidden before the close so it does not outlive the
                    // window.
                    WindowsManager.instance.HideLoading(true);
                    Close(false);
                }
            });
    }
}
