/*
 * Fills a friend slot on a level panel with level, border, name and avatar, either from given
 * values or, through initializeMe, from UserData for the player.
 */
using UnityEngine;

public class FriendLevelPanel : MonoBehaviour {
	[SerializeField] int position;
	[SerializeField] UISprite border;
	[SerializeField] UILabel level;
	[SerializeField] UILabel name;
	[SerializeField] DownloadTexture avatar;
	
	// Use this for initialization
	public void initialize (string name, string url, int level) {
		this.level.text = level.ToString ();
		// The border sprite is fr02_br0 followed by the serialized position, e.g. position 3 gives
		// fr02_br03.
		this.border.spriteName = "fr02_br0" + this.position.ToString ();
		this.name.text = name;

		// A printed width under 7 counts as an empty name.
		if (this.name.width < 7) {
			this.name.text = LocaleManager.instance.GetItem ("label_your_friend");
		}

		avatar.url = url;
		avatar.enabled = true;
	}

	public void initializeMe (int level) {
		this.level.text = level.ToString ();
		this.border.spriteName = "fr02_br0" + this.position.ToString ();
		this.name.text = UserData.instance.name;

		if (this.name.width < 7) {
			name.text = LocaleManager.instance.GetItem ("label_you");
		}

		avatar.url = UserData.instance.avatar;
		avatar.enabled = true;
	}
}
