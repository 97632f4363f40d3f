using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// A social post or request: its wall post (message with {level}, picture url, texts), its window
/// texts (locale keys), the request text (with {friend.name}), the gift it carries and the
/// virality sent back when it is accepted (giveViralityID, 0 for none).
/// </summary>
[Serializable]
public class ViralityLibItem : LibItem
{
	/// <summary>
	/// The kind of post or request, by which it is looked up: ViralityType, ViralityLibType,
	/// SocialRequestType. A gift of type 0 is a chest.
	/// </summary>
	public int type;
	/// <summary>
	/// "give" or "ask".
	/// </summary>
	public string viralityType;
	public string wallMessage;
	public string wallPicture;
	public List<string> wallText = new List<string>();
	public string windowTitle;
	public string windowSecondaryText;
	public string viralityTitle;
	public string viralityText;
	public int giveViralityID;
	public Drops drops;

	public ViralityLibItem(JToken source) : base(source)
	{
		type = (int)source["type"];
		viralityType = (string)source["virality_type"];
		wallMessage = (string)source["wall_message"];
		wallPicture = (string)source["wall_picture"];
		windowTitle = (string)source["window_title"];
		windowSecondaryText = (string)source["window_secondary_text"];
		viralityTitle = (string)source["virality_title"];
		viralityText = (string)source["virality_text"];
		giveViralityID = source.Value<int>("give_virality_id");
		drops = new Drops(source["drops"]);

		if (source["wall_text"] != null)
		{
			foreach (JToken text in source["wall_text"])
				wallText.Add((string)text);
		}
	}
}

/// <summary>
/// The posts and requests, from the library's "virality" section.
/// </summary>
public class ViralityLibrary : LibraryBase<ViralityLibItem>
{
	public static ViralityLibrary instance;

	public ViralityLibrary(JToken source) : base(source, i => new ViralityLibItem(i))
	{
	}

	/// <summary>
	/// The first post or request of this type; null when there is none.
	/// </summary>
	public ViralityLibItem GetByType(int type)
	{
		return items.Find(i => i.type == type);
	}
}

/// <summary>
/// Types of the wall posts after a won level.
/// </summary>
public static class ViralityType
{
	public const int TYPE_LEVEL_FIRST_PLACE = 3;
	public const int TYPE_LEVEL_OVERTAKE = 4;
	public const int TYPE_SCORE_OVERTAKE = 5;
	public const int TYPE_SCORE_OVERTAKE_OK = 6;
	public const int TYPE_LEVEL_COMPLETE = 8;
}

/// <summary>
/// Types of the invitations.
/// </summary>
public static class ViralityLibType
{
	public const int NON_FRIENDS = 9;
	public const int ALL_FRIEND = 10;
	public const int WEEK_INVITE = 12;
}

/// <summary>
/// Types of the referral-bonus requests.
/// </summary>
public static class SocialRequestType
{
	public const int horse_bulbulyator = 15;
}
