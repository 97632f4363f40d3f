/*
 * Shows the player's list of virality messages as a draggable grid and reports accepted or
 * cancelled ones back to the server. CheckServerConnection waits briefly, then either shows a
 * network or authorization notice or starts LoadItems, whose callback builds one MessageController
 * child per entry and recomputes the scroll limit. UpdateOrientation swaps the drag surface
 * between the portrait and landscape backgrounds, restores the saved vertical offset and resizes
 * the message widths. OnBackClick sends the collected accept and cancel ids before showing the
 * map, and ApplyDrop grants a message's drops and may show a confirm dialog built from a follow-up
 * text.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Newtonsoft.Json.Linq;
using System;
using Garmerel.Native.Crossplatform;
using System.Text.RegularExpressions;
using static TALTETRA.Request;

public class MessagePanel : MonoBehaviour
{
	[SerializeField] private UITexture backLandscape;
	[SerializeField] private UITexture backPortait;
	/// <summary>
	/// Whichever background is active for the current orientation; it carries the drag listener and
	/// is null until the first UpdateOrientation.
	/// </summary>
	private GameObject back;
	[SerializeField] private GameObject backBtn;

	[SerializeField] private GameObject top;
	[SerializeField] private GameObject settingsBtn;
	
	[SerializeField] public GameObject contentWindows;
	/// <summary>
	/// Spacing between message windows; -220 gives a step of 220 in WindowMovedCentr and the
	/// maxPositionY formula.
	/// </summary>
	public static float distanceWindow = -220;
	/// <summary>
	/// Static, so the last snapped offset survives across panel instances and is restored on
	/// orientation change.
	/// </summary>
	private static float contentPositionY;
	public static float maxPositionY;

	public int countMessage;

	[SerializeField] private UILabel exceptionLabel;
	[SerializeField] private Texture avatarSystemUser;

	[SerializeField] private UIGrid grid;
	[SerializeField] private GameObject itemPrefab;

	/// <summary>
	/// Filled by code outside this class; joined with commas and sent only when the back button is
	/// pressed.
	/// </summary>
	public List<string> acceptIds = new List<string> ();
	public List<string> cancelIds = new List<string> ();
	
	private const string SYSTEM_USER = "500";
	
	private static Action<TALTETRA.Request.ResponseStatus, string> wq = null;

	public void UpdateOrientation(ScreenOrientation newOrientation)
	{
		if (back != null) {
			back.SetActive (false);
			UIEventListener.Get (back).onDrag -= ScrollerWindows;
		}

		contentWindows.transform.localPosition = new Vector3 (contentWindows.transform.localPosition.x, contentPositionY);
		if (newOrientation == ScreenOrientation.Portrait || newOrientation == ScreenOrientation.PortraitUpsideDown) 
		{
			back = backPortait.gameObject; 
		} 
		else 
		{

			back = backLandscape.gameObject;
		}
		BoxCollider boxBack = back.GetComponent<BoxCollider> ();
		// The panel's local position is converted to pixels and doubled with sign flipped to get
		// the collider size, and the height is then reduced by 250.
		Vector2 sizePixel = NGUIMath.ScreenToPixels (new Vector2(transform.localPosition.x, transform.localPosition.y), transform) * -2;
		boxBack.size = new Vector3(sizePixel.x, sizePixel.y - 250);
		back.SetActive (true);
		UIEventListener.Get (back).onDrag += ScrollerWindows;

		ScaleWindowsMessage ();
	}

	private void ScaleWindowsMessage() 
	{
		List<Transform> items = grid.GetChildList ();
		foreach (Transform item in items) 
		{
			// Portrait gives every message background a width of 600; any other orientation gives
			// 700.
			int widthSize = Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown ? 600 : 700;
			item.GetComponent<MessageController> ().background.width = widthSize;
		}
	}

	private void ScrollerWindows(GameObject back, Vector2 delta) 
	{
		// Dragging moves content only while y is above -50 and below maxPositionY; once y leaves
		// that range, further drags are ignored rather than clamped.
		if (contentWindows.transform.localPosition.y > -50) {
			if (contentWindows.transform.localPosition.y < maxPositionY)
				contentWindows.transform.localPosition += new Vector3 (0, delta.y);
		}
	}

	private void WindowMovedCentr(int roundPos)
	{
		// The operators evaluate as (rounded |y| % 220) * roundPos, so the snap branch runs when y
		// is a multiple of 220 or roundPos is 0; for y = -440 the remainder is 0 and y is set to
		// 220 * roundPos.
		if (Mathf.RoundToInt (Mathf.Abs (contentWindows.transform.localPosition.y)) % Mathf.Abs (distanceWindow) * roundPos != 0) 
		{
			if (contentWindows.transform.localPosition.y > maxPositionY) 
			{
				// Past the scroll limit the content eases 10% per call toward maxPositionY - 50;
				// otherwise it eases 30% per call toward the target slot.
				contentWindows.transform.localPosition = Vector3.Lerp (contentWindows.transform.localPosition, new Vector3 (contentWindows.transform.localPosition.x, maxPositionY - 50), 0.1f);
			} 
			else 
			{
				contentWindows.transform.localPosition = Vector3.Lerp (contentWindows.transform.localPosition, new Vector3 (contentWindows.transform.localPosition.x, -distanceWindow * roundPos), 0.3f);
			}
		} 
		else 
		{
			contentWindows.transform.localPosition = new Vector3 (contentWindows.transform.localPosition.x, -distanceWindow * roundPos);
			contentPositionY = contentWindows.transform.localPosition.y;
		}
	}
	private IEnumerator CheckServerConnection()
	{
		// The short delay runs before the network and sync checks, so the notice or load starts
		// 0.2 s after the coroutine begins.
		yield return new WaitForSeconds(0.2f);
		if (!DeviceInfo.IsNetworkAvailable())
		{
			exceptionLabel.text = LocaleManager.instance.GetItem("check-network-connection");
			exceptionLabel.enabled = true;
		}
		else if (!SettingsManager.IsSynchronized)
		{
			exceptionLabel.text = LocaleManager.instance.GetItem("authorization-required");
			exceptionLabel.enabled = true;
		}
		else
		{
			exceptionLabel.enabled = false;
			LoadItems ();
		}
	}

	private IEnumerator OnLoaded()
	{
		// Repositioning waits until the end of the frame so the items added in the same frame are
		// laid out.
		yield return new WaitForEndOfFrame();
		grid.Reposition();
	}

	private void OnBackClick(GameObject btn)
	{
		// The ids must be sent before the map is shown, as this is the only place they are
		// submitted.
		SendRequestOnServer ();
		SceneManager.instance.ShowMap();
	}

	private void LoadItems()
	{
		WindowsManager.instance.ShowLoading ();
		TALTETRA.RequestVirality.Get(OnViralityItemsGet);
	}


	private void OnViralityItemsGet(TALTETRA.Request.ResponseStatus status, string response)
	{
		// Loading is hidden before any early return, so an error or missing grid still clears the
		// spinner.
		WindowsManager.instance.HideLoading (true);

		if (grid == null)
			return;

		if (status == TALTETRA.Request.ResponseStatus.ERROR) 
		{
			return;
		}
		
		JToken jsonData = JToken.Parse( response);

		if (jsonData ["response"] ["error"] != null) {
			return;
		} 

		JArray list = (JArray)jsonData ["response"] ["data"];
		
		UserData.instance.ViralityCount = list.Count;
		
		// Scroll limit grows by one window step per extra message; with 4 messages it is 220 * 3 +
		// 50 = 710.
		maxPositionY = Mathf.Abs (distanceWindow) * (UserData.instance.ViralityCount - 1) + 50;
		
		foreach (JToken jToken in list) 
		{
			MessageController item = NGUITools.AddChild(grid.gameObject, itemPrefab).GetComponent<MessageController>();
			JObject data = (JObject)jToken; 
			
			int viralityID = (int)data.GetValue ("virality_id");

			item.viralityID = viralityID;
			
			string notificationID = data.GetValue("id").ToString();
			item.notificationID = notificationID;

			string friendID = data.GetValue("from_user_id").ToString();
			item.friend_id = friendID;
			
			// Messages from the id "500" use the fixed system avatar and the library text for
			// their virality id instead of the sender's action and avatar.
			if (friendID == SYSTEM_USER) 
			{
				item.SetSystemAvatar(avatarSystemUser);				
				item.SetSystemMessage ( ViralityLibrary.instance.GetItem(viralityID).viralityText);
			} 
			else 
			{
				string action = data.GetValue ("action").ToString();
				item.SetPresentLabel(action);
				
				BaseFriendData friend = FriendsManager.GetBySocialId (friendID);
				
				// An avatar is set only for a nonzero id whose friend record is found and has a
				// non-empty URL; otherwise the item keeps its prefab avatar.
				if (friendID != "0" && friend != null && !string.IsNullOrEmpty (friend.AvatarUrl)) 
				{
					string avatarURL = friend.AvatarUrl;
					item.SetAvatar (avatarURL);
				}
				
				item.CheckSystemMessage ();
			}

			// The item's expiry is based on the creation value minus 5, with the other two
			// arguments at 0.
			item.SetTimeToExpire ((int)data.GetValue ("creation") - 5, 0, 0);
		}
		
		ScaleWindowsMessage ();
		
		GridIsNull ();
		
		StartCoroutine(OnLoaded());
	}

	private void SendRequestOnServer()
	{
		DebugLogger.StepTracking("Mail", "SendRequestOnServer");
		if (!DeviceInfo.IsNetworkAvailable())
		{
			return;
		}
		
		if (!SettingsManager.IsSynchronized)
		{
			return;
		}

		if (acceptIds.Count != 0) 
		{
			// Accepted and cancelled ids go as two separate comma-joined requests with no
			// callback, so their results are not observed here.
			string ids = string.Join (",", acceptIds.ToArray ());
			TALTETRA.RequestVirality.Accept (ids, null);
		} 
		if (cancelIds.Count != 0) 
		{
			string ids = string.Join (",", cancelIds.ToArray ());
			TALTETRA.RequestVirality.Cancel (ids, null);
		}
	}

	public static void GetPresentsCount()
    {
		// Unlike SendRequestOnServer, this checks sync before network; either failure silently
		// skips the count update.
		if (!SettingsManager.IsSynchronized) 
		{
			return;
		}
		
		if (!DeviceInfo.IsNetworkAvailable())
    	{
        	return;
    	}
        
		TALTETRA.RequestVirality.Get(OnViralityGet);
    }

    /// <summary>
    /// Only updates ViralityCount; no grid items are created by this path.
    /// </summary>
    static void OnViralityGet(TALTETRA.Request.ResponseStatus status, string response)
    {
		DebugLogger.StepTracking("Mail", string.Format("OnViralityGet status {0} response {1}", status, response));
		
		if (status == ResponseStatus.OK) {
			JToken jsonData = JToken.Parse (response);
			
			if (jsonData ["response"] ["error"] != null) 
				return;
			
			JArray list = (JArray)jsonData ["response"] ["data"];
			
			UserData.instance.ViralityCount = list.Count;
		}
    }

	/// <summary>
	/// Items lying below boundCondition slide up by one cell height over 0.25 s; an empty grid
	/// instead shows the no-gifts notice.
	/// </summary>
	public void ResortGrid(float boundCondition){
		List<Transform> items = grid.GetChildList ();
		if (items.Count == 0) {
			Debug.LogWarning("ARRAY SIZE IS NULL");
			exceptionLabel.enabled = true;
			exceptionLabel.text = LocaleManager.instance.GetItem("no-gifts");
		}
		foreach (Transform item in items) 
		{
			if (item.localPosition.y < boundCondition) 
			{
				TweenPosition.Begin(item.gameObject, 0.25f, item.transform.localPosition + new Vector3(0, grid.cellHeight, 0));
			}
		}
	}

	private void GridIsNull()
	{
		List<Transform> items = grid.GetChildList();
		if (items.Count == 0)
		{
			exceptionLabel.enabled = true;
			exceptionLabel.text = LocaleManager.instance.GetItem("no-gifts");
		}
	}
	
	public void ApplyDrop(ViralityLibItem libItem, string friendID)
	{
		// Drops are applied and every boost item plus any second-currency amount is logged before
		// saving, so the save includes them.
		UserData.instance.ApplyDrops(libItem.drops);
		foreach (var boostItem in libItem.drops.GetBoostItems())
		{
			LogTable.AddTransactionGifts(LogTable.TransactionType.VIRALITY, boostItem.libItem, boostItem.count);
		}
	
		if(libItem.drops.GetCurrency2Count() > 0)
		{
			LogTable.AddTransactionGifts(LogTable.TransactionType.VIRALITY, 0, libItem.drops.GetCurrency2Count());
		}
		
		LogTable.AddTransactionVirality(libItem.id, true, friendID, UserData.instance.socialID, "accept");
		UserData.instance.Save(true);
		
		// A giveViralityID of 0 means no follow-up message, so no dialog is shown.
		if (libItem.giveViralityID == 0)
			return;
		
		ViralityLibItem item = ViralityLibrary.instance.GetItem(libItem.giveViralityID);

		// Pattern dot matches any one character, so the friend-name placeholder is replaced even
		// if its middle character differs.
		string notificationMessage = Regex.Replace(item.viralityText, @"{friend.name}", UserData.instance.firstName);
		// Leftover braces mean further markup: bracketed segments are removed for sex "2" or "0"
		// and replaced by the shown letter otherwise, then every brace and colon is stripped.
		if (notificationMessage.Contains("}"))
		{
			if (UserData.instance.sex == "2" || UserData.instance.sex == "0")				
				notificationMessage = Regex.Replace(notificationMessage, @"\[([^]]*)\]", string.Empty);
			else
				notificationMessage = Regex.Replace(notificationMessage, @"\[([^]]*)\]", "а");
			
			notificationMessage = notificationMessage.Replace("{", string.Empty);
			notificationMessage = notificationMessage.Replace(":", string.Empty);
			notificationMessage = notificationMessage.Replace("}", string.Empty);
		}
		
		
		// Confirming only logs the text and shows the loading overlay; OnNotificationDone is the
		// matching handler that hides it.
		Action action = ()=>{
			Debug.Log("FINAL = " + notificationMessage);
			
			WindowsManager.instance.ShowLoading();
		};
		
		string finalMessage = LocaleManager.instance.GetItem("request-confirm").Replace("{text}", notificationMessage);
		WindowsManager.instance.ShowConfirm("Title", finalMessage, action, null, "Confirm");		
	}

	
	private void OnNotificationDone(string response)
	{
		WindowsManager.instance.HideLoading(true);

	}
	
}
