// Stand-in for Google Play Games plugin 0.9.x saved games (GooglePlayGames.BasicApi.SavedGame): snapshots are files in a folder on this machine
// (env GPG_SAVES_DIR, default <temp>/gpg-saved-games), shared by every data folder as the cloud is shared by a player's devices.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace GooglePlayGames.BasicApi.SavedGame
{
	public enum SavedGameRequestStatus
	{
		Success = 1,
		BadInputError = -4
	}

	public enum SelectUIStatus
	{
		SavedGameSelected = 1,
		UserClosedUI = 2
	}

	public enum ConflictResolutionStrategy
	{
		UseLongestPlaytime = 1
	}

	public interface ISavedGameMetadata
	{
		string Filename { get; }
	}

	public struct SavedGameMetadataUpdate
	{
		public struct Builder
		{
			public Builder WithUpdatedDescription(string description)
			{
				return this;
			}

			public Builder WithUpdatedPlayedTime(TimeSpan playedTime)
			{
				return this;
			}

			public SavedGameMetadataUpdate Build()
			{
				return new SavedGameMetadataUpdate();
			}
		}
	}

	/// <summary>
	/// The data source is the game's own GooglePlayGames.BasicApi.SavedGame.DataSource (src), which this assembly cannot see,
	/// so the parameter is taken as System.Enum (any enum value converts to it); every source reads the same folder.
	/// </summary>
	public interface ISavedGameClient
	{
		void OpenWithAutomaticConflictResolution(string filename, Enum source, ConflictResolutionStrategy resolutionStrategy,
			Action<SavedGameRequestStatus, ISavedGameMetadata> callback);

		void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);

		void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI,
			Action<SelectUIStatus, ISavedGameMetadata> callback);

		void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
			Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
	}

	class FolderSavedGameClient : ISavedGameClient
	{
		class Metadata : ISavedGameMetadata
		{
			public string Filename { get; set; }
			public bool IsOpen;
		}

		internal static string Folder
		{
			get
			{
				var dir = Environment.GetEnvironmentVariable("GPG_SAVES_DIR");
				return string.IsNullOrEmpty(dir) ? Path.Combine(Path.GetTempPath(), "gpg-saved-games") : dir;
			}
		}

		static string PathOf(string filename)
		{
			return Path.Combine(Folder, filename + ".sav");
		}

		public void OpenWithAutomaticConflictResolution(string filename, Enum source, ConflictResolutionStrategy resolutionStrategy,
			Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			Engine.Post(() =>
			{
				if (string.IsNullOrEmpty(filename))
					callback(SavedGameRequestStatus.BadInputError, null);
				else
					callback(SavedGameRequestStatus.Success, new Metadata { Filename = filename, IsOpen = true });
			});
		}

		public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
		{
			Engine.Post(() =>
			{
				var open = metadata as Metadata;
				if (open == null || !open.IsOpen)
					completedCallback(SavedGameRequestStatus.BadInputError, null);
				else
					completedCallback(SavedGameRequestStatus.Success, File.Exists(PathOf(open.Filename)) ? File.ReadAllBytes(PathOf(open.Filename)) : new byte[0]);
			});
		}

		/// <summary>No dialog: the player is taken to pick the most recently written save; with none, the dialog is closed.</summary>
		public void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI,
			Action<SelectUIStatus, ISavedGameMetadata> callback)
		{
			Engine.Post(() =>
			{
				var newest = Directory.Exists(Folder)
					? Directory.GetFiles(Folder, "*.sav").OrderByDescending(File.GetLastWriteTimeUtc).FirstOrDefault()
					: null;
				if (newest == null)
					callback(SelectUIStatus.UserClosedUI, null);
				else
					callback(SelectUIStatus.SavedGameSelected, new Metadata { Filename = Path.GetFileNameWithoutExtension(newest) });
			});
		}

		/// <summary>Writes the data; the description and played time of the update are not kept (nothing reads them).</summary>
		public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
			Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			Engine.Post(() =>
			{
				var open = metadata as Metadata;
				if (open == null || !open.IsOpen || updatedBinaryData == null)
				{
					callback(SavedGameRequestStatus.BadInputError, null);
					return;
				}
				Directory.CreateDirectory(Folder);
				File.WriteAllBytes(PathOf(open.Filename), updatedBinaryData);
				open.IsOpen = false;
				callback(SavedGameRequestStatus.Success, new Metadata { Filename = open.Filename });
			});
		}
	}
}
