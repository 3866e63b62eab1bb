/*
 * Save and load: player.bin written in GameManager's order (GlobalSettings, Player with its quests,
 * StatsManager, RemoteConfig values) and read back, as a file, a cloud copy, an empty first start,
 * truncated bytes, on pause and across a restart of the app.
 */
using System.IO;
using Titan;
using Titan.Managers;
using Titan.Match;
using Titan.Serialization;
using UnityEngine;
using Xunit;

namespace Titan.Tests
{
	/// <summary>
	/// The collection keeps these tests from running in parallel with others that read or write the
	/// shared save file.
	/// </summary>
	[Collection("engine")]
	public class SaveLoadTests
	{
		static string SaveFile { get { return Path.Combine(Application.persistentDataPath, "player.bin"); } }

		[Fact]
		public void GlobalSettingsComeBackFromTheSaveFile()
		{
			// A random folder under the temp path gives each run a file that no other test
			// touches.
			string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "player.bin");
			GlobalSettings saved = new GlobalSettings { AppWasRated = true, LastLevelIdWhenRateThisAppWasShown = 12, NumberOfTimesRateThisAppWasShown = 3 };
			saved.LocalNotificationIds.Add(4);
			BinarySerializer writer = new BinarySerializer(path);
			// Serialize fills the writer's buffer and WriteBufferToFile writes it; a second
			// serializer on the same path then reads it into a new object.
			writer.Serialize(saved);
			writer.WriteBufferToFile();

			GlobalSettings loaded = new GlobalSettings();
			new BinarySerializer(path).Deserialize(loaded);

			Assert.True(loaded.AppWasRated);
			Assert.Equal(12, loaded.LastLevelIdWhenRateThisAppWasShown);
			Assert.Equal((byte)3, loaded.NumberOfTimesRateThisAppWasShown);
			Assert.Equal(new[] { 4 }, loaded.LocalNotificationIds);
		}

		/* The values a save must keep, set (or, with other = true, changed) on the live objects. */
		static void SetProgress(bool other)
		{
			Player player = PlayerManager.Instance.CurrentPlayer;
			// n is 1 for the values a save must keep and 0 for the changed ones: with other false,
			// the rate count is 4, stars 3, high score 4321, boosters 4, upgrade 2, music off, tip
			// 1, quest 9, best breakout score 5555 and the Save Me price 77; with other true these
			// become 5, 0, 0, 0, 0, on, 0, 0, 0 and 70.
			int n = other ? 0 : 1;
			GlobalSettings.Instance.NumberOfTimesRateThisAppWasShown = (byte)(5 - n);
			player.AddPrimaryCurrency(other ? 100 : -100);
			player.AddSecondaryCurrency(other ? 10 : -10);
			player.GetLevelData(2).levelCompleted = !other;
			player.GetLevelData(2).starsCount = (byte)(3 * n);
			player.GetLevelData(2).highScore = 4321 * n;
			player.BoosterFireBall = (byte)(4 * n);
			player.SetPowerUpUpgradeLevel(PowerUp.PowerUpType.FireBall, (byte)(2 * n));
			player.AudioMusicEnabled = other;
			player.SetTutorialTipData(3, n);
			QuestManager.Instance.Quests[0].CurrentAmount = 9 * n;
			StatsManager.Instance.ReportMaxBreakoutScore(5555 * n);
			RemoteConfig.Instance.values.saveme_price = 70 + 7 * n;
		}

		[Fact]
		public void ASaveReadBackInGameManagersOrderKeepsTheValues()
		{
			GameManager game = Scene.AtHome();
			// The 200 coins and 20 gems are added first so the −100 and −10 of SetProgress(false)
			// do not take the balances below zero.
			PlayerManager.Instance.CurrentPlayer.AddPrimaryCurrency(200);
			PlayerManager.Instance.CurrentPlayer.AddSecondaryCurrency(20);
			SetProgress(false);
			long coins = PlayerManager.Instance.CurrentPlayer.PrimaryCurrency, gems = PlayerManager.Instance.CurrentPlayer.SecondaryCurrency;
			game.SaveGame();
			Scene.Frames(1);
			// The save file's bytes, read one frame after SaveGame, serve as the cloud copy.
			byte[] cloudCopy = File.ReadAllBytes(SaveFile);
			// Changing every value before the load makes each assert below show a value that came
			// back from the copy.
			SetProgress(true);

			game.OnCloudGameDownloaded(cloudCopy);
			game.LoadDownloadedCloudGame();

			Player player = PlayerManager.Instance.CurrentPlayer;
			Assert.Equal((byte)4, GlobalSettings.Instance.NumberOfTimesRateThisAppWasShown);
			Assert.Equal(coins, player.PrimaryCurrency);
			Assert.Equal(gems, player.SecondaryCurrency);
			Assert.True(player.GetLevelData(2).levelCompleted);
			Assert.Equal((byte)3, player.GetLevelData(2).starsCount);
			Assert.Equal(4321, player.GetLevelData(2).highScore);
			Assert.Equal((byte)4, player.BoosterFireBall);
			Assert.Equal((byte)2, player.GetPowerUpUpgradeLevel(PowerUp.PowerUpType.FireBall));
			Assert.False(player.AudioMusicEnabled);
			Assert.Equal(1, player.GetTutorialTipData(3));
			Assert.Equal(9, QuestManager.Instance.Quests[0].CurrentAmount);
			Assert.Equal(5555, StatsManager.Instance.MaxBreakoutScore);
			Assert.Equal(77, RemoteConfig.Instance.values.saveme_price);
			Assert.Empty(Scene.Exceptions);
		}

