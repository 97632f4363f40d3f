/*
 * Shows all friends in an infinite scrolling list, app users first and then the rest. The list is
 * built in OnOpened. Load stores an optional close callback and a public click callback; this
 * class does not invoke the click callback itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
   
public class FriendsWindowController : WindowController {

	[SerializeField]
	GameObject closeBtn;

	[SerializeField]
	GameObject itemPrefab;

	[SerializeField]
	InfiniteListPopulator infiniteList;

	Action onCloseCallback;
	public Action<string, FriendsWindowController> onClickCallback;

	protected override void Start()
	{
		base.Start();

		UIEventListener.Get(closeBtn).onPress += OnCloseClick;

		Open();
	}

	protected override void OnOpened ()
	{
		base.OnOpened ();

		LoadItems();
	}

	public void Load(Action onCloseCallback, Action<string, FriendsWindowController> onClickCallback)
	{
		this.onCloseCallback = onCloseCallback;
		this.onClickCallback = onClickCallback;
	}

	/// <summary>
	/// Joins the two friend lists into an ArrayList for the populator. Loading is shown and hidden
	/// within the same call.
	/// </summary>
	private void LoadItems ()
	{		WindowsManager.instance.ShowLoading ();
		List<BaseFriendData> appFriends = FriendsManager.appFriendsList;
		List<BaseFriendData> nonAppFriends = FriendsManager.nonAppFriendsList;
		List<BaseFriendData> allFriends = new List<BaseFriendData> ();

		allFriends.AddRange (appFriends);
		allFriends.AddRange (nonAppFriends);

		infiniteList.Load (new System.Collections.ArrayList (allFriends));

		WindowsManager.instance.HideLoading (true);
	}

	/// <summary>
	/// The caller's callback runs before the base close handling.
	/// </summary>
	protected override void OnClosed ()
	{
		if (onCloseCallback != null)
		{
			onCloseCallback();
		}

		base.OnClosed ();
	}

	/// <summary>
	/// Closes on press-down rather than on release.
	/// </summary>
	void OnCloseClick (GameObject btn, bool isPressed)
	{
		if (isPressed)
		{
			Close();
		}
	}
}
