using UnityEngine;

/// <summary>
/// Settings to the single item of the infinite list
/// </summary>
public class InfiniteItemBehaviorPF : MonoBehaviour
{

		/// <summary>
		/// Bounds in panel-local x outside which the item's grid is turned off.
		/// </summary>
		private const int MAX_VISIBLE = 1000;
		private const int MIN_VISIBLE = -1000;

		// UIWidget which contains the go we're going to hide/show
		public UIWidget widget;

		// Each item must reference the panel we're going to use to determine visibility
		public UIPanel panel;

		// In order to populate the callback for OnClick
		public InfiniteListPopulatorPF listPopulator;

		[SerializeField]
		private GameObject grid;

		/// <summary>
		/// Set by the populator to fill this item with data in Load.
		/// </summary>
		public System.Action<object> loadProcess;

		private bool isVisible = true;

		public int itemNumber;
		public int itemDataIndex;

		/// <summary>
		/// Resets scale, which parenting under a scaled grid could otherwise change.
		/// </summary>
		private void Awake()
		{
			transform.localScale = Vector3.one;
		}

		private void Start()
		{

		}

		// Update is called once per frame
		private void Update()
		{
			CheckVisibilty();
		}

		public void Load(object data)
		{
				if (loadProcess != null)
				{
						loadProcess(data);
				}
		}

		public bool verifyVisibility()
		{
			return panel.IsVisible(widget);
		}

		// OnClick callback, passes this item's data index to the list populator
		private void OnClick()
		{
			if (listPopulator != null)
			{
				listPopulator.itemClicked(itemDataIndex);
			}
		}

		/// <summary>
		/// Forces the grid state; Update's check overrides it on the next frame.
		/// </summary>
		public void CheckVisibilty(bool state)
		{
				grid.SetActive(state);
		}

		/// <summary>
		/// Uses only horizontal position relative to the panel, not panel clipping. SetActive is
		/// called only when the state changes.
		/// </summary>
		private void CheckVisibilty()
		{
				float x = panel.transform.localPosition.x + transform.localPosition.x;
				bool state = MIN_VISIBLE < x && x < MAX_VISIBLE;
				if (state != grid.activeInHierarchy)
				{
						grid.SetActive(state);
				}
		}

}
