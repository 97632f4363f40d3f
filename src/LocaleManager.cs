using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// The texts of the library's "locale" section, by key. Before the library loads the instance is
/// empty; a key without a text gives the key itself.
/// </summary>
public class LocaleManager
{
	public static LocaleManager instance = new LocaleManager(null);

	private Dictionary<string, string> texts = new Dictionary<string, string>();

	public LocaleManager(JToken source)
	{
		if (source == null) return;

		foreach (JProperty text in source)
		{
			texts[text.Name] = (string)text.Value;
		}
	}

	public string GetItem(string key)
	{
		string text;
		return texts.TryGetValue(key, out text) ? text : key;
	}

	/// <summary>
	/// The text with its placeholder, e.g. "{n}", replaced by the value.
	/// </summary>
	public string GetItem(string key, string placeholder, int value)
	{
		return GetItem(key).Replace(placeholder, value.ToString());
	}
}
