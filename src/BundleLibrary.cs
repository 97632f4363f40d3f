using System;
using Newtonsoft.Json.Linq;

/// <summary>
/// The asset bundle holding a zone's map, downloaded when the map is not among the resources.
/// crc is a decimal number.
/// </summary>
[Serializable]
public class BundleLibItem : LibItem
{
	public string url;
	public string crc;
	public int zoneID;

	public BundleLibItem(JToken source) : base(source)
	{
		url = (string)source["url"];
		crc = (string)source["crc"];
		zoneID = (int)source["zone_id"];
	}
}

/// <summary>
/// The zone map bundles, from the library's "bundles" section.
/// </summary>
public class BundleLibrary : LibraryBase<BundleLibItem>
{
	public static BundleLibrary instance;

	public BundleLibrary(JToken source) : base(source, i => new BundleLibItem(i))
	{
	}

	/// <summary>
	/// Null when the zone has no bundle.
	/// </summary>
	public BundleLibItem GetItemByZone(int zoneId)
	{
		return items.Find(i => i.zoneID == zoneId);
	}

	public bool isBundleZone(int zoneId)
	{
		return GetItemByZone(zoneId) != null;
	}
}
