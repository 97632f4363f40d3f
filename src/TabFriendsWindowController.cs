/*
 * Drives a two-tab friend picker. The IN tab lists in-app friends and feeds onAskIDs; the ALL tab
 * lists non-app friends and feeds onInviteIDs. Start loads both lists, selects every ID and builds
 * the ALL grid through InitFriends. Ask and Invite send the selection in batches of up to 50, and
 * Request walks each batch's platform responses one at a time. ClearResponse then reloads the
 * data, drops selections whose friend is no longer listed, rebuilds the view and runs the stored
 * next batch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TabFriendsWindowController : MonoBehaviour
{
    [SerializeField]
    private GameObject _checkAllBtn;

    [SerializeField]
    private UIToggle _checkAllToggle;

    [SerializeField]
    private GameObject askBtn;

    [SerializeField]
    private GameObject inviteBtn;

    [SerializeField]
    private Transform friendContainerPrefab;

    [SerializeField]
    private Transform scrollViewGridInGame;

    [SerializeField]
    private Transform scrollViewGridAllGame;

    [SerializeField]
    private InfiniteListPopulatorPF infiniteListInApp;

    [SerializeField]
    private InfiniteListPopulatorPF infiniteListOutApp;

    [SerializeField]
    private GameObject inAppNonFriends;

    [SerializeField]
    private GameObject outAppNonFriends;

    /// <summary>
    /// These flags mark which grid has been built, so a tab switch rebuilds a grid only on its
    /// first show or when an update is forced.
    /// </summary>
    private bool _isInAppLoaded;

    private bool _allAppLoaded;

    /// <summary>
    /// This is the last orientation Update saw; a change rebuilds the current grid for the new row
    /// width.
    /// </summary>
    private ScreenOrientation orientation;

    public UIDragScrollView BGScroll;

    private int remainReqCount;

    private int remainCount;

    /// <summary>
    /// These are per-tab select-all flags that hold the inverse of the check-all toggle. The start
    /// value false, while LoadItems selects everyone, shows the toggle as checked.
    /// </summary>
    private bool isAllCheckInApp;

    private bool isAllCheckOutApp;

    /// <summary>
    /// LoadItems fills these with every friend, and RemoveCheck prunes them in place after each
    /// request round.
    /// </summary>
    public List<string> onAskIDs = new List<string>();

    public List<string> onInviteIDs = new List<string>();

    public bool isAllFriendTab = true;

    private FriendDataType friendType = FriendDataType.NULL;

    private string requestText = string.Empty;

    /// <summary>
    /// This is a copy taken when a send starts, so the batches work from a fixed list while
    /// onAskIDs or onInviteIDs are pruned between them.
    /// </summary>
    private List<string> friendsForRequest = new List<string>();

    private readonly List<BaseFriendData> nonAppFriendsData = new List<BaseFriendData>();

    private readonly List<BaseFriendData> inAppFriendsData = new List<BaseFriendData>();

    /// <summary>
    /// This holds the continuation that sends the next batch, or null when none remains;
    /// ClearResponse takes it and runs it.
    /// </summary>
    private Action nextBatch;

    private void Start()
    {
        DebugLogger.StartTracking("Friends");

        UIEventListener.Get(_checkAllBtn).onClick += OnCheckAllClick;
        UIEventListener.Get(askBtn).onClick += OnAskClick;
        UIEventListener.Get(inviteBtn).onClick += OnInviteButtonClick;
        LoadItems();
        MakeRequestText();

        infiniteListOutApp.GetComponent<UIPanel>().baseClipRegion = new Vector4(0f, -25f, 3500f, 2500f);
        infiniteListInApp.GetComponent<UIPanel>().baseClipRegion = new Vector4(0f, -25f, 3500f, 2500f);
    }

    private void Update()
    {
        if (Screen.orientation != orientation)
        {
            orientation = Screen.orientation;
            // Both panels are disabled and only the current tab's grid is rebuilt with
            // updateFriend true, so the row width chosen in InitFriends matches the new
            // orientation. With friendType NULL nothing is rebuilt.
            infiniteListOutApp.GetComponent<UIPanel>().enabled = false;
            infiniteListInApp.GetComponent<UIPanel>().enabled = false;
            InitFriendsExternal(friendType, true);
            PanelReposition();
        }
    }

    /// <summary>
    /// This routes background drags to the scroll view of the tab that isAllFriendTab marks as
    /// active.
    /// </summary>
    public void SetBGScroll()
    {
        if (isAllFriendTab)
        {
            BGScroll.scrollView = infiniteListOutApp.draggablePanel;
        }
        else
        {
            BGScroll.scrollView = infiniteListInApp.draggablePanel;
        }
    }

    private void OnAskClick(GameObject btn)
    {
        NetworkChecker.CheckConnection(Ask);
    }

    private void Ask()
    {
        List<string> sendIDs = onAskIDs;

        friendsForRequest = new List<string>(sendIDs);
        // Clearing nextBatch drops any continuation left from an earlier send.
        nextBatch = null;

        // The IDs are sent in batches of 50, each after the previous batch's responses are handled.
        // With 120 IDs, remainReqCount becomes 120 / 50 - 1 = 1 and remainCount becomes 20.
        if (sendIDs.Count > 50)
        {
            WindowsManager.instance.ShowLoading();
            remainReqCount = sendIDs.Count / 50;
            if (sendIDs.Count > 50 && sendIDs.Count % 50 != 0)
            {
                remainCount = sendIDs.Count % 50;
            }

            remainReqCount--;

            // SendInBatches stores the continuation before calling this sender, and AskDone passes
            // the same batch on to the platform notification.
            SendInBatches(friendsForRequest, 0, sendIDsArray =>
            {
                TALTETRA.RequestVirality.AskLife(
                    string.Join(",", sendIDsArray),
                    (status, response) =>
                    {
                        AskDone(status, sendIDsArray);
                    }
                );
            });
        }
        else if (sendIDs.Count <= 50 && sendIDs.Count > 0)
        {
            WindowsManager.instance.ShowLoading();

            var sendIDsArray = sendIDs.ToArray();
            TALTETRA.RequestVirality.AskLife(
                string.Join(",", sendIDsArray),
                (status, response) =>
                {
                    AskDone(status, sendIDs.ToArray());
                }
            );
        }
    }

    /// <summary>
    /// The platform notification goes out only after the server accepts the ask. On any other
    /// status the loading indicator is hidden and nothing else is shown.
    /// </summary>
    private void AskDone(TALTETRA.Request.ResponseStatus status, string[] sendIDs)
    {
        if (status == TALTETRA.Request.ResponseStatus.OK)
        {
            PlatformCurrent.Notification(requestText, sendIDs, (List<SocialResponse> socialResponse) => { Request(socialResponse); });
            return;
        }
        WindowsManager.instance.HideLoading(true);
    }

    /// <summary>
    /// This takes up to 50 IDs from start and stores a continuation for the rest before calling
    /// send, so ClearResponse finds it even if the responses arrive before send returns. With 120
    /// IDs the batches are 0–49 and 50–99, then Math.Min(50, 20) = 20 gives 100–119, after which
    /// nextBatch is null.
    /// </summary>
    private void SendInBatches(List<string> ids, int start, Action<string[]> send)
    {
        int count = Math.Min(50, ids.Count - start);
        string[] batch = ids.GetRange(start, count).ToArray();
        nextBatch = start + count < ids.Count ? new Action(() => SendInBatches(ids, start + count, send)) : null;
        send(batch);
    }

    private void OnInviteButtonClick(GameObject btn)
    {
        NetworkChecker.CheckConnection(Invite);
    }

    private void Invite()
    {
        DebugLogger.StepTracking("Friends", "Invite");
                
        // Unlike Ask, no server call comes before the platform invite; its responses go straight
        // to Request.
        var viralityLibraryInfo = ViralityLibrary.instance.GetByType(ViralityLibType.NON_FRIENDS);
        List<string> sendIDs = onInviteIDs;

        friendsForRequest = new List<string>(sendIDs);
        nextBatch = null;

        if (sendIDs.Count > 50)
        {
            WindowsManager.instance.ShowLoading();

            remainReqCount = sendIDs.Count / 50;
            if (sendIDs.Count > 50 && sendIDs.Count % 50 != 0)
            {
                remainCount = sendIDs.Count % 50;
            }

            remainReqCount--;
            SendInBatches(friendsForRequest, 0, sendIDArray => PlatformCurrent.Invite(viralityLibraryInfo.wallMessage, sendIDArray, (List<SocialResponse> socialResponse) => { Request(socialResponse); }));
        }
        else if (sendIDs.Count <= 50 && sendIDs.Count > 0)
        {
            WindowsManager.instance.ShowLoading();
            PlatformCurrent.Invite(viralityLibraryInfo.wallMessage, sendIDs.ToArray(), (List<SocialResponse> socialResponse) => { Request(socialResponse); });
        }
    }

    /// <summary>
    /// The responses are walked by index, recursing through incrementId, so a Fail alert pauses the
    /// walk until the user closes it. Success and Fail both record the friend; Cancel and any other
    /// state just move on. For example, Success, Fail, Cancel records two friends, shows one alert,
    /// then calls ClearResponse.
    /// </summary>
    private void Request(List<SocialResponse> socialResponse, int id = 0)
    {
        DebugLogger.StepTracking("Friends", string.Format("Request social {0} id {1}", socialResponse.Count, id));
        var incrementId = new Action(() =>
        {
            id++;
            if (id < socialResponse.Count)
            {
                Request(socialResponse, id);
            }
            else
            {
                // ClearResponse runs once, after the last response has been handled.
                ClearResponse(socialResponse);
            }
         });

        // An empty list hides loading and returns without calling ClearResponse or nextBatch.
        if (socialResponse.Count == 0)
        {
            WindowsManager.instance.HideLoading(true);
            return;
        }

        switch (socialResponse[id].state)
        {
            case SocialResponseState.Success:
                UserData.instance.AddFriendsRequestLife(socialResponse[id].friendId);
                incrementId.Invoke();
                break;
            case SocialResponseState.Fail:
                Debug.LogWarning("FAIL");
                UserData.instance.AddFriendsRequestLife(socialResponse[id].friendId);
                // Find returns null when the friend is not in friendsList (a failure that names no
                // friend); the name is then left empty.
                var item = FriendsManager.friendsList.Find(i => i.SocialId == socialResponse[id].friendId);
                var text = LocaleManager.instance.GetItem("friend-disabled-notifications-description");
                text = text.Replace("{friend_name}", item != null ? string.Format("{0} {1}", item.FirstName, item.LastName) : string.Empty);

                // Loading is hidden while the alert is up and shown again in its callback before
                // the walk continues.
                WindowsManager.instance.HideLoading(true);
                WindowsManager.instance.ShowAlert(LocaleManager.instance.GetItem("invite-alert-title"), text, false, () =>
                {
                    WindowsManager.instance.ShowLoading();
                    incrementId.Invoke();
                });
                break;
            case SocialResponseState.Cancel:
                incrementId.Invoke();
                break;
            default:
                incrementId.Invoke();
                break;
        }
    }

    /// <summary>
    /// This resets the response list and rebuilds the friend data and views, then sends the next
    /// batch, if any. It runs once per response chain, after its last response.
    /// </summary>
    private void ClearResponse(List<SocialResponse> socialResponse)
    {
        DebugLogger.StepTracking("Friends", string.Format("ClearResponse social {0}", socialResponse.Count));

        socialResponse.Clear();
        // The data lists are reloaded without reselecting, and the selections are cut down to
        // friends still listed.
        RemvoeFriendsAfterRequests();
        InitFriendsExternal(friendType, true);
        PanelReposition();
        // The loading cover stays up while the next batch is sent.
        if (nextBatch != null)
        {
            var next = nextBatch;
            nextBatch = null;
            next();
        }
        else
        {
            WindowsManager.instance.HideLoading(true);
        }
    }

    public void PanelReposition()
    {
        infiniteListOutApp.draggablePanel.ResetPosition();
        infiniteListInApp.draggablePanel.ResetPosition();
    }

    private void RemvoeFriendsAfterRequests()
    {
        nonAppFriendsData.Clear();
        inAppFriendsData.Clear();
        LoadItems(false);
        RemoveCheck(ref onInviteIDs, nonAppFriendsData);
        RemoveCheck(ref onAskIDs, inAppFriendsData);
    }

    /// <summary>
    /// This keeps only IDs that match a SocialId in friendsData, in friendsData's order. The list
    /// is cleared and refilled rather than replaced, so the public field keeps its instance. For
    /// example, onIDs [a, b, c] with friends [c, x, a] gives [c, a].
    /// </summary>
    private void RemoveCheck(ref List<string> onIDs, List<BaseFriendData> friendsData)
    {
        List<string> tempIDs = new List<string>(onIDs);
        onIDs.Clear();

        for (int i = 0; i < friendsData.Count; i++)
        {
            var tempFriend = tempIDs.Find(o => o.Equals(friendsData[i].SocialId));
            if (tempFriend != null)
                onIDs.Add(tempFriend);
        }
    }

    private void MakeRequestText()
    {
        var viralityLibraryInfo = ViralityLibrary.instance.GetByType(ViralityLibType.ALL_FRIEND);
        // The first wallText entry of the ALL_FRIEND item is used as a locale key, and its text
        // becomes the ask notification message in AskDone.
        string textItem = viralityLibraryInfo.wallText[0];
        requestText = LocaleManager.instance.GetItem(textItem);
    }

    public List<BaseFriendData> GetNonAppFriendsData()
    {
        return nonAppFriendsData;
    }

    public List<BaseFriendData> GetInAppFriendsData()
    {
        return inAppFriendsData;
    }

    /// <summary>
    /// This shows loading and passes both friend lists to UserData, then fills the data lists in
    /// afterGet. That runs at once when FriendsExist is true, or else after FriendsManager.Get.
    /// With needAddCheck true it also selects every friend, builds the ALL tab and hides loading;
    /// with false, hiding loading is left to the caller.
    /// </summary>
    private void LoadItems(bool needAddCheck = true)
    {
		DebugLogger.StepTracking("Friends", string.Format("LoadItems {0}", needAddCheck));
        WindowsManager.instance.ShowLoading();
        UserData.instance.InitializeViralityFriends(FriendsManager.appFriendsList, FriendsManager.nonAppFriendsList);
        SetLabelNonFriends();

        var afterGet = new Action(() =>
        {
            // AddRange appends, so the lists must start empty. Start finds them empty, and
            // RemvoeFriendsAfterRequests clears them first.
            inAppFriendsData.AddRange(FriendsManager.appFriendsList);
            nonAppFriendsData.AddRange(FriendsManager.nonAppFriendsList);

            if (needAddCheck)
            {
                foreach (var item in inAppFriendsData)
                {
                    onAskIDs.Add(item.SocialId);
                }
                foreach (var item in nonAppFriendsData)
                {
                    Debug.Log("dfsf");
                    onInviteIDs.Add(item.SocialId);
                }
                InitFriendsExternal(FriendDataType.ALL);
                WindowsManager.instance.HideLoading(true);
            }
        });

        if (FriendsManager.FriendsExist())
        {
            afterGet();
        }
        else
        {
            FriendsManager.Get(true, afterGet);
        }
    }

    /// <summary>
    /// Each label shows the request-time-life text only when its list is empty. When the appFriends
    /// or nonAppFriends count is zero, the label is forced on with the no-friends text instead.
    /// </summary>
    private void SetLabelNonFriends()
    {
        inAppNonFriends.GetComponent<UILabel>().enabled = FriendsManager.appFriendsList.Count == 0;
        inAppNonFriends.GetComponent<UILabel>().text = LocaleManager.instance.GetItem("request-time-life");

        outAppNonFriends.GetComponent<UILabel>().enabled = FriendsManager.nonAppFriendsList.Count == 0;
        outAppNonFriends.GetComponent<UILabel>().text = LocaleManager.instance.GetItem("request-time-life");
        if (FriendsManager.appFriends == 0)
        {
            inAppNonFriends.GetComponent<UILabel>().enabled = true;
            inAppNonFriends.GetComponent<UILabel>().text = LocaleManager.instance.GetItem("non-friends-in-app");
        }
        if (FriendsManager.nonAppFriends == 0)
        {
            outAppNonFriends.GetComponent<UILabel>().enabled = true;
            outAppNonFriends.GetComponent<UILabel>().text = LocaleManager.instance.GetItem("non-friends-out-app");
        }
    }

    /// <summary>
    /// This sets the tab state, syncs the toggle to that tab's flag and builds the grid only on
    /// first show or when updateFriend is true. The ALL grid is built from
    /// FriendsManager.nonAppFriendsList directly, while the IN grid uses inAppFriendsData.
    /// </summary>
    public void InitFriendsExternal(FriendDataType friendDataType, bool updateFriend = false)
    {
        DebugLogger.StepTracking("Friends", string.Format("InitFriendsExternal type {0} update {1}", friendDataType, updateFriend));
        friendType = friendDataType;
        if (friendDataType == FriendDataType.IN)
        {
            isAllFriendTab = false;
            SetAllCheckState(!isAllCheckInApp);
            if (!_isInAppLoaded || updateFriend)
            {
                InitFriends(inAppFriendsData, infiniteListInApp);
                _isInAppLoaded = true;
            }
        }
        else if (friendDataType == FriendDataType.ALL)
        {
            isAllFriendTab = true;
            SetAllCheckState(!isAllCheckOutApp);
            if (!_allAppLoaded || updateFriend)
            {
                InitFriends(FriendsManager.nonAppFriendsList, infiniteListOutApp);
                _allAppLoaded = true;
            }
        }
        else if (friendDataType == FriendDataType.NULL)
        {
            isAllFriendTab = true;
        }
    }

    /// <summary>
    /// The flag is broadcast before it flips, so the value sent equals the toggle's new value. For
    /// example, on the IN tab with the flag false and the toggle checked, a click broadcasts
    /// SetCheckState(false), sets the flag true and unchecks the toggle.
    /// </summary>
    public void OnCheckAllClick(GameObject btn)
    {
        BroadcastMessage("CheckVisibilty", true);
        if (friendType == FriendDataType.IN)
        {
            BroadcastMessage("SetCheckState", isAllCheckInApp);
            isAllCheckInApp = !isAllCheckInApp;
        }
        else
        {
            BroadcastMessage("SetCheckState", isAllCheckOutApp);
            isAllCheckOutApp = !isAllCheckOutApp;
        }
        CheckAllToggle();
    }

    public void CheckAllToggle()
    {
        if (friendType == FriendDataType.IN)
        {
            _checkAllToggle.value = !isAllCheckInApp;
        }
        else
        {
            _checkAllToggle.value = !isAllCheckOutApp;
        }
    }

    public void SetAllCheckState(bool state)
    {
        _checkAllToggle.value = state;
    }

    /// <summary>
    /// This flips the current tab's flag without broadcasting to the rows, then refreshes the
    /// toggle from it.
    /// </summary>
    public void SetAllCheckStateSingle()
    {
        if (friendType == FriendDataType.IN)
        {
            isAllCheckInApp = !isAllCheckInApp;
        }
        else
        {
            isAllCheckOutApp = !isAllCheckOutApp;
        }
        CheckAllToggle();
    }

    /// <summary>
    /// This packs friends into rows of 3, or 5 in either portrait orientation, where i += 2 plus
    /// the loop's i += 3 steps by 5. Seven friends give [0–2], [3–5], [6] in landscape or [0–4],
    /// [5–6] in portrait, and poolSize is the row count.
    /// </summary>
    private void InitFriends(List<BaseFriendData> friendData, InfiniteListPopulatorPF infiniteList)
    {
        ArrayList arrayList = new ArrayList();
        for (var i = 0; i < friendData.Count; i += 3)
        {
            var tempData = new List<BaseFriendData>
            {
                friendData[i]
            };
            if (friendData.Count > i + 1)
            {
                tempData.Add(friendData[i + 1]);
            }
            if (friendData.Count > i + 2)
            {
                tempData.Add(friendData[i + 2]);
            }
            if (Screen.orientation == ScreenOrientation.Portrait
                || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
            {
                if (friendData.Count > i + 3)
                {
                    tempData.Add(friendData[i + 3]);
                }
                if (friendData.Count > i + 4)
                {
                    tempData.Add(friendData[i + 4]);
                }
                i += 2;
            }

            arrayList.Add(tempData);
        }

        infiniteList.poolSize = arrayList.Count;
        infiniteList.Load(arrayList);
    }

    private void OnDestroy()
    {
        DebugLogger.FinishTracking("Friends");
    }
}
