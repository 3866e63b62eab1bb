/*
 * The plain slips of the dialogs, the UI and the managers (issue 15), each mended rule shown through the
 * game's own flow: on a phone (the host with a save of its own) or in the shared in-process scene.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Titan.DialogStates;
using Titan.Managers;
using Titan.Ui;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Titan.Tests
{
	public class DialogSlipsPhoneTests
	{
		/* A phone past its first session, at Home on the next start; with unlocked, every level opened from the debug menu. */
		static Phone Started(bool unlocked)
		{
			Phone phone = new Phone();
			phone.Run("wait 2");
			if (unlocked)
				phone.Run("wait 3", "tap GameManager/DebugManager/debugMenuTemplateActionButton(Clone)", "wait 1");
			return phone;
		}

		/* A purchase the store holds from an earlier session, found when billing starts. */
		static void LeftoverPurchase(Phone phone, string sku)
		{
			File.WriteAllText(Path.Combine(phone.SaveFolder, "billing_catalogue.json"), "{\"currency_secondary_1\":{\"price\":0.99,\"currency\":\"EUR\"},\"bundle_1_a\":{\"price\":2.99,\"currency\":\"EUR\"}}");
			File.WriteAllText(Path.Combine(phone.SaveFolder, "billing_purchases.json"), "[{\"productId\":\"" + sku + "\",\"developerPayload\":\"x\",\"purchaseState\":0}]");
		}

		[Fact]
		public void AWatchedVideoPays()
		{
			string screen = Started(true).Run("wait 3", "tap btn_ok", "wait 1", "tap watchVideo", "wait 1", "tap btn_watch", "wait 2", "screen");
			Assert.Contains("dialog: DialogState_WatchVideo", screen);
			Assert.Contains("txt_rewardValue \"x ", screen);
			Assert.Contains("watchVideoBadgeText \"2\"", screen);
		}

		[Fact]
		public void ASeenBreakoutTipLeavesTheFirstHomeOfARunItsPrompts()
		{
			Assert.Contains("dialog: DialogState_BoosterUnlocked", Started(true).Run("wait 3", "screen"));
		}

		[Fact]
		public void ALeftoverPurchaseIsCreditedAndConsumedOnce()
		{
			Phone phone = Started(false);
			LeftoverPurchase(phone, "currency_secondary_1");
			string screen = phone.Run("wait 3", "screen");
			Assert.Contains("txt_gemAmount \"x 10\"", screen);
			Assert.Contains("txt_secondaryCurrency \"30\"", screen);
			Assert.DoesNotContain("OnConsumePurchaseFailedEvent", phone.File("firebase_analytics.log"));
		}

		[Fact]
		public void APayingUsersFirstTapOnGemPackOneStartsThePurchase()
		{
			Phone phone = Started(false);
			LeftoverPurchase(phone, "bundle_1_a");
			string screen = phone.Run("wait 3", "tap btn_secondaryCurrency", "wait 1", "tap btn_option1", "wait 2", "screen");
			Assert.Contains("dialog: DialogState_TransactionFailed", screen);
		}
	}

	[Collection("engine")]
	public class DialogSlipsTests
	{
		static void Tap(string name)
		{
			UiButton button = PlayerLoop.RootGameObjects().SelectMany(g => g.GetComponentsInChildren<UiButton>()).First(b => b.name == name);
			Program.Press(button);
			Scene.Frames(1);
		}

		/* The game saved and its copy loaded back over the running game, as a downloaded cloud save is. */
		static void Reload(GameManager game)
		{
			game.SaveGame();
			Scene.Frames(1);
			game.OnCloudGameDownloaded(File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "player.bin")));
			game.LoadDownloadedCloudGame();
		}

		[Fact]
		public void ThePadControlsTipShownAfterTheIntroPlaysItsDefaultState()
		{
			Scene.AtHome();
			Animator animator = Scene.Root("Match(Clone)").GetComponentsInChildren<TutorialTip_PadControls>(true).Single().GetComponentsInChildren<Animator>(true).Single(a => a.name == "padControlsAnimator");
			Assert.Equal(Animator.StringToHash("Default"), typeof(Animator).GetField("playedState", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(animator));
		}

		[Fact]
		public void AnEquippedPadSurvivesAReload()
		{
			GameManager game = Scene.AtHome();
			Player player = PlayerManager.Instance.CurrentPlayer;
			game.OpenDialog(DialogStateEnum.DialogState_Settings);
			if (player.EquippedPadId == 1)
				Tap("btn_MagneticPad");
			Tap("btn_MagneticPad");
			Assert.Equal(1, player.EquippedPadId);
			Tap("btn_MagneticPad");
			game.CloseCurrentDialog();
			Reload(game);
			Assert.Equal(0, PlayerManager.Instance.CurrentPlayer.EquippedPadId);
			Assert.Empty(Scene.Exceptions);
		}

		[Fact]
		public void ASaveLoadedOverTheGameHoldsEachGemAndNotificationOnce()
		{
			GameManager game = Scene.AtHome();
			PlayerManager.Instance.CurrentPlayer.GetLevelData(3).gemBricksCollected.Add(7);
			GlobalSettings.Instance.LocalNotificationIds.Add(5);
			int gems = PlayerManager.Instance.CurrentPlayer.GetLevelData(3).gemBricksCollected.Count, ids = GlobalSettings.Instance.LocalNotificationIds.Count;
			Reload(game);
			Assert.Equal(gems, PlayerManager.Instance.CurrentPlayer.GetLevelData(3).gemBricksCollected.Count);
			Assert.Equal(ids, GlobalSettings.Instance.LocalNotificationIds.Count);
			PlayerManager.Instance.CurrentPlayer.GetLevelData(3).gemBricksCollected.Remove(7);
			GlobalSettings.Instance.LocalNotificationIds.Remove(5);
		}

		[Fact]
		public void ASeenTimeLimitBadgeLeavesTheObjectiveTextVisible()
		{
			Scene.AtHome();
			PlayerManager.Instance.CurrentPlayer.SetTutorialTipData((int)TutorialTip.TutorialTipType.NewLevelTypeBadge_TimeLimit, 1);
			LevelManager.Instance.LoadLevel(9);
			Scene.Frames(2);
			Assert.Equal(1f, GameManager.Instance.CurrentDialogState.GetComponentsInChildren<Text>().Single(t => t.name == "txt_levelObjective").color.a);
			Scene.AtHome();
		}

		[Fact]
		public void TheSaveMeCountdownEndingStopsTheMatchMusic()
		{
			GameManager game = Scene.AtHome();
			LevelManager.Instance.LoadLevel(2);
			Scene.Frames(2);
			Tap("btn_play");
			Scene.Frames(2);
			Assert.True(AudioManager.Instance.globalAudioObjects.matchMusicAO.IsMusicPlaying());
			game.OpenDialog(DialogStateEnum.DialogState_SaveMe);
			for (int n = 0; n < 900 && game.CurrentDialogState is DialogState_SaveMe; n++)
				Scene.Frames(1);
			Assert.IsType<DialogState_LevelTree_Postmatch>(game.CurrentDialogState);
			Assert.False(AudioManager.Instance.globalAudioObjects.matchMusicAO.IsMusicPlaying());
			Scene.AtHome();
		}
	}
}
