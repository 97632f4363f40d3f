/*
 * Builds friend records from JSON in one of two layouts. Entries with a "level" key are read as
 * game-server records whose fields are all optional. Other entries are read as social-platform
 * records, and their avatar and id keys depend on the current platform. BaseFriendData holds the
 * display fields, which only subclasses can set. FriendData adds progress, mobile and life-sending
 * state. ConcatFriends lets a server record take display data from a platform record.
 */
using Newtonsoft.Json.Linq;

public class BaseFriendData
{
		public string FirstName { get; protected set; }
		public string LastName { get; protected set; }
		public string Name { get; protected set; }
		public bool IsOnline { get; protected set; }
		public string AvatarUrl { get; protected set; }
		public string SocialId { get; protected set; }
}

public class FriendData : BaseFriendData
{
		public FriendData(JToken source)
		{
				// The presence of "level" alone decides the layout, whatever its value.
				if (source["level"] != null )
				{
						ServerFriendData(source);
				}
				else
				{
						SocialFriendData(source);
				}
				// Every record starts able to send a life, whichever layout it came from.
				CanSendLife = true;
		}

		public int Level { get; private set; }
		public int SumStars { get; private set; }
		public bool HasMobile { get; private set; }

		public bool Social {get; private set; }
		public bool CanSendLife {get; set; }

		private void ServerFriendData(JToken source)
		{
				// Each field is set only if its key exists. A caught exception is logged, and
				// fields already read keep their values. Name is never set on this path.
				try {
				if (source["platform_first_name"] != null)
				{
						FirstName = (string)source["platform_first_name"];
				}
				if (source["platform_last_name"] != null)
				{
						LastName = (string)source["platform_last_name"];
				}
				if (source["online"] != null)
				{
						// Only the exact text "yes" counts as online.
						IsOnline = (string) source["online"] == "yes";
				}
				if (source["platform_id"] != null)
				{
						SocialId = (string) source["platform_id"];
				}
				if (source["level"] != null)
				{
						Level = (int) source["level"];
				}
				if (source["summary_stars"] !=null)
				{
						SumStars = (int)source["summary_stars"];
				}
				// The avatar is taken from the first element's "link" only when the value exists,
				// is not the text "null", is not empty, and is an array with at least one element.
				if (source["platform_avatar_info"] != null && (source["platform_avatar_info"]).ToString() != "null")
				{
						if ((source["platform_avatar_info"]).ToString() != string.Empty)
						{
								var links = (JArray) source["platform_avatar_info"];
								if (links.Count > 0)
								{
										AvatarUrl = (links[0]["link"]).ToString();
								}
						}
				}
				if (source["mobile"] != null)
				{
						// Any "mobile" key marks the friend as mobile, whatever its value.
						HasMobile = true;
				}
				}
				catch (System.Exception e)
				{
						UnityEngine.Debug.Log("Friend load error: " +  e.Message);
				}
		}

		private void SocialFriendData(JToken source)
		{
				FirstName = (string) source["first_name"];
				LastName = (string) source["last_name"];
				Name = (string) source["name"];
				// If no platform branch matches, AvatarUrl and SocialId stay unset.
				if (SettingsManager.IsPlatform(PlatformFB.name))
				{
						AvatarUrl = (string) source["picture"]["data"]["url"];
						SocialId = (string) source["id"];
				}
				else if (SettingsManager.IsPlatform("vk"))
				{
						AvatarUrl = (string) source["photo_50"];
						SocialId = (string) source["id"];
				}
				else if (SettingsManager.IsPlatform("ok"))
				{
						AvatarUrl = (string) source["pic_1"];
						SocialId = (string) source["uid"];
				}
				HasMobile = (source["devices"] != null || (source["has_mobile"] != null && source["has_mobile"].ToString() == "1"));
		}

		public void ConcatFriends(FriendData friend)
		{
			// Only the display fields are copied, so this record keeps its own Level, SumStars,
			// SocialId and mobile flag.
			AvatarUrl = friend.AvatarUrl;
			FirstName = friend.FirstName;
			LastName = friend.LastName;
			Name = friend.Name;
		}
}
