/*
 * Shows up to four avatars with point counts for the player and friends in gold, silver, bronze
 * and blue slots. Load appends the player's score, sorts by points and fills the slots from the
 * highest, then hides empty slots and counts the visible ones. RepositionItems lays the slots out
 * for the current orientation and closes the gaps left by hidden slots using activeBoardCount.
 * Update calls it again whenever the orientation changes.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class TopPanelController : MonoBehaviour
{
    private LevelData levelData;

    [SerializeField]
    private DownloadTexTop picGold;
    [SerializeField]
    private DownloadTexTop picSilver;
    [SerializeField]
    private DownloadTexTop picBronze;
    [SerializeField]
    private DownloadTexTop picBlue;

    [SerializeField]
    private Transform toggle;

    /// <summary>
    /// These positions form a column 140 units apart and are used outside portrait; the H set below
    /// forms a row used in portrait.
    /// </summary>
    private Vector2 goldPosV = new Vector2(0f, 0f);
    private Vector2 silverPosV = new Vector2(0f, -140f);
    private Vector2 bronzePosV = new Vector2(0f, -280f);
    private Vector2 bluePosV = new Vector2(0f, -420f);
    private Vector2 togglePosV = new Vector2(-50f, -530f);

    private Vector2 goldPosH = new Vector2(-602f, -630f);
    private Vector2 silverPosH = new Vector2(-462f, -630f);
    private Vector2 bronzePosH = new Vector2(-322f, -630f);
    private Vector2 bluePosH = new Vector2(-182f, -630f);
    private Vector2 togglePosH = new Vector2(-480f, -745f);

    private ScreenOrientation currentOrientation;

    private Transform[] placeTransforms;

    private int activeBoardCount = 0;

    private void Update()
    {
        if (currentOrientation != Screen.orientation)
        {
            RepositionItems(Screen.orientation);
        }
    }

    private void Start()
    {
        if (!SettingsManager.IsSynchronized)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Every call first sets each slot to its fixed base position, so the 70-unit offset is applied
    /// fresh and does not add up across calls. currentOrientation is recorded only once Load has
    /// set placeTransforms, so until then Update repeats the base layout each frame.
    /// </summary>
    private void RepositionItems(ScreenOrientation newOrientation)
    {
        if (newOrientation == ScreenOrientation.Portrait
            || newOrientation == ScreenOrientation.PortraitUpsideDown)
        {
            picGold.transform.parent.parent.transform.localPosition = goldPosH;
            picSilver.transform.parent.parent.transform.localPosition = silverPosH;
            picBronze.transform.parent.parent.transform.localPosition = bronzePosH;
            picBlue.transform.parent.parent.transform.localPosition = bluePosH;

            toggle.localPosition = togglePosH;

            if (placeTransforms != null)
            {
                foreach (var place in placeTransforms)
                {
                    // In portrait the row moves right by 70 per hidden slot. With 3 visible
                    // boards, 4 − 3 = 1, so each slot moves 70.
                    place.localPosition += new Vector3(70, 0, 0) * (placeTransforms.Length - activeBoardCount);
                }

                currentOrientation = newOrientation;

                Debug.Log("Vertical resize, count boards = " + activeBoardCount);
            }
        }
        else
        {
            picGold.transform.parent.parent.transform.localPosition = goldPosV;
            picSilver.transform.parent.parent.transform.localPosition = silverPosV;
            picBronze.transform.parent.parent.transform.localPosition = bronzePosV;
            picBlue.transform.parent.parent.transform.localPosition = bluePosV;

            toggle.localPosition = togglePosV;

            if (placeTransforms != null)
            {
                foreach (var place in placeTransforms)
                {
                    // Outside portrait the column moves down by 70 per hidden slot.
                    place.localPosition -= new Vector3(0, 70, 0) * (placeTransforms.Length - activeBoardCount);
                }

                currentOrientation = newOrientation;

                Debug.Log("Horizontal resize , count boards = " + activeBoardCount);
            }
        }

    }

    public void Load(JArray friendsTopArray, int score)
    {
        JObject playerObj = new JObject();
        playerObj.Add("pid", UserData.instance.socialID);
        playerObj.Add("point", score);
        // The player's entry is added to the caller's array itself.
        friendsTopArray.Add(playerObj);

        // OrderBy sorts ascending, so the loop reads from the end to fill gold first. Friends at 5
        // and 12 with the player at 8 give gold 12, silver 8 for the player, and bronze 5.
        var sortedFriends = new JArray(friendsTopArray.OrderBy(obj => obj["point"]));

        DownloadTexTop[] picArray = { picGold, picSilver, picBronze, picBlue };

        placeTransforms = new Transform[4] {
            picGold.transform.parent.parent,
            picSilver.transform.parent.parent,
            picBronze.transform.parent.parent,
            picBlue.transform.parent.parent
        };

        foreach (var item in picArray)
        {
            item.gameObject.SetActive(false);
        }

        if (FriendsManager.IsHaveFriendsBySocial())
        {


            for (int i = 0, j = sortedFriends.Count - 1; i < sortedFriends.Count && i < picArray.Length; i++, j--)
            {
                if (sortedFriends[j] != null && picArray[i] != null)
                {
                    BaseFriendData friend = FriendsManager.GetBySocialId(sortedFriends[j]["pid"].ToString());

                    // For the player's own pid the avatar comes from UserData instead of the
                    // friend lookup.
                    picArray[i].url = (sortedFriends[j]["pid"].ToString() != UserData.instance.socialID ? friend.AvatarUrl : UserData.instance.avatar);
                    picArray[i].transform.parent.parent.Find("Stars").Find("Count").GetComponent<UILabel>().text = sortedFriends[j]["point"].ToString();
                }
            }

            // If the player's avatar is in one of the top three slots, the blue slot is hidden;
            // otherwise the blue slot's url is set to the player's avatar.
            bool coincide = false;
            for (int k = 0; k < picArray.Length; k++)
            {
                if (k < 3 && picArray[k].url == UserData.instance.avatar)
                {
                    coincide = true;
                }

                if (picArray[k].url != string.Empty)
                {
                    picArray[k].gameObject.SetActive(true);
                }
                else
                {
                    picArray[k].transform.parent.parent.gameObject.SetActive(false);
                }
            }

            if (coincide)
            {
                picArray[3].transform.parent.parent.gameObject.SetActive(false);
            }
            else
            {
                picArray[3].url = UserData.instance.avatar;
            }

            // Only slots whose container is still active in the hierarchy after the hiding above
            // are counted.
            foreach (var place in picArray)
            {
                if (place.transform.parent.parent.gameObject.activeInHierarchy == true)
                {
                    activeBoardCount++;
                }
            }

            if (activeBoardCount == 0)
            {
                toggle.GetComponent<UIToggle>().value = false;
            }

            // The toggle is also hidden and switched off when post notifications are off for the
            // user.
            if (!UserData.instance.postsNotification)
            {
                toggle.gameObject.SetActive(false);
                toggle.GetComponent<UIToggle>().value = false;
            }
        }
        else
        {
            gameObject.SetActive(false);
        }

        RepositionItems(Screen.orientation);
    }
}
