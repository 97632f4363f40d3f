using System;
using UnityEngine;
using UnityEngine.UI;

namespace Garmerel.Log
{
	/// <summary>
	/// The debug HUD of debug builds: openButton shows the node panel and CloseHUD hides it. The
	/// events let the scene lock itself while the panel is open; widgets stay up after it closes.
	/// </summary>
	public class HUDDelegate : MonoBehaviour
	{
		public static HUDDelegate Instance { get; private set; }

		public event Action OnShowEvent;
		public event Action OnHideEvent;

		public Button openButton;
		public GameObject nodesPanel;
		public RootNode[] rootNodes;

		private void Awake()
		{
			Instance = this;
			DontDestroyOnLoad(gameObject);
			if (!Debug.isDebugBuild)
			{
				gameObject.SetActive(false);
			}
		}

		private void Start()
		{
			openButton.onClick.AddListener(ShowHUD);
			nodesPanel.SetActive(false);
			foreach (RootNode rootNode in rootNodes)
			{
				if (rootNode.isActiveOnStart)
				{
					rootNode.node.nodeButton.onClick.Invoke();
				}
			}
		}

		public void ShowHUD()
		{
			nodesPanel.SetActive(true);
			if (OnShowEvent != null)
				OnShowEvent();
		}

		public void CloseHUD()
		{
			nodesPanel.SetActive(false);
			if (OnHideEvent != null)
				OnHideEvent();
		}
	}
}
