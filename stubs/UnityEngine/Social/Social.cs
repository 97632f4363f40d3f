// Stand-in for Unity's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms): a settable active platform; by default a local one kept in memory.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	/// <summary>
	/// Only the members the game uses; Unity's ILocalUser also derives from IUserProfile, with a
	/// user name and id.
	/// </summary>
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportScore(long score, string board, Action<bool> callback);
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void ShowAchievementsUI();
		void ShowLeaderboardUI();
	}

	// The default platform: a user who signs in when asked; a signed-in user's scores and progress are recorded in memory.
	public sealed class Local : ISocialPlatform
	{
		sealed class User : ILocalUser
		{
			public bool authenticated { get; private set; }
			public void Authenticate(Action<bool> callback)
			{
				authenticated = true;
				if (callback != null) Engine.Post(() => callback(true));
			}
		}

		public ILocalUser localUser { get; } = new User();
		public List<(string board, long score)> ReportedScores { get; } = new List<(string, long)>();
		public List<(string achievement, double progress)> ReportedProgress { get; } = new List<(string, double)>();

		// Only a signed-in user's reports are taken.
		public void ReportScore(long score, string board, Action<bool> callback)
		{
			bool ok = localUser.authenticated;
			if (ok) ReportedScores.Add((board, score));
			if (callback != null) Engine.Post(() => callback(ok));
		}
		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			bool ok = localUser.authenticated;
			if (ok) ReportedProgress.Add((achievementID, progress));
			if (callback != null) Engine.Post(() => callback(ok));
		}
		public void ShowAchievementsUI() { }
		public void ShowLeaderboardUI() { }
	}
}

namespace UnityEngine
{
	public static class Social
	{
		public static ISocialPlatform Active { get; set; } = new Local();
		public static ILocalUser localUser => Active.localUser;
		public static void ReportScore(long score, string board, Action<bool> callback) => Active.ReportScore(score, board, callback);
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) => Active.ReportProgress(achievementID, progress, callback);
		public static void ShowAchievementsUI() => Active.ShowAchievementsUI();
		public static void ShowLeaderboardUI() => Active.ShowLeaderboardUI();
	}
}
