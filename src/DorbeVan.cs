using System;
using ZalmeNex;

/// <summary>
/// The time helpers under the name some callers use; they are PFExtension's.
/// </summary>
public static class DorbeVan
{
	public static int GetTimestamp() { return PFExtension.GetTimestamp(); }

	public static DateTime TimestampToDateTime(double timestamp) { return PFExtension.TimestampToDateTime(timestamp); }
}
