// Stand-in for the Google Play Games plugin 0.9.x platform object (GooglePlayGames.PlayGamesPlatform, a UnityEngine.Social platform):
// the device's Play Games account signs in when asked; a signed-in player's leaderboard scores are kept in memory; saved games
// are files in a folder (SavedGame.cs).
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		class LocalUser : ILocalUser
		{
			public bool authenticated { get; set; }

			public void Authenticate(Action<bool> callback)
			{
				Engine.Post(() =>
				{
					authenticated = true;
					callback?.Invoke(true);
				});
			}
		}

		static PlayGamesPlatform _instance;

		/// <summary>Leaderboard scores reported by the signed-in player, in order: leaderboard id and score.</summary>
		public static readonly List<KeyValuePair<string, long>> ReportedScores = new List<KeyValuePair<string, long>>();

		public static PlayGamesPlatform Instance => _instance ?? (_instance = new PlayGamesPlatform());

		public ILocalUser localUser { get; } = new LocalUser();

		/// <summary>Saved games need no sign-in here (the plugin asks for one): the folder is open to every caller.</summary>
		public ISavedGameClient SavedGame { get; } = new FolderSavedGameClient();

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			bool ok = localUser.authenticated;
			Engine.Post(() => callback?.Invoke(ok));
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			bool ok = localUser.authenticated;
			if (ok)
				ReportedScores.Add(new KeyValuePair<string, long>(board, score));
			Engine.Post(() => callback?.Invoke(ok));
		}

		public void ShowAchievementsUI()
		{
		}

		public void ShowLeaderboardUI()
		{
		}
	}
}
