using System;
using Newtonsoft.Json.Linq;

/// <summary>
/// A currency; its name is the key of the player's balance and of prices and drops.
/// </summary>
[Serializable]
public class CurrencyLibItem : LibItem
{
	public string name;

	public CurrencyLibItem(JToken source) : base(source)
	{
		name = (string)source["name"];
	}
}

/// <summary>
/// The currencies, from the library's "currencies" section. The game has one, id 2, "currency".
/// </summary>
public class CurrencyLibrary : LibraryBase<CurrencyLibItem>
{
	public static CurrencyLibrary instance;

	/// <summary>
	/// The names of all currencies; set from the library when it loads.
	/// </summary>
	public static string[] CURRENCY = { "currency" };

	public CurrencyLibrary(JToken source) : base(source, i => new CurrencyLibItem(i))
	{
		CURRENCY = items.ConvertAll(i => i.name).ToArray();
	}
}

/// <summary>
/// Currency ids of the bank and the partner-app reward.
/// </summary>
public static class Currency
{
	public const int Hard = 2;
	public const int Supergem = 2;
}

/// <summary>
/// Currency ids of the money labels.
/// </summary>
public static class CurrencyType
{
	public const int GOLD = 2;
	public const int Soft = 2;
}
