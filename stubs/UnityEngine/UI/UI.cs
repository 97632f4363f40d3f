// Stand-in for Unity's UnityEngine.UI components used here (Text, Image, Button, Dropdown, InputField): state and events, no drawing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Text : MonoBehaviour
	{
		[SerializeField] string m_Text = "";
		[SerializeField] Font m_Font;
		public Color color = Color.white;
		public string text { get => m_Text; set => m_Text = value ?? ""; }
		public Font font { get => m_Font; set => m_Font = value; }
	}

	public class Image : MonoBehaviour
	{
		[SerializeField] Sprite m_Sprite;
		Sprite m_OverrideSprite;
		public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
		public Sprite overrideSprite { get => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; set => m_OverrideSprite = value; }
	}

	public class Button : MonoBehaviour
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
		public ButtonClickedEvent onClick => m_OnClick;
	}

	public class InputField : MonoBehaviour
	{
		[SerializeField] string m_Text = "";
		public string text { get => m_Text; set => m_Text = value ?? ""; }
	}

	public class Dropdown : MonoBehaviour
	{
		[Serializable] public class DropdownEvent : UnityEvent<int> { }
		[Serializable] public class OptionData
		{
			public string text;
			public OptionData(string text) { this.text = text; }
		}

		[SerializeField] Text m_CaptionText;
		[SerializeField] List<OptionData> m_Options = new List<OptionData>();
		[SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

		public Text captionText { get => m_CaptionText; set { m_CaptionText = value; RefreshShownValue(); } }
		public DropdownEvent onValueChanged => m_OnValueChanged;

		public void AddOptions(List<string> options)
		{
			m_Options.AddRange(options.Select(o => new OptionData(o)));
			RefreshShownValue();
		}

		public void RefreshShownValue()
		{
			// The caption always shows the first option, because this stub keeps no selected
			// value. Unity shows the option at the dropdown's value.
			if (m_CaptionText != null) m_CaptionText.text = m_Options.Count > 0 ? m_Options[0].text : "";
		}
	}
}
