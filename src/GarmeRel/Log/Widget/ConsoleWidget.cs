using System;
using UnityEngine;
using UnityEngine.UI;

namespace Garmerel.Log.Widget
{
	/// <summary>
	/// The message types of Unity's LogType, by the same names.
	/// </summary>
	public enum EConsoleType
	{
		Log,
		Warning,
		Error,
		Assert,
		Exception
	}

	/// <summary>
	/// Lists the log while open, a row per message in its type's colour; a row's button shows the
	/// whole message and its stack trace.
	/// </summary>
	public class ConsoleWidget : HUDWidget
	{
		[Serializable]
		public class OutputColor
		{
			public Color Log = Color.white;
			public Color Warning = Color.yellow;
			public Color Error = Color.red;
		}

		public OutputColor outputColor = new OutputColor();
		public ConsoleItemView itemPrefab;
		public Transform content;
		public Text detailText;

		public override void Initialize()
		{
			DebugCallback.DebugCallback.logCallback += HandleLog;
		}

		private void OnDestroy()
		{
			DebugCallback.DebugCallback.logCallback -= HandleLog;
		}

		private void HandleLog(string message, string stackTrace, LogType type)
		{
			ConsoleItem item = new ConsoleItem(message, stackTrace, (EConsoleType)Enum.Parse(typeof(EConsoleType), type.ToString()), outputColor);
			ConsoleItemView view = Instantiate(itemPrefab, content);
			view.item = item;
			view.label.text = item.StripMessage;
			view.label.color = item.Color;
			view.button.onClick.AddListener(() => detailText.text = item.Message + "\n" + item.StackTrace);
		}
	}
}
