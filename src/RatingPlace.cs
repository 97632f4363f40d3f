/*
 * Holds one leaderboard entry: an avatar DownloadTexture and a points label, with a way to start
 * the avatar load again.
 */
using UnityEngine;

public class RatingPlace : MonoBehaviour
{
    public DownloadTexture dwnTex;
    public UILabel pointsLabel;

    public void SetupPlayerInfo(string url, string points)
    {
        dwnTex.url = url;
        pointsLabel.text = points;
    }

    public void ReloadInfoView()
    {
        // Loads again only when a DownloadTexture is assigned.
        if (dwnTex != null)
            dwnTex.Load();
    }
}
