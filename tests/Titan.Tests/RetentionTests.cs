/*
 * Bringing players back: while the remote switch is on, the daily reward opens on the first Home of a
 * new day, pays and stays shut for the rest of it; after a long absence the welcome-back reward opens on
 * resume and pays 300 coins once; leaving the app schedules the three re-engagement notifications and
 * coming back cancels them.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Titan.DialogStates;
using Titan.Managers;
using Titan.Serialization;
using UnityEngine;
using Xunit;

namespace Titan.Tests
{
	/// <summary>
	/// The collection keeps these tests from running in parallel with others that drive the same
	/// shared game.
	/// </summary>
	[Collection("engine")]
	public class RetentionTests
	{
		/* Home entered again, from a level's pre-match dialog. */
		static void BackHome()
		{
			PlayerManager.Instance.CurrentPlayer.Energy = Titan.Ui.EnergyController.MaxEnergy;
			// Loading level 2 and leaving its pre-match dialog by the main-menu button makes the
			// game enter Home again, and the daily reward can open on that Home.
			LevelManager.Instance.LoadLevel(2);
			Scene.Frames(30);
			Play.Tap("btn_goToMainMenu");
			Scene.Frames(30);
		}

		static void Pause(bool paused)
		{
			// Every object gets OnApplicationPause, as when the app is sent to the background or
			// brought back; two frames let the handlers act.
			PlayerLoop.SendToAll("OnApplicationPause", paused);
			Scene.Frames(2);
		}

		[Fact]
		public void TheDailyRewardOpensOnlyWhileSwitchedOnOnTheFirstHomeOfANewDayPaysAndStaysShutThatDay()
		{
			GameManager game = Scene.AtHome();
			Player player = PlayerManager.Instance.CurrentPlayer;
			// Activity now but a collection one day ago makes this a new day without a long
			// absence.
			player.TimeOfLastActivity = DateTime.Now.ToBinary();
			player.PreviousDailyRewardCollectionTime = DateTime.Now.AddDays(-1).ToBinary();
			long coins = player.PrimaryCurrency, gems = player.SecondaryCurrency;
			try
			{
				// With the remote switch at 0 no dialog opens; it is set to 1 for the next entry
				// into Home.
				RemoteConfig.Instance.values.daily_reward_enabled = 0;
				BackHome();
				Assert.Null(game.CurrentDialogState);
				RemoteConfig.Instance.values.daily_reward_enabled = 1;

				BackHome();
				Assert.IsType<DialogState_DailyReward>(game.CurrentDialogState);
				Play.Tap("btn_collect");
				Scene.Frames(120);
				Assert.Null(game.CurrentDialogState);
				// The != between the two comparisons holds only when exactly one currency rose:
				// coins up and gems unchanged gives true != false, which is true.
				Assert.True(player.PrimaryCurrency > coins != player.SecondaryCurrency > gems);

				Player saved = new Player();
				BinarySerializer file = new BinarySerializer(Path.Combine(Application.persistentDataPath, "player.bin"));
				// The saved file is read in save order, so GlobalSettings is read first only to
				// move past its bytes before Player.
				file.Deserialize(new GlobalSettings());
				file.Deserialize(saved);
				Assert.Equal(DateTime.Today, DateTime.FromBinary(saved.PreviousDailyRewardCollectionTime).Date);

				// A third Home and a pause and resume on the same day open nothing, because the
				// reward was collected today.
				BackHome();
				Pause(true);
				Pause(false);
				Assert.Null(game.CurrentDialogState);
				Assert.Empty(Scene.Exceptions);
			}
			finally
			{
				Scene.AtHome();
			}
		}

		[Fact]
		public void AfterALongAbsenceTheWelcomeBackRewardOpensAndPaysOnceThenTheDailyRewardComes()
		{
			GameManager game = Scene.AtHome();
			Player player = PlayerManager.Instance.CurrentPlayer;
			try
			{
				Pause(true);
				// While the app is paused, both the last activity and the last collection are set
				// to eight days ago; on resume that opens the welcome-back reward.
				player.TimeOfLastActivity = player.PreviousDailyRewardCollectionTime = DateTime.Now.AddDays(-8).ToBinary();
				long coins = player.PrimaryCurrency;
				Pause(false);
				Assert.IsType<DialogState_ReEngagementReward>(game.CurrentDialogState);
				Play.Tap("btn_collect");
				Assert.Null(game.CurrentDialogState);
				Assert.Equal(coins + 300, player.PrimaryCurrency);

				// Back Home, the daily reward opens because the last collection is also eight days
				// old, and the coins stay at +300, so the welcome-back reward paid only once.
				BackHome();
				Assert.IsType<DialogState_DailyReward>(game.CurrentDialogState);
				Assert.Equal(coins + 300, player.PrimaryCurrency);
				Assert.Empty(Scene.Exceptions);
			}
			finally
			{
				Scene.AtHome();
			}
		}

		[Fact]
		public void LeavingTheAppSchedulesTheReEngagementNotificationsAndComingBackCancelsThem()
		{
			Scene.AtHome();
			PlayerManager.Instance.CurrentPlayer.NotificationsEnabled = true;
			string file = Path.Combine(Application.persistentDataPath, "notifications.json");
			DateTime left = DateTime.Now;
			Pause(true);
			// Pausing writes the scheduled notifications to the file as an array of entries with
			// an id and a due time; Due finds the entry whose id is its type's number plus 1.
			JsonElement[] scheduled = JsonDocument.Parse(File.ReadAllText(file)).RootElement.EnumerateArray().ToArray();
			DateTime Due(NotificationManager.NotificationType type) { return DateTime.Parse(scheduled.Single(n => n.GetProperty("id").GetInt32() == (int)type + 1).GetProperty("due").GetString()); }
			DateTime first = Due(NotificationManager.NotificationType.ReEngagement1), second = Due(NotificationManager.NotificationType.ReEngagement2), last = Due(NotificationManager.NotificationType.ReEngagement3);
			// Example: leaving at 12:00 on Monday needs the first due time after 08:00 on Tuesday
			// and the three due times in rising order; the last must fall no more than a minute
			// short of seven days after leaving.
			Assert.True(left.AddHours(20) < first && first < second && second < last, first + " " + second + " " + last);
			Assert.True(last >= left.AddDays(7).AddMinutes(-1));

			// Resuming must empty both the file and the ids kept in GlobalSettings.
			Pause(false);
			Assert.Empty(JsonDocument.Parse(File.ReadAllText(file)).RootElement.EnumerateArray());
			Assert.Empty(GlobalSettings.Instance.LocalNotificationIds);
		}
	}
}
