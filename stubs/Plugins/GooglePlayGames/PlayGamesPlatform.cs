/* Stand-in for Google Play Games (GooglePlayGames, .BasicApi): an interactive sign-in signs in the device's account, a silent one works once that account has signed in and not signed out; achievements' progress and steps are kept in play_games.json under persistentDataPath, and the achievements "UI" logs them. Answers come on the main thread a frame later. */
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;

namespace GooglePlayGames.BasicApi
{
	public enum DataSource { ReadCacheOrNetwork }

	public class PlayGamesClientConfiguration
	{
		internal bool SavedGames;

		public class Builder
		{
			bool savedGames;

			public Builder EnableSavedGames()
			{
				savedGames = true;
				return this;
			}

			public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration { SavedGames = savedGames }; }
		}
	}
}

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		class State
		{
			public bool signed_in_before;
			public Dictionary<string, Achievement> achievements = new Dictionary<string, Achievement>();
		}

		class Achievement
		{
			public double progress;
			public int steps;
		}

		const string File = "play_games.json";
		static PlayGamesPlatform instance;
		readonly PlayGamesClientConfiguration configuration;
		bool authenticated;

		PlayGamesPlatform(PlayGamesClientConfiguration configuration) { this.configuration = configuration; }

		public static void InitializeInstance(PlayGamesClientConfiguration configuration) { instance ??= new PlayGamesPlatform(configuration); }

		public static PlayGamesPlatform Instance { get { return instance ??= new PlayGamesPlatform(new PlayGamesClientConfiguration()); } }

		/* Null unless saved games were enabled in the configuration, as in the plugin. */
		public ISavedGameClient SavedGame { get { return configuration.SavedGames ? new SavedGameClient(() => authenticated) : null; } }

		public bool IsAuthenticated() { return authenticated; }

		public void Authenticate(Action<bool> callback, bool silent)
		{
			bool success;
			lock (PluginState.Sync)
			{
				State s = PluginState.Load<State>(File);
				success = !silent || s.signed_in_before;
				s.signed_in_before |= success;
				PluginState.Save(File, s);
			}
			PluginCallbacks.Post(() =>
			{
				authenticated = success;
				callback(success);
			});
		}

		public void SignOut()
		{
			authenticated = false;
			lock (PluginState.Sync)
			{
				State s = PluginState.Load<State>(File);
				s.signed_in_before = false;
				PluginState.Save(File, s);
			}
		}

		public void ShowAchievementsUI()
		{
			if (!authenticated)
			{
				Debug.Log("Play Games achievements: not signed in");
				return;
			}
			lock (PluginState.Sync)
				foreach (KeyValuePair<string, Achievement> a in PluginState.Load<State>(File).achievements)
					Debug.Log("Play Games achievement " + a.Key + ": " + (a.Value.progress >= 100 ? "unlocked" : a.Value.progress + "%") + ", steps " + a.Value.steps);
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Record(achievementID, a => a.progress = Math.Max(a.progress, progress), callback);
		}

		public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
		{
			Record(achievementID, a => a.steps += steps, callback);
		}

		void Record(string id, Action<Achievement> change, Action<bool> callback)
		{
			bool success = authenticated && !string.IsNullOrEmpty(id);
			if (success)
				lock (PluginState.Sync)
				{
					State s = PluginState.Load<State>(File);
					if (!s.achievements.TryGetValue(id, out Achievement a))
						s.achievements[id] = a = new Achievement();
					change(a);
					PluginState.Save(File, s);
				}
			if (callback != null)
				PluginCallbacks.Post(() => callback(success));
		}
	}
}
