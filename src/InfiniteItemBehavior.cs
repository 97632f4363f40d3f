/*
 * Drives one recycled row of InfiniteListPopulator's scrolling list: it hands data to a load
 * callback and reports clicks by data index. While the list moves it checks whether its label is
 * inside the panel, disabling its collider when off screen and asking the populator to reuse the
 * row.
 */
using UnityEngine;
using System;

public class InfiniteItemBehavior : MonoBehaviour
{
	public UILabel label;
	public UIPanel panel;
	public InfiniteListPopulator listPopulator;
	
	public int itemNumber;
	public int itemDataIndex;
	public Action<System.Object> loadProcess;
	
	private BoxCollider thisCollider;
	private bool isVisible = true;

	void Awake()
	{
		transform.localScale = Vector3.one;
    }
	
    // Use this for initialization
	void Start()
	{
		thisCollider = GetComponent<BoxCollider>();
	}
	
	// Update is called once per frame
	void Update()
	{
		// Checks only while the scroll view has vertical momentum, so a resting list does no
		// visibility work.
		if (Mathf.Abs(listPopulator.draggablePanel.currentMomentum.y) > 0.0f) {
			CheckVisibilty();
		}
	}

    public void Load(System.Object data)
    {
        if(loadProcess != null)
            loadProcess(data);
    }
	
	public bool verifyVisibility() {
		return panel.IsVisible(label);
	}
	
	void OnClick()
	{
		listPopulator.itemClicked(itemDataIndex);
	}
	
	void CheckVisibilty() {
		bool lOnScreen = panel.IsVisible(label);
		if (lOnScreen != isVisible) {
			isVisible = lOnScreen;
			thisCollider.enabled = isVisible;
			if (!isVisible) {
				StartCoroutine(listPopulator.ItemIsInvisible(itemNumber));
			}
		}
	}
}
