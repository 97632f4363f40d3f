using UnityEngine;
using UnityEngine.UI;

namespace Garmerel.Log
{
	/// <summary>
	/// An entry of the debug HUD. Its button turns a Toggle node on and off, which opens and closes
	/// its widget, and runs OnClick of a Button node. Each time the HUD opens the node shows only
	/// where IsVisible allows.
	/// </summary>
	public class HUDNode : MonoBehaviour
	{
		public NodeType nodeType;
		public Button nodeButton;
		/// <summary>
		/// Made under the HUD root while a Toggle node is on, so it stays up when the HUD closes.
		/// </summary>
		public Widget.HUDWidget widgetPrefab;

		private Widget.HUDWidget _widget;
		private bool _isOn;

		public HUDNode()
		{
		}

		protected void Awake()
		{
			nodeButton.onClick.AddListener(OnNodeButtonClick);
		}

		protected void Start()
		{
			HUDDelegate.Instance.OnShowEvent += UpdateVisibility;
			UpdateVisibility();
		}

		protected void OnDestroy()
		{
			HUDDelegate.Instance.OnShowEvent -= UpdateVisibility;
		}

		private void OnNodeButtonClick()
		{
			if (nodeType == NodeType.Toggle)
			{
				_isOn = !_isOn;
				OnToggle(_isOn);
			}
			else
			{
				OnClick();
			}
		}

		private void UpdateVisibility()
		{
			gameObject.SetActive(IsVisible());
		}

		/// <summary>
		/// A node without a widget only switches its state.
		/// </summary>
		public virtual void OnToggle(bool isOn)
		{
			if (widgetPrefab == null)
				return;

			if (isOn)
			{
				_widget = Instantiate(widgetPrefab, HUDDelegate.Instance.transform);
				_widget.ParentNode = this;
				_widget.Initialize();
			}
			else if (_widget != null)
			{
				_widget.OnDismiss();
			}
		}

		public virtual void OnClick()
		{
			Debug.Log("HUD: " + name);
		}

		public virtual bool IsVisible()
		{
			return true;
		}
	}
}
