using System;
using Newtonsoft.Json.Linq;

/// <summary>
/// A market offer: its drops (one boost, or a pack) for price, or for actionPrice each when bought
/// by 5 or 10. The market shows the marketAction offers. An offer without a description is a pack.
/// </summary>
[Serializable]
public class MarketLibItem : LibItem
{
	public Price price;
	public Price actionPrice;
	public Drops drops;
	public bool marketAction;
	/// <summary>
	/// Locale keys.
	/// </summary>
	public string title;
	public string description;

	public MarketLibItem(JToken source) : base(source)
	{
		price = new Price(source["price"]);
		actionPrice = new Price(source["action_price"]);
		drops = new Drops(source["drops"]);
		marketAction = source.Value<bool>("market_action");
		title = (string)source["title"];
		description = (string)source["description"] ?? string.Empty;
	}
}

/// <summary>
/// The market offers, from the library's "market" section.
/// </summary>
public class MarketLibrary : LibraryBase<MarketLibItem>
{
	public static MarketLibrary instance;

	public MarketLibrary(JToken source) : base(source, i => new MarketLibItem(i))
	{
	}

	/// <summary>
	/// The offer, outside the market's action offers, that sells this one boost; null when none
	/// does.
	/// </summary>
	public MarketLibItem GetItemByBoost(int boostId)
	{
		return items.Find(i => !i.marketAction && SellsBoost(i, boostId));
	}

	/// <summary>
	/// The first offer of any kind that sells this one boost.
	/// </summary>
	public MarketLibItem GetItemByBoostIncludingMarketAction(int boostId)
	{
		return items.Find(i => SellsBoost(i, boostId));
	}

	private static bool SellsBoost(MarketLibItem item, int boostId)
	{
		return item.drops.GetBoostItems().Count == 1 && item.drops.GetBoostItems()[0].libItem == boostId;
	}
}