		[Fact]
		public void AnEmptyFirstStartBufferLeavesANewPlayer()
		{
			Assert.NotNull(Scene.Game);
			// The path points into a random folder that does not exist, so nothing is read and
			// both objects keep their first-start defaults, such as two fire-ball boosters and the
			// cloud block on.
			BinarySerializer firstStart = new BinarySerializer(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "player.bin"));
			GlobalSettings settings = new GlobalSettings();
			Player player = new Player();

			firstStart.Deserialize(settings);
			firstStart.Deserialize(player);

			Assert.True(settings.ShouldBlockCloudSaveGame);
			Assert.Equal(0, player.MaxLevelCompleted);
			Assert.False(player.GetLevelData(1).levelCompleted);
			Assert.Equal((byte)2, player.BoosterFireBall);
			Assert.True(player.ShowWatchVideoTutorial);
		}

		[Fact]
		public void TruncatedBytesThrowAndACloudCopyOfThemChangesNothing()
		{
			GameManager game = Scene.AtHome();
			BinarySerializer writer = new BinarySerializer(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
			writer.Serialize(GlobalSettings.Instance);
			// The length returned here covers only the settings, because the player has not been
			// written yet.
			writer.GetBuffer(out long settingsSize);
			PlayerManager.Instance.SavePlayer(writer);
			// Keeping the settings and just 12 bytes of the player lets the settings read in full,
			// while the player read runs out of bytes and throws EndOfStreamException.
			byte[] truncated = new byte[settingsSize + 12];
			System.Array.Copy(writer.GetBuffer(out long _), truncated, truncated.Length);

			BinarySerializer reader = new BinarySerializer(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
			reader.FillBuffer(truncated);
			reader.Deserialize(new GlobalSettings());
			Assert.Throws<EndOfStreamException>(() => reader.Deserialize(new Player()));

			long coins = PlayerManager.Instance.CurrentPlayer.PrimaryCurrency;
			// After the cut copy the cloud block flag must be cleared, with the coins unchanged
			// and no dialog open.
			GlobalSettings.Instance.ShouldBlockCloudSaveGame = true;
			game.OnCloudGameDownloaded(truncated);
			Assert.False(GlobalSettings.Instance.ShouldBlockCloudSaveGame);
			Assert.Equal(coins, PlayerManager.Instance.CurrentPlayer.PrimaryCurrency);
			Assert.Null(game.CurrentDialogState);
		}

		[Fact]
		public void PauseSavesAtOnce()
		{
			Scene.AtHome();
			GlobalSettings.Instance.LastLevelIdWhenRateThisAppWasShown = 4242;
			PlayerLoop.SendToAll("OnApplicationPause", true);
			GlobalSettings saved = new GlobalSettings();
			// The file is read before any frame has run after the pause, so 4242 can be there only
			// if the pause handler wrote the save at once.
			new BinarySerializer(SaveFile).Deserialize(saved);
			PlayerLoop.SendToAll("OnApplicationPause", false);
			Scene.Frames(2);
			Assert.Equal(4242, saved.LastLevelIdWhenRateThisAppWasShown);
		}

		[Fact]
		public void ProgressSurvivesARestart()
		{
			Phone phone = new Phone();
			phone.Run("wait 3");
			// These debug menu buttons are named by their paths; the asserts show that tapping
			// them leaves 2 000 coins and 1 020 gems.
			string coins = "GameManager/DebugManager/debugMenuPanel/debugMenuTemplateActionButton(Clone)#4", gems = "GameManager/DebugManager/debugMenuPanel/debugMenuTemplateActionButton(Clone)#5";
			string first = phone.Run("wait 3", "tap debugMenuButton", "tap " + coins, "tap " + gems, "screen");
			Assert.Contains("txt_primaryCurrency \"2 000\"", first);
			Assert.Contains("txt_secondaryCurrency \"1 020\"", first);

			// A third run on the same save must show the same amounts on Home.
			string second = phone.Run("wait 3", "screen");
			Assert.Contains("Home(Clone)/currencyBar/btn_primaryCurrency/txt_primaryCurrency \"2 000\"", second);
			Assert.Contains("Home(Clone)/currencyBar/gems/txt_secondaryCurrency \"1 020\"", second);
		}
	}
}
