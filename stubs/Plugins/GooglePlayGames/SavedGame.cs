/* Stand-in for Google Play Games saved games (GooglePlayGames.BasicApi.SavedGame): each saved game is play_games_saves/<name>.bin with its metadata (description, played time, last change) in <name>.json under persistentDataPath; another device's save is a file written there. The select "UI" logs the saves and is closed. Answers come on the main thread a frame later. */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames.BasicApi.SavedGame
{
	public enum SavedGameRequestStatus { Success = 1, AuthenticationError = -3, BadInputError = -4 }

	public enum SelectUIStatus { UserClosedUI = 2, AuthenticationError = -3 }

	public enum ConflictResolutionStrategy { UseUnmerged }

	public interface ISavedGameMetadata
	{
		string Filename { get; }
		string Description { get; }
		TimeSpan TotalTimePlayed { get; }
		DateTime LastModifiedTimestamp { get; }
	}

	public interface ISavedGameClient
	{
		void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
		void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
		void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
		void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI, Action<SelectUIStatus, ISavedGameMetadata> callback);
	}

	public struct SavedGameMetadataUpdate
	{
		internal string Description;
		internal TimeSpan? PlayedTime;

		public class Builder
		{
			SavedGameMetadataUpdate update;

			public Builder WithUpdatedDescription(string description)
			{
				update.Description = description;
				return this;
			}

			public Builder WithUpdatedPlayedTime(TimeSpan newPlayedTime)
			{
				update.PlayedTime = newPlayedTime;
				return this;
			}

			public SavedGameMetadataUpdate Build() { return update; }
		}
	}

	class SavedGameMetadata : ISavedGameMetadata
	{
		public string Filename { get; set; }
		public string Description { get; set; }
		public TimeSpan TotalTimePlayed { get; set; }
		public DateTime LastModifiedTimestamp { get; set; }
	}

	class SavedGameClient : ISavedGameClient
	{
		const string Folder = "play_games_saves/";
		readonly Func<bool> authenticated;

		internal SavedGameClient(Func<bool> authenticated) { this.authenticated = authenticated; }

		/// <summary>
		/// Source and resolutionStrategy are ignored, since each name maps to one local file and no
		/// conflict can arise.
		/// </summary>
		public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			SavedGameMetadata metadata = null;
			SavedGameRequestStatus status = Check(!string.IsNullOrEmpty(filename));
			if (status == SavedGameRequestStatus.Success)
				lock (PluginState.Sync)
				{
					metadata = PluginState.Load<SavedGameMetadata>(Folder + filename + ".json");
					metadata.Filename = filename;
				}
			PluginCallbacks.Post(() => callback(status, metadata));
		}

		public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			SavedGameMetadata saved = metadata as SavedGameMetadata;
			SavedGameRequestStatus status = Check(saved != null && updatedBinaryData != null);
			if (status == SavedGameRequestStatus.Success)
				lock (PluginState.Sync)
				{
					saved.Description = updateForMetadata.Description ?? saved.Description;
					saved.TotalTimePlayed = updateForMetadata.PlayedTime ?? saved.TotalTimePlayed;
					saved.LastModifiedTimestamp = DateTime.Now;
					File.WriteAllBytes(PluginState.PathOf(Folder + saved.Filename + ".bin"), updatedBinaryData);
					PluginState.Save(Folder + saved.Filename + ".json", saved);
				}
			PluginCallbacks.Post(() => callback(status, saved));
		}

		public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
		{
			byte[] data = null;
			SavedGameRequestStatus status = Check(metadata != null);
			if (status == SavedGameRequestStatus.Success)
				lock (PluginState.Sync)
				{
					string path = PluginState.PathOf(Folder + metadata.Filename + ".bin");
					data = File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
				}
			PluginCallbacks.Post(() => completedCallback(status, data));
		}

		/// <summary>
		/// ShowCreateSaveUI and showDeleteSaveUI are ignored; nothing can be created, deleted or
		/// picked, so no metadata is ever returned.
		/// </summary>
		public void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI, Action<SelectUIStatus, ISavedGameMetadata> callback)
		{
			if (!authenticated())
			{
				PluginCallbacks.Post(() => callback(SelectUIStatus.AuthenticationError, null));
				return;
			}
			Debug.Log("Play Games: " + uiTitle);
			lock (PluginState.Sync)
				foreach (string file in Directory.GetFiles(Path.GetDirectoryName(PluginState.PathOf(Folder + "x")), "*.json").Take((int)maxDisplayedSavedGames))
				{
					SavedGameMetadata m = PluginState.Load<SavedGameMetadata>(Folder + Path.GetFileName(file));
					Debug.Log("Saved game " + Path.GetFileNameWithoutExtension(file) + ": " + m.Description + ", played " + m.TotalTimePlayed + ", changed " + m.LastModifiedTimestamp);
				}
			PluginCallbacks.Post(() => callback(SelectUIStatus.UserClosedUI, null));
		}

		SavedGameRequestStatus Check(bool input)
		{
			return !authenticated() ? SavedGameRequestStatus.AuthenticationError : input ? SavedGameRequestStatus.Success : SavedGameRequestStatus.BadInputError;
		}
	}
}
