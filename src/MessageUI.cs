/*
 * Drives the gifts screen: it loads pending gift messages from the server, adds locally built
 * entries for unlocked chests, and lays them out as a vertically scrolling grid of message items.
 * Start subscribes to UserData events for the money, lives and accepted-gift labels, then waits
 * briefly and, only when the network is up and settings are synchronized, calls LoadItems, whose
 * callback builds the grid. Drags on the orientation-specific background move contentWindows, and
 * Update snaps it to whole multiples of distanceWindow. Static GetPresentsCount computes the same
 * gift count without building the UI, and ApplyDrop grants a gift's drops and can offer a return
 * notification.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using TALTETRA;
using ZalmeNex;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Facebook.Unity;

public class MessageUI : BaseUI
{
    /// <summary>
    /// Friend id that marks a message as coming from the system; such items get the system avatar
    /// and text instead of a present label.
    /// </summary>
    private const string SYSTEM_USER = "500";
    /// <summary>
    /// Set to true only for the duration of the synchronous loop in OnApplyAllClick, so anything
    /// reading it during AvtoAccept calls sees true.
    /// </summary>
    public static bool openChest;
    /// <summary>
    /// Callback stored by GetPresentsCount and invoked from OnViralityGet; each new call replaces
    /// the previous one.
    /// </summary>
    private static Action done = null;
    [SerializeField]
    UILabel acceptMessageCount;
    [SerializeField]
    GameObject applyAll;
    [SerializeField]
    Texture avatarSystemUser;
    UITexture back;
    [SerializeField]
    GameObject backBtn;
    [SerializeField]
    UITexture backLandscape;
    [SerializeField]
    UITexture backPortait;
    /// <summary>
    /// Last snapped vertical position of contentWindows, restored after an orientation change.
    /// </summary>
    float contentPositionY;
    [SerializeField]
    public GameObject contentWindows;
    public int countMessage;
    /// <summary>
    /// Collected notification ids sent as comma-joined lists by SendRequestOnServer.
    /// </summary>
    public List<string> acceptIds = new List<string> ();
    public List<string> cancelIds = new List<string> ();
    [SerializeField]
    UILabel exceptionLabel; 
    /// <summary>
    /// Vertical spacing between messages; snapping and scroll limits use its absolute value, and
    /// positions are set to -distanceWindow * index, so index 2 lands at y = 440.
    /// </summary>
    public float distanceWindow = -220f;
    [SerializeField]
    UIGrid grid;
    [SerializeField]
    GameObject itemPrefab;
    [SerializeField]
    UILabel lifeCountLabel;
    [SerializeField]
    UILabel lifeTimeLabel;
    [SerializeField]
    GameObject livesBtn;
    /// <summary>
    /// Upper drag limit: |distanceWindow| * (ViralityCount - 1) + 50, e.g. 3 items give 220 * 2 +
    /// 50 = 490.
    /// </summary>
    public float maxPositionY;
    [SerializeField]
    GameObject moneyBtn;
    [SerializeField]
    UILabel moneyCountLabel;
    [SerializeField]
    GameObject settingsBtn;
    [HideInInspector]
    public int unlockedNewTale;

    #region BASE_METHODS

    /// <summary>
    /// Button handlers are wired once here; the handlers themselves stay on this component.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        UIEventListener.Get(settingsBtn).onClick += OnSettingsClick;
        UIEventListener.Get(backBtn).onClick += OnBackClick;
        UIEventListener.Get(moneyBtn).onClick += OnMoneyClick;
        UIEventListener.Get(livesBtn).onClick += OnLivesClick;
        UIEventListener.Get(applyAll).onClick += OnApplyAllClick;
    }

    protected override void Start()
    {
        base.Start();

        // The accept count is shown against a fixed limit of 10.
        acceptMessageCount.text = UserData.instance.lifeAcceptCount + "/10";
        contentPositionY = 0f;
        // Each handler is subscribed and then called once, so the labels show current values
        // before any change event fires; OnDestroy removes them because UserData outlives this
        // screen.
        UserData.instance.money.onMoneyChange += OnMoneyChange;
        OnMoneyChange();

        UserData.instance.life.onLifesChange += OnLifesChange;
        OnLifesChange();
        UpdateLifeTime();
        UserData.instance.onLifesAcceptChange += OnAcceptLifeChange;
        OnAcceptLifeChange();

        exceptionLabel.enabled = false;

        // Items are loaded only through this coroutine, after its network and synchronization
        // checks pass.
        StartCoroutine(CheckServerConnection());

        DLCManager.hasErrorDownloadBundle = false;

        SceneManager.instance.HideSplash();
        WindowsManager.instance.SetDefaultInputLayers();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        UserData.instance.money.onMoneyChange -= OnMoneyChange;
        UserData.instance.life.onLifesChange -= OnLifesChange;
        UserData.instance.onLifesAcceptChange -= OnAcceptLifeChange;
    }

    #endregion

    #region LOCAL_METHODS

    //===============UPDATE ORIENTATION
    protected override void UpdateOrientation(ScreenOrientation newOrientation)
    {
        base.UpdateOrientation(newOrientation);

        // The previous background is hidden and its drag handler removed first, so only the
        // background for the current orientation moves the content.
        if (back != null)
        {
            back.gameObject.SetActive(false);
            UIEventListener.Get(back.gameObject).onDrag -= ScrollerWindows;
        }
        // Content is reset to its last snapped position rather than left mid-drag.
        contentWindows.transform.localPosition = new Vector3 (contentWindows.transform.localPosition.x, contentPositionY);
        if (newOrientation == ScreenOrientation.Portrait || newOrientation == ScreenOrientation.PortraitUpsideDown)
        {
            back = backPortait;
        }
        else
        {
            back = backLandscape;
        }
        
        BoxCollider backCollider = back.GetComponent<BoxCollider> ();
        // The collider is sized from the screen extent derived from this object's local position,
        // with 250 taken off the height.
        Vector2 backBounds = NGUIMath.ScreenToPixels (transform.localPosition, transform) * -2f;
        backCollider.size = new Vector3 (backBounds.x, backBounds.y - 250);
        
        back.gameObject.SetActive(true);
        
        UIEventListener.Get(back.gameObject).onDrag += ScrollerWindows;

        // Widths follow Screen.orientation, not newOrientation.
        ScaleWindowsMessage ();
    }

    //===============RESIZE
    private void Resize()
    {
        FitBack();
    }

    private void FitBack()
    {
        // Scales the background by the larger of the width and height ratios so it covers the
        // whole screen.
        float side1 = (float)Screen.width * ratio / back.width;
        float side2 = (float)Screen.height * ratio / back.height;
        back.transform.localScale = Vector3.one;
        back.transform.localScale *= Math.Max(side1, side2);
    }

    protected override void Update()
    {
        base.Update();
        
        // With no touches, an unaligned position is pulled toward the nearest slot, e.g. y = 300
        // gives round(300 / 220) = 1, target 220.
        if (Input.touchCount == 0 && Mathf.Abs (Mathf.RoundToInt(contentWindows.transform.localPosition.y)) % Mathf.Abs(distanceWindow) != 0f)
        {
            int roundPos = Mathf.RoundToInt (Mathf.Abs(contentWindows.transform.localPosition.y)/Mathf.Abs(distanceWindow));
            WindowMovedCentr (roundPos);
        }
        else
        {
            // Reached when touches are active or the rounded position is aligned; it still snaps
            // when no touch is down and the unrounded position is off by a fraction.
            if (Mathf.Abs (contentWindows.transform.localPosition.y) % Mathf.Abs(distanceWindow) != 0f)
            {
                int roundPos = Mathf.RoundToInt (Mathf.Abs(contentWindows.transform.localPosition.y)/ Mathf.Abs(distanceWindow));
                if (Input.touchCount == 0)
                {
                    WindowMovedCentr (roundPos);
                }
            }
        }
    }
    //==============SCALE

    private void ScaleWindowsMessage()
    {
        List<Transform> array = grid.GetChildList();
        
        foreach (var fr in array)
        {
            // Message backgrounds are 600 wide in portrait and 700 in landscape.
            int scaleX = Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown ? 600 : 700;
            fr.GetComponent<MessageController>().background.width = scaleX;
        }
    }

    //==============ClAMP POSITION
    private void ScrollerWindows(GameObject back, Vector2 delta)
    {
        // Drags move the content only while y is between -50 and maxPositionY; once outside, drags
        // stop moving it until Update has pulled it back.
        if (contentWindows.transform.localPosition.y > -50)
        {
            if (contentWindows.transform.localPosition.y < maxPositionY)
            {
                contentWindows.transform.localPosition += new Vector3(0, delta.y);
            }
        }
    }
    // ROUND MOVEMENT WINDOWS
    private void WindowMovedCentr(int roundPos)
    {
        // The product is zero when the rounded position is aligned or roundPos is 0, so slot 0 is
        // jumped to directly, e.g. y = 100 rounds to slot 0 and snaps to 0.
        if (Mathf.RoundToInt (Mathf.Abs(contentWindows.transform.localPosition.y))%Mathf.Abs(distanceWindow) * roundPos != 0f)
        {
            // Past the upper limit the content eases toward maxPositionY - 50 at 10% per frame;
            // otherwise it eases toward its slot at 30% per frame.
            if (contentWindows.transform.localPosition.y  > maxPositionY)
            {
                contentWindows.transform.localPosition = Vector3.Lerp (contentWindows.transform.localPosition, new Vector3(contentWindows.transform.localPosition.x, maxPositionY - 50), 0.1f);
            }
            else
            {
                contentWindows.transform.localPosition = Vector3.Lerp (contentWindows.transform.localPosition, new Vector3(contentWindows.transform.localPosition.x, -distanceWindow * roundPos), 0.3f);
            }
        }
        else
        {
            // Only an exact snap records contentPositionY, so orientation changes restore a slot
            // position.
            contentWindows.transform.localPosition = new Vector3 (contentWindows.transform.localPosition.x, -distanceWindow * roundPos);
            contentPositionY = contentWindows.transform.localPosition.y;
        }
    }

    //==============ENUMERATORS

    IEnumerator CheckServerConnection()
    {
        // The short delay runs before the network and synchronization checks; a failed check shows
        // a localized message and loads nothing.
        yield return new WaitForSeconds(0.2f);
        
        if (!Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable())
        {
            exceptionLabel.text = LocaleManager.instance.GetItem("window-error-internet-alert");
            exceptionLabel.enabled = true;
        }
        else if (!SettingsManager.IsSynchronized)
        {
            exceptionLabel.text = LocaleManager.instance.GetItem("window-auth-title");
            exceptionLabel.enabled = true;
        }
        else
        {
            exceptionLabel.enabled = false;
            LoadItems();
        }
    }

    IEnumerator OnLoaded()
    {
        // Waits until the end of the frame so children added by OnViralityItemsGet are included
        // when the grid repositions them.
        yield return new WaitForEndOfFrame();

        grid.Reposition();
    }

    //==============BUTTONS

    void OnSettingsClick(GameObject btn)
    {
        WindowsManager.instance.ShowSettings();
    }

    void OnBackClick(GameObject btn)
    {
        // A nonzero unlockedNewTale is passed on to the map; zero opens it with no argument.
        if (unlockedNewTale != 0)
        {
            SceneManager.instance.ShowMap(unlockedNewTale);
        }
        else
        {
            SceneManager.instance.ShowMap();
        }
    }

    void OnMoneyClick(GameObject btn)
    {
        // The bank opens only if the connection check calls back; nothing runs on failure.
        NetworkChecker.CheckConnection(() => { WindowsManager.instance.ShowBank(); }, null);
    }

    void OnLivesClick(GameObject btn)
    {
        WindowsManager.instance.ShowNoLives();
    }

    void OnApplyAllClick(GameObject btn)
    {
        openChest = true;
        List<Transform> array = grid.GetChildList();
        foreach (var elem in array)
        {
            elem.GetComponent<MessageController>().AvtoAccept();
        }
        // Reset right after the loop, so openChest is true only while AvtoAccept runs for each
        // child.
        openChest = false;
    }

    //==============USER DATA

    void OnAcceptLifeChange()
    {
        acceptMessageCount.text = UserData.instance.lifeAcceptCount + "/10";
    }
    
    void OnLifesChange()
    {
        lifeCountLabel.text = UserData.instance.life.count + "/" + UserData.instance.life.maxCount;
    }

    void OnMoneyChange()
    {
        // Money shown is the count of the currency library item with id 2.
        CurrencyLibItem currency = CurrencyLibrary.instance.GetItem(2);
        moneyCountLabel.text = UserData.instance.money.GetCount(currency).ToString();
    }

    //===============UPDATE LIFE TIME

    void UpdateLifeTime()
    {
        // While lives are not full, the timer label updates and reschedules itself every second;
        // once full it shows the localized text and no further update is scheduled.
        if (!UserData.instance.life.isFull)
        {
            TweenPosition tween = lifeTimeLabel.transform.parent.GetComponent<TweenPosition>();
            tween.to = new Vector3(100f, 0f, 0f);

            tween.PlayForward();

            int remainingTime = UserData.instance.life.GetTimeToNextAutoIncrement();

            lifeTimeLabel.text = remainingTime.SecondsToTime(false, true, true);

            this.Invoke(1f, UpdateLifeTime);
        }
        else
        {
            TweenPosition tween = lifeTimeLabel.transform.parent.GetComponent<TweenPosition>();

            // The full state moves the timer's parent to y = 70 instead of 0.
            tween.to = new Vector3(100f, 70f, 0f);

            tween.PlayForward();

            lifeTimeLabel.text = LocaleManager.instance.GetItem("lives-are-full");
        }
    }

    //===============ITEMS
    public void DecreaseVirality(GameObject content)
    {
        if (UserData.instance.ViralityCount > 0)
        {
            UserData.instance.ViralityCount--;
            // Limit is recomputed from the new count, e.g. 3 to 2 items gives 220 * 1 + 50 = 270;
            // content above it is tweened down over 0.2 s.
            maxPositionY = Mathf.Abs(distanceWindow) * (UserData.instance.ViralityCount - 1) + 50f;

            if (content.transform.localPosition.y > maxPositionY)
            {
                TweenPosition.Begin(content, 0.2f, new Vector3(0f, maxPositionY));
            }
        }
        else
        {
            // A count already at zero is left unchanged.
            Debug.LogWarning("Virality count less 0");
        }
    }

    //===============SERVER REQUESTS

    void LoadItems()
    {
        WindowsManager.instance.ShowLoading();

        RequestVirality.Get(OnViralityItemsGet);
    }

    void OnViralityItemsGet(Request.ResponseStatus status, string response)
    {
        // Loading is hidden before any early return, so a destroyed grid or failed request still
        // clears the overlay.
        WindowsManager.instance.HideLoading(true);

        if (grid == null)
        {
            return;
        }

        if (status == Request.ResponseStatus.ERROR)
        {
            return;
        }

        JToken json1 = JToken.Parse(response);
        JArray json = new JArray();

        // Server data is used only when the response has no error; otherwise the list starts empty
        // and holds only the chest entries added below.
        if (json1["response"]["error"] == null)
        {
            json = (JArray)json1["response"]["data"];
        }
        
        List<int>array = new List<int>();
        
        foreach (var levelZone in ZoneLibrary.instance.items)
        {
            int starZone = UserData.instance.levelStatistics.GetZoneStarCount(levelZone);

            foreach (var chestLibId in levelZone.chests)
            {
                if (!UserData.instance.chests.Contains(chestLibId))
                {
                    ChestLibItem chestLibItem = ChestLibrary.instance.GetItem(chestLibId);

                    // A chest that is not yet owned qualifies when the zone's star count reaches
                    // the chest's star requirement.
                    if (starZone >= chestLibItem.needs.GetStarTotalCountNeedItem().starZone.count)
                    {
                        array.Add(chestLibId);

                        // Chest entries are shaped like server messages so the same loop below
                        // renders them.
                        JObject item = new JObject();
                        item.Add("id", chestLibItem.id);

                        if(SettingsManager.IsPlatform(PlatformFB.name))
                        {
                            // The virality id chosen depends on platform; on any other platform no
                            // "virality_id" is added, and the item is then not listed.
                            item.Add("virality_id", 47);
                        }
                        
                        if(SettingsManager.IsPlatform("vk") || SettingsManager.IsPlatform("ok"))
                        {
                            item.Add("virality_id", 24);
                        }

                        item.Add("creation", PFExtension.GetTimestamp());

                        JObject fromUser = new JObject();
                        // Sender platform_id 0 makes these entries take the friendID "0" branch
                        // below, which calls OpenChest.
                        fromUser.Add("platform_id", 0);
                        item.Add("from_user", fromUser);

                        if (item["virality_id"] != null)
                        {
                            json.Add(item);
                        }
                    }
                }
            }
        }

        // The count includes both server messages and qualifying chests, and sets the drag limit.
        UserData.instance.ViralityCount = json.Count;
        maxPositionY = Mathf.Abs(distanceWindow) * (UserData.instance.ViralityCount - 1) + 50f;
        
        foreach (var jsonObj in json)
        {
            MessageController elem = NGUITools.AddChild(grid.gameObject, itemPrefab).GetComponent<MessageController>();
            
            JObject obj = (JObject)jsonObj;
            
            int viralityId = (int)obj.GetValue("virality_id");
            elem.viralityID = viralityId;

            string notificationID = obj.GetValue("id").ToString();
            elem.notificationID = notificationID;
            
            string friendID = obj["from_user"]["platform_id"].ToString();
            elem.friend_id = friendID;
            
            // System messages take their text from the virality library item and skip the present
            // label and friend lookup.
            if (friendID == SYSTEM_USER)
            {
                elem.SetSystemAvatar(avatarSystemUser);
                elem.SetSystemMessage(ViralityLibrary.instance.GetItem(viralityId).viralityText);
            }
            else
            {
                ViralityLibItem viralityLibItem = ViralityLibrary.instance.GetItem(viralityId);
                
                if (viralityLibItem == null)
                {
                    continue;
                }

                string viralityType = viralityLibItem.viralityType;
                
                elem.SetPresentLabel(viralityType);
                elem.SetPresentSprite(viralityLibItem.type);
                
                BaseFriendData friendData = FriendsManager.GetBySocialId(friendID);
                
                // A known friend with an avatar URL gets avatar and name; an unknown nonzero
                // sender keeps the prefab defaults.
                if (friendID != "0" && friendData != null && !string.IsNullOrEmpty(friendData.AvatarUrl))
                {
                    string url = friendData.AvatarUrl;
                    
                    elem.SetAvatar(url);
                    elem.SetName(friendData.FirstName, friendData.LastName);
                }
                else if (friendID == "0")
                {
                    // Locally added chest entries arrive here because their sender id is "0".
                    elem.OpenChest();
                }
                
                elem.CheckSystemMessage();
            }

            // Expiry is set from the creation timestamp minus 5.
            elem.SetTimeToExpire((int)obj.GetValue("creation") - 5, 0, 0);
        }
        
        ScaleWindowsMessage();
        // An empty grid shows the localized no-gifts label.
        GridIsNull();

        StartCoroutine(OnLoaded());
    }

    public void SendRequestOnServer()
    {
        if (!Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable())
        {
            return;
        }

        if (!SettingsManager.IsSynchronized)
        {
            return;
        }
        
        // Ids are sent comma-joined, e.g. ["a", "b"] becomes "a,b", with no response callback; the
        // lists are not cleared here.
        if (acceptIds.Count != 0)
        {
            string _ids = string.Join(",", acceptIds.ToArray());

            RequestVirality.Accept(_ids, null);
        }
        
        if (cancelIds.Count != 0)
        {
            string _ids = string.Join(",", cancelIds.ToArray());

            RequestVirality.Cancel(_ids, null);
        }
    }

    public static void GetPresentsCount(Action done = null)
    {
        // The callback is stored before the checks; when offline or unsynchronized it is called at
        // once and no request is made.
        MessageUI.done = done;
        
        if (!SettingsManager.IsSynchronized || !Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable())
        {
            if (done != null)
            {
                done();
            }
            return;
        }
        
        RequestVirality.Get(OnViralityGet);
    }

    static void OnViralityGet(Request.ResponseStatus status, string response)
    {
        if (status == Request.ResponseStatus.OK)
        {
            // Unowned chests whose star requirement is met are counted the same way
            // OnViralityItemsGet lists them, except null library items are logged and skipped.
            int countChast = 0;

            foreach (var levelZone in ZoneLibrary.instance.items)
            {
                int starZone = UserData.instance.levelStatistics.GetZoneStarCount(levelZone);
                
                foreach (var chestLibId in levelZone.chests)
                {
                    if (!UserData.instance.chests.Contains(chestLibId))
                    {
                        ChestLibItem chestLibItem = ChestLibrary.instance.GetItem(chestLibId);
                        
                        if(chestLibItem == null)
                        {
                            Debug.LogError(String.Format("Chest is null!! Zone id = {0}; chest #{1}", levelZone.id, chestLibId));
                            continue;
                        }

                        if (starZone >= chestLibItem.needs.GetStarTotalCountNeedItem().starZone.count)
                        {
                            countChast++;
                        }
                    }
                }
            }
            
            // If the response reports an error, the count stays at chests only, e.g. 2.
            UserData.instance.ViralityCount = countChast;
            JToken json1 = JToken.Parse(response);
            if (json1["response"]["error"] != null)
            {
                if (done != null)
                {
                    done();
                }
                return;
            }

            JArray json = (JArray)json1["response"]["data"];
            
            // Otherwise server messages are added, e.g. 3 messages plus 2 chests gives 5.
            UserData.instance.ViralityCount = json.Count + countChast;
        }

        // Also reached on a non-OK status, in which case ViralityCount is left untouched.
        if (done != null)
        {
            done();
        }
    }

    /// <summary>
    /// Shows the no-gifts label when the grid is empty; children below boundCondition are tweened
    /// up by one cell height over 0.25 s, closing the gap left by a removed item.
    /// </summary>
    public void ResortGrid(float boundCondition)
    {
        List<Transform> array = grid.GetChildList();
        
        if (array.Count == 0)
        {
            Debug.LogWarning("ARRAY SIZE IS NULL");
            
            exceptionLabel.enabled = true;
            exceptionLabel.text = LocaleManager.instance.GetItem("message-no-gifts");
        }
        
        foreach (var child in array)
        {
            if (child.localPosition.y < boundCondition)
            {
                TweenPosition.Begin(child.gameObject, .25f, (child.transform.localPosition + new Vector3(0, grid.cellHeight, 0f)));
            }
        }
    }

    void GridIsNull()
    {
        List<Transform> array = grid.GetChildList();

        if (array.Count == 0)
        {
            exceptionLabel.enabled = true;
            exceptionLabel.text = LocaleManager.instance.GetItem("message-no-gifts");
        }
    }

    public void ApplyDrop(ViralityLibItem libItem, string friendID)
    {
        // Drops are applied, boost items and any second-currency amount are logged as gift
        // transactions, the acceptance is logged, and the user data is saved before any reply is
        // offered.
        UserData.instance.ApplyDrops(libItem.drops);

        foreach (var item in libItem.drops.GetBoostItems())
        {
            LogTable.AddTransactionGifts(LogTable.TransactionType.VIRALITY, item.libItem, item.count);
        }
        if (libItem.drops.GetCurrency2Count() > 0)
        {
            LogTable.AddTransactionGifts(LogTable.TransactionType.VIRALITY, 0, libItem.drops.GetCurrency2Count());
        }

        LogTable.AddTransactionVirality(libItem.id, true, friendID, UserData.instance.socialID, "accept");
        UserData.instance.Save(true);
        
        // A nonzero giveViralityID means accepting offers to send a return message built from that
        // virality's text.
        if (libItem.giveViralityID != 0)
        {
            ViralityLibItem neededVirality = ViralityLibrary.instance.GetItem(libItem.giveViralityID);

            // Replaces the {friend.name} placeholder with the user's first name, e.g. "Hi
            // {friend.name}" becomes "Hi Ann".
            string notificationMessage = Regex.Replace(neededVirality.viralityText, @"{friend.name}", UserData.instance.firstName);

            // Text still holding "}" gets further cleanup: each bracketed [..] segment is replaced
            // by an empty string when sex is "2" or "0", otherwise by the single-letter literal,
            // and then every "{", ":" and "}" is removed.
            if (notificationMessage.Contains("}"))
            {
                if (UserData.instance.sex == "2" || UserData.instance.sex == "0")
                {
                    notificationMessage = Regex.Replace(notificationMessage, @"\[([^]]*)\]", String.Empty);
                }
                else
                {
                    notificationMessage = Regex.Replace(notificationMessage, @"\[([^]]*)\]", "а");
                }
                
                notificationMessage = notificationMessage.Replace("{", String.Empty);
                notificationMessage = notificationMessage.Replace(":", String.Empty);
                notificationMessage = notificationMessage.Replace("}", String.Empty);
            }

            // Runs only if the user confirms: it shows loading, sends the life to the friend and
            // posts the notification; OnNotificationDone hides the loading overlay.
            Action confirmCallback = () =>
            {
                Debug.Log("FINAL = " + notificationMessage);
                WindowsManager.instance.ShowLoading();
                RequestVirality.GiveLife(friendID, null);
                PlatformCurrent.Notification(notificationMessage, new[] { friendID }, OnNotificationDone);
            }; 
            // The confirm text is the localized template with {text} replaced by the prepared
            // message.
            string message =  LocaleManager.instance.GetItem("request-confirm").Replace("{text}", notificationMessage); 
            
            WindowsManager.instance.ShowConfirm("Title", message, confirmCallback, null, "Confirm");
        }
    }

    private void OnNotificationDone(List<SocialResponse> response)
    {
        WindowsManager.instance.HideLoading(true);
    }
    #endregion
}
