using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

/// <summary>
/// A store product: amount of hard currency for price (roubles); a special offer also shows
/// fakePrice, the amount struck out. A targetId other than 0 makes it the special offer of that
/// target, not a bank pack.
/// </summary>
[Serializable]
public class BankLibItem : LibItem
{
	public string identifier;
	public int amount;
	public float price;
	public int fakePrice;
	public int targetId;

	public BankLibItem(JToken source) : base(source)
	{
		identifier = (string)source["identifier"];
		amount = (int)source["amount"];
		price = (float)source["price"];
		fakePrice = source.Value<int>("fake_price");
		targetId = source.Value<int>("target_id");
	}
}

/// <summary>
/// The store products, from the library's "bank" section.
/// </summary>
public class BankLibrary : LibraryBase<BankLibItem>
{
	public static BankLibrary instance;

	public BankLibrary(JToken source) : base(source, i => new BankLibItem(i))
	{
	}

	public IEnumerable<string> identifiers
	{
		get { return items.Select(i => i.identifier); }
	}

	public BankLibItem GetByIdentifier(string identifier)
	{
		return items.Find(i => i.identifier == identifier);
	}

	/// <summary>
	/// The bank packs, without the special offers.
	/// </summary>
	public IEnumerable<BankLibItem> GetUsual()
	{
		return items.Where(i => i.targetId == 0);
	}

	/// <summary>
	/// The cheapest bank pack, the base of the discount shown on the others.
	/// </summary>
	public BankLibItem GetMinimal()
	{
		return GetUsual().OrderBy(i => i.price).First();
	}
}
