/*
 * Drives one row of the in-game mail list: it shows a friend's or system's gift or request, counts
 * down to its expiry and handles Accept and Cancel. The owner fills the row through the public
 * setters (SetName, SetAvatar or SetSystemAvatar, SetPresentSprite, SetPresentLabel,
 * SetTimeToExpire) and the public ids. Both buttons first go through
 * NetworkChecker.CheckConnection. Accepting applies the drop or opens a chest, tells the server,
 * lowers the MessageUI counter and slides the row away. Expiry and OnDestroy both send
 * "ResortGrid" to the MessageUI so the list can close the gap.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using ZalmeNex;
using TALTETRA;

public class MessageController : MonoBehaviour
{
    [SerializeField]
    private GameObject userMessageGO;

    [SerializeField]
    private UILabel userName;

    [SerializeField]
    private UITexture avatarIcon;

    [SerializeField]
    private GameObject avatarIconGO;

    [SerializeField]
    private UILabel systemMessage;

    [SerializeField]
    private UISprite presentSprite;

    [SerializeField]
    private UILabel presentTime;

    [SerializeField]
    private UILabel actionLabel;

    [SerializeField]
    public UISprite background;

    [SerializeField]
    private GameObject acceptBtn;

    [SerializeField]
    private GameObject cancelBtn;

    /// <summary>
    /// One duration shared by the slide-out tween and the Destroy delay, so the row is removed just
    /// as its 0.15 s slide ends.
    /// </summary>
    private readonly float fadeTime = 0.15f;
    
    /// <summary>
    /// Absolute timestamp, on the same clock as PFExtension.GetTimestamp, at which the row expires;
    /// Update counts down to it.
    /// </summary>
    public int expireTime;

    /// <summary>
    /// Passed to MessageUI.ApplyDrop as the sender of the accepted gift.
    /// </summary>
    public string friend_id = string.Empty;

    /// <summary>
    /// Key into ViralityLibrary; its item decides the drops and the accept rules.
    /// </summary>
    public int viralityID;

    /// <summary>
    /// Sent to the server on accept and cancel; for chest rows it is also parsed with
    /// Convert.ToInt32 as a chest id, so it must then be an integer string.
    /// </summary>
    public string notificationID = string.Empty;

    /// <summary>
    /// Once set, every following Update keeps running the slide-out and destroy branch.
    /// </summary>
    public bool timeExpired;

    private MessageUI presentWinController;

    private MessageUI messageUIScript;

    private const string ACTION_GIVE = "give";

    private const string ACTION_ASK = "ask";

    private void Start()
    {
        DebugLogger.StartTracking("Mail");
        UIEventListener.Get(acceptBtn).onClick += OnAccept;
        UIEventListener.Get(cancelBtn).onClick += OnCancel;
        // Both references come from FindObjectOfType<MessageUI>, which returns the first active
        // MessageUI found in the scene.
        presentWinController = FindObjectOfType<MessageUI>();
        messageUIScript = FindObjectOfType<MessageUI>();
    }

    public void SetName(string firstName, string lastName)
    {
        // Only the concatenated name is measured: if the label is narrower than 7 with it, a
        // localized fallback is shown instead of the name.
        userName.text = firstName + lastName;

        if (userName.width < 7)
            userName.text = LocaleManager.instance.GetItem("label_your_friend");
        else
            userName.text = firstName + " " + lastName;            
    }

    public void SetAvatar(string avatarUrl)
    {
        // The DownloadTexture may have been disabled by SetSystemAvatar, so a reused row turns it
        // back on before setting a new url.
        if (!avatarIconGO.GetComponent<DownloadTexture>().enabled)
            avatarIconGO.GetComponent<DownloadTexture>().enabled = true;

        // Cycling the object's active state after the url change makes Unity call OnDisable and
        // OnEnable on its components.
        avatarIconGO.SetActive(false);
        avatarIconGO.GetComponent<DownloadTexture>().url = avatarUrl;
        avatarIconGO.SetActive(true);        
    }

    public void SetSystemAvatar(Texture systemTex)
    {
        // The texture is only replaced while the downloader is enabled; if it is already disabled,
        // the current texture is kept.
        if (avatarIconGO.GetComponent<DownloadTexture>().enabled)
        {
            avatarIconGO.GetComponent<DownloadTexture>().enabled = false;
            avatarIconGO.GetComponent<UITexture>().mainTexture = systemTex;
        }                
    }

    public void SetSystemMessage(string message)
    {
        // systemMessage.enabled is the flag for which mode the row is in; SetSystemMessage hides
        // the user block and CheckSystemMessage restores it.
        if (!systemMessage.enabled)
        {
            userMessageGO.SetActive(false);
            systemMessage.text = message;
            systemMessage.enabled = true;
        }
    }

    public void CheckSystemMessage()
    {
        if (systemMessage.enabled)
        {
            systemMessage.enabled = false;
            userMessageGO.SetActive(true);
        }
    }

    public void SetPresentSprite(int viralityType)
    {
        // Types 13 and 14 get the key icon and types 1 and 2 the lives icon; any other type keeps
        // the sprite already set.
        if (viralityType == 14 || viralityType == 13) // items
            presentSprite.spriteName = "ico_keys_128x128";
        if (viralityType == 1 || viralityType == 2) // lives
            presentSprite.spriteName = "ico_lives_100x100";
    }

    public void SetPresentLabel(string label)
    {
        // "give" maps to the "requested-by" text and "ask" to "sent-by"; any other value leaves
        // the label unchanged.
        if (label == ACTION_GIVE)
            actionLabel.text = LocaleManager.instance.GetItem("requested-by");
        else if (label == ACTION_ASK)
            actionLabel.text = LocaleManager.instance.GetItem("sent-by");
    }

    private void SetPresentTime(string time)
    {
        presentTime.text = time;           
    }

    private void Update()
    {
        // Example: expireTime 1000 and a timestamp of 940 give 60 seconds, which is formatted into
        // the time label.
        int seconds = expireTime - PFExtension.GetTimestamp();

        // The frame that first sees a negative count only sets the flag; the time label is not
        // updated on that frame.
        if (seconds < 0 && !timeExpired)
            timeExpired = true;
        else
            SetPresentTime(PFExtension.SecondsToTime(seconds, true, true, true));

        if (timeExpired)
        {            
            TweenPosition.Begin(gameObject, fadeTime, new Vector3(-560, gameObject.transform.localPosition.y, 0));
            presentWinController.SendMessage("ResortGrid", transform.localPosition.y, SendMessageOptions.DontRequireReceiver);
            // The parent object is destroyed here, while Accept and Cancel destroy only this
            // object.
            Destroy(transform.parent.gameObject, fadeTime);
        }
    }

    public void SetTimeToExpire(int creationTime, int serverTime, int viralityPeriod) 
    {
        // Example: creationTime 5000 with a viralityLifetime of 86400 gives expireTime 91400.
        int seconds = creationTime + Controls.instance.viralityLifetime;
        expireTime = seconds;
    }

    public void OpenChest()
    {
        ViralityLibItem viralityComponents = null;
        // Facebook uses virality item 47 and vk or ok use item 24; ClickProcess checks the same
        // pairs before it handles chests.
        if (SettingsManager.IsPlatform(PlatformFB.name))
            viralityComponents = ViralityLibrary.instance.GetItem(47);
        if (SettingsManager.IsPlatform("vk") || SettingsManager.IsPlatform("ok"))
            viralityComponents = ViralityLibrary.instance.GetItem(24);

        avatarIcon.gameObject.SetActive(true);
        avatarIconGO.gameObject.SetActive(false);
        // The title and secondary text come from the virality item rather than from a friend, and
        // the 7-wide fallback below matches SetName.
        actionLabel.text = LocaleManager.instance.GetItem(viralityComponents.windowSecondaryText);
        userName.text = LocaleManager.instance.GetItem(viralityComponents.viralityTitle);

        if (userName.width < 7)
            userName.text = LocaleManager.instance.GetItem("label_your_friend");

        presentSprite.spriteName = "ico_chest_56x56";
        // The countdown label is hidden for chests.
        presentTime.gameObject.SetActive(false);
    }

    /// <summary>
    /// On accept button tapped
    /// </summary>
    /// <param name="btn"></param>
    private void OnAccept(GameObject btn)
    {        
        // A lives gift is refused with an alert once the user has accepted 10 lives; ClickProcess
        // checks the same limit again.
        if (ViralityLibrary.instance.GetItem(viralityID).drops.GetLivesItem() != null && UserData.instance.lifeAcceptCount >= 10)
            WindowsManager.instance.ShowAlert(LocaleManager.instance.GetItem("live-full-alert-title"), LocaleManager.instance.GetItem("alert-limit-life"), false);
        else 
            NetworkChecker.CheckConnection(Accept);
    }

    /// <summary>
    /// Avto accept function for accepting in limit
    /// </summary>
    public void AvtoAccept()
    {
        // Skips the lives-limit alert in OnAccept but keeps the connection check; the limit is
        // still enforced in ClickProcess.
        NetworkChecker.CheckConnection(Accept);
    }

    /// <summary>
    /// Accept virality 
    /// </summary>
    private void Accept()
    {   
        DebugLogger.StepTracking("Mail", "Accept");
        ViralityLibItem virLibItem = ViralityLibrary.instance.GetItem(viralityID);
        // The processing is deferred in a lambda so the confirm dialog can run it only if the user
        // agrees to lose the lives.
        Action action = () => ClickProcess(virLibItem);

        if (virLibItem.drops.GetLivesItem() != null && UserData.instance.life.isFull)
            WindowsManager.instance.ShowConfirm(LocaleManager.instance.GetItem("live-full-alert-title"), LocaleManager.instance.GetItem("gifts-lost-lives"), action);
        else
            ClickProcess(virLibItem);
    }

    /// <summary>
    /// Process accepted virality
    /// </summary>
    /// <param name="virality"></param>
    private void ClickProcess(ViralityLibItem virality)
    {
        DebugLogger.StepTracking("Mail", "ClickProcess");

        if (virality.type != 0) 
        {
            // A lives gift over the 10-accept limit returns before the server call and the
            // slide-out, so the row stays in the list.
            if (virality.drops.GetLivesItem() != null && UserData.instance.lifeAcceptCount >= 10)
                return;

            // The drop is applied only when it has items, but the server accept and the counter
            // decrease below run either way.
            if (virality.drops != null && virality.drops.items != null && virality.drops.items.Count > 0)
            {
                presentWinController.ApplyDrop(virality, friend_id);
                if (virality.drops.GetLivesItem() != null)
                    UserData.instance.LifesAcceptChange(virality.drops.GetLivesItem().count);
            }
            TALTETRA.RequestVirality.Accept(notificationID);
            messageUIScript.DecreaseVirality(presentWinController.contentWindows);
        }
        else //type == 0 - virality without type is defined as chest
        {
            //Process chests delivered from Viral events here
            //check proper platform and viralityID
            if ((SettingsManager.IsPlatform(PlatformFB.name) && virality.id == 47) || ((SettingsManager.IsPlatform("vk") || SettingsManager.IsPlatform("ok")) && virality.id == 24 ))
            {
                for (int i = 0; i < ZoneLibrary.instance.items.Count; i++)
                {
                    // The first zone whose chest list holds this chest id is used; the break below
                    // stops the search after that zone.
                    if (ZoneLibrary.instance.items[i].chests.Contains(Convert.ToInt32(notificationID)))
                    {
                        // When MessageUI.openChest is false, the chest is stored as viewChest and
                        // the map opens on its zone; the early return skips the slide-out and
                        // destroy.
                        if (!MessageUI.openChest)
                        {
                            UserData.instance.viewChest = Convert.ToInt32(notificationID);
                            SceneManager.instance.ShowMap(ZoneLibrary.instance.items[i].id);
                            AudioManager.instance.Play("buy");
                            return;
                        }
                        else
                        {
                            // Otherwise the chest's drops are paid into "currency" directly: its
                            // currency2 count, plus a flat 200 when it has a fortune tune, and its
                            // id goes into the user's chests.
                            ChestLibItem chest = ChestLibrary.instance.items.Find(i1 => i1.id == Convert.ToInt32(notificationID));
                            //drop resources from chest to User.money
                            if (chest.drops.GetCurrency2Count() != 0)
                                UserData.instance.money.AddCount("currency", chest.drops.GetCurrency2Count());

                            if (chest.drops.GetFortuneTune() != 0)
                                UserData.instance.money.AddCount("currency", 200);

                            UserData.instance.chests.Add(chest.id);
                        }
                        break;
                    }

                }
            }
        }

        AudioManager.instance.Play("buy");
        TweenPosition.Begin(gameObject, fadeTime, new Vector3(-560, gameObject.transform.localPosition.y, 0));
        // Destroying this object fires OnDestroy, which sends "ResortGrid" and finishes the "Mail"
        // tracking started in Start.
        Destroy(gameObject, fadeTime);     
    }

    private void OnDestroy()
    {
        // Every removal path, both expiry and button, reaches here, so the list is re-sorted using
        // this row's y position.
        presentWinController.SendMessage("ResortGrid", transform.localPosition.y, SendMessageOptions.DontRequireReceiver);
        DebugLogger.FinishTracking("Mail");
    }

    /// <summary>
    /// On cancel button tapped
    /// </summary>
    /// <param name="btn"></param>
    private void OnCancel(GameObject btn)
    {
        NetworkChecker.CheckConnection(Cancel);
    }

    /// <summary>
    /// Cancel virality
    /// </summary>
    private void Cancel()
    {
        DebugLogger.StepTracking("Mail", "Cancel");
        // Cancel tells the server and lowers the counter like Accept does, but applies no drops.
        TALTETRA.RequestVirality.Cancel(notificationID);
        messageUIScript.DecreaseVirality(presentWinController.contentWindows);
        TweenPosition.Begin(gameObject, fadeTime, new Vector3(-560, gameObject.transform.localPosition.y, 0));
        Destroy(gameObject, fadeTime);
    }
}
