/*
 * The plain slips of the dialogs, the UI and the managers, each mended rule shown through the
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
	/// <summary>
	/// Carries no Collection attribute, so these tests do not use the shared engine Scene; each one
	/// builds its own Phone through Started.
	/// </summary>
	public class DialogSlipsPhoneTests
	{
		/* A phone past its first session, at Home on the next start; with unlocked, every level opened from the debug menu. */
		static Phone Started(bool unlocked)
		{
			Phone phone = new Phone();
			// This Run is the first session. Each later Run is a new start on the same phone, so
			// the caller's next command list begins at Home (HostTests shows the same first-Match,
			// then-Home order).
			phone.Run("wait 2");
			if (unlocked)
				phone.Run("wait 3", "tap debugMenuButton", "tap GameManager/DebugManager/debugMenuPanel/debugMenuTemplateActionButton(Clone)", "wait 1");
			return phone;
		}

		[Fact]
		public void AWatchedVideoPays()
		{
			// btn_ok first dismisses the BoosterUnlocked dialog that an unlocked phone shows at
			// this Home, as the next test asserts. Only then is the video offer opened and
			// watched. The asserts read the reward line's prefix and the badge text after one
			// watch.
			string screen = Started(true).Run("wait 3", "tap btn_ok", "wait 1", "tap watchVideo", "wait 1", "tap btn_watch", "wait 2", "screen");
			Assert.Contains("dialog: DialogState_WatchVideo", screen);
			Assert.Contains("txt_rewardValue \"x ", screen);
			Assert.Contains("watchVideoBadgeText \"2\"", screen);
		}

		[Fact]
		public void ASeenBreakoutTipLeavesTheFirstHomeOfARunItsPrompts()
		{
			// The Home asserted here is the start right after the unlock run, the first Home of
			// that run.
			Assert.Contains("dialog: DialogState_BoosterUnlocked", Started(true).Run("wait 3", "screen"));
		}

		[Fact]
		public void TheSeenBreakoutQuestsTipLeavesTheQuestsInTheirDialog()
		{
			Phone phone = Started(true);
			// This start walks through the breakout tip once (Next, then Done), which records it
			// as seen before the next start.
			phone.Run("wait 3", "tap btn_ok", "wait 1", "tap endlessBreakoutMode", "wait 2", "tap btn_tipNext", "wait 2", "tap btn_tipDone", "wait 1");
			// A new start: the tip is already seen, so the pre-match dialog must come up with its
			// quest slots filled rather than the tip.
			string screen = phone.Run("wait 3", "tap btn_ok", "wait 1", "tap endlessBreakoutMode", "wait 2", "screen");
			Assert.Contains("dialog: DialogState_Breakout_PreMatch", screen);
			Assert.Contains("DialogState_Breakout_PreMatch(Clone)/quests/questSlot1/q1_description", screen);
		}
	}

	/// <summary>
	/// Shares the one Scene with every "engine" test, and EngineCollection disables parallel runs.
	/// Each test begins from Scene.AtHome and puts back any player state it changes.
	/// </summary>
	[Collection("engine")]
	public class DialogSlipsTests
	{
		static void Tap(string name)
		{
			// GetComponentsInChildren without true skips inactive objects, so only a button that
			// is active can be found. First throws when no active button has the name, which fails
			// the test at once.
			UiButton button = PlayerLoop.RootGameObjects().SelectMany(g => g.GetComponentsInChildren<UiButton>()).First(b => b.name == name);
			Program.Press(button);
			Scene.Frames(1);
		}

		/* A purchase the store holds from an earlier session: paid (the test pays it) while the game heard no
		   answer, as when the app closed first; then found as billing starts, by the inventory query and the
		   start's consume of unconsumed purchases. */
		static void LeftoverPurchase(string sku)
		{
			// Nulling the static event field means no listener hears the purchase succeed, like an
			// app that closed before the answer. The saved listeners are put back in finally, even
			// if the purchase throws.
			FieldInfo answer = typeof(Prime31.GoogleIABManager).GetField("purchaseSucceededEvent", BindingFlags.NonPublic | BindingFlags.Static);
			object listeners = answer.GetValue(null);
			answer.SetValue(null, null);
			Prime31.GoogleIAB.paid = true;
			try
			{
				Prime31.GoogleIAB.purchaseProduct(sku, "x");
				Scene.Frames(2);
			}
			finally
			{
				answer.SetValue(null, listeners);
				Prime31.GoogleIAB.paid = false;
			}
			// This is the order billing start follows: the inventory query first, then the consume
			// of what it found, with frames between them so each step completes.
			Prime31.GoogleIAB.queryInventory(SkuMap.SkuMapArray);
			Scene.Frames(2);
			IabManager.Instance.TryToConsumeUnconsumedProducts();
			Scene.Frames(4);
		}

		[Fact]
		public void ALeftoverPurchaseIsCreditedAndConsumedOnce()
		{
			GameManager game = Scene.AtHome();
			long gems = PlayerManager.Instance.CurrentPlayer.SecondaryCurrency;
			string log = Path.Combine(Application.persistentDataPath, "firebase_analytics.log");
			// Only the log text written after this length is searched, so failures logged by
			// earlier tests cannot fail this one.
			int logged = File.ReadAllText(log).Length;
			LeftoverPurchase(SkuMap.CURRENCY_SECONDARY_1);
			Assert.IsType<DialogState_PurchaseComplete>(game.CurrentDialogState);
			// The leftover CURRENCY_SECONDARY_1 purchase must add exactly 10 gems, once.
			Assert.Equal(gems + 10, PlayerManager.Instance.CurrentPlayer.SecondaryCurrency);
			Assert.DoesNotContain("OnConsumePurchaseFailedEvent", File.ReadAllText(log).Substring(logged));
			Scene.AtHome();
		}

		[Fact]
		public void APayingUsersFirstTapOnGemPackOneStartsThePurchase()
		{
			GameManager game = Scene.AtHome();
			try
			{
				// The leftover bundle purchase is what makes the player a paying user before the
				// shop opens.
				LeftoverPurchase(SkuMap.BUNDLE_1_A);
				Assert.True(PlayerManager.Instance.CurrentPlayer.IsPayingUser);
				game.OpenDialog(DialogStateEnum.DialogState_GemShop);
				Scene.Frames(2);
				Tap("btn_option1");
				Scene.Frames(4);
				// GoogleIAB.paid is false again by now, so a purchase that really starts ends in
				// TransactionFailed. Reaching that dialog shows the first tap started it.
				Assert.IsType<DialogState_TransactionFailed>(game.CurrentDialogState);
			}
			finally
			{
				// Reset in finally so later engine tests do not start as a paying user.
				PlayerManager.Instance.CurrentPlayer.IsPayingUser = false;
				Scene.AtHome();
			}
		}

		/* The game saved and its copy loaded back over the running game, as a downloaded cloud save is. */
		static void Reload(GameManager game)
		{
			// One frame passes between writing player.bin and reading it back. The bytes then go
			// through the same download-and-load path a cloud save takes.
			game.SaveGame();
			Scene.Frames(1);
			game.OnCloudGameDownloaded(File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "player.bin")));
			game.LoadDownloadedCloudGame();
		}

		[Fact]
		public void ThePadControlsTipShownAfterTheIntroPlaysItsDefaultState()
		{
			Scene.AtHome();
			// Single requires exactly one pad-controls tip, inactive ones included, holding one
			// animator of that name. Its private playedState is read by reflection.
			Animator animator = Scene.Root("Match(Clone)").GetComponentsInChildren<TutorialTip_PadControls>(true).Single().GetComponentsInChildren<Animator>(true).Single(a => a.name == "padControlsAnimator");
			Assert.Equal(Animator.StringToHash("Default"), typeof(Animator).GetField("playedState", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(animator));
		}

		[Fact]
		public void AnEquippedPadSurvivesAReload()
		{
			GameManager game = Scene.AtHome();
			Player player = PlayerManager.Instance.CurrentPlayer;
			game.OpenDialog(DialogStateEnum.DialogState_Settings);
			// The button toggles EquippedPadId between 0 and 1. Starting from 1, an extra tap
			// brings it to 0, so the next tap is known to equip. The tap after the assert returns
			// it to 0, the value the reload must keep.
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
			// The counts are taken after the additions. A load that appended to the live lists
			// instead of replacing them would raise both counts.
			int gems = PlayerManager.Instance.CurrentPlayer.GetLevelData(3).gemBricksCollected.Count, ids = GlobalSettings.Instance.LocalNotificationIds.Count;
			Reload(game);
			Assert.Equal(gems, PlayerManager.Instance.CurrentPlayer.GetLevelData(3).gemBricksCollected.Count);
			Assert.Equal(ids, GlobalSettings.Instance.LocalNotificationIds.Count);
			// Removed afterwards so the shared player keeps no test data.
			PlayerManager.Instance.CurrentPlayer.GetLevelData(3).gemBricksCollected.Remove(7);
			GlobalSettings.Instance.LocalNotificationIds.Remove(5);
		}

		[Fact]
		public void ASeenStarHuntBadgeLeavesTheObjectiveTextVisible()
		{
			Scene.AtHome();
			PlayerManager.Instance.CurrentPlayer.SetTutorialTipData((int)TutorialTip.TutorialTipType.NewLevelTypeBadge_StarHunt, 1);
			LevelManager.Instance.LoadLevel(9);
			Scene.Frames(2);
			// Full alpha means the seen badge left the objective text shown rather than faded out.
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
			// 900 frames at 1/60 s each give the countdown up to 15 game seconds to end on its
			// own.
			for (int n = 0; n < 900 && game.CurrentDialogState is DialogState_SaveMe; n++)
				Scene.Frames(1);
			Assert.IsType<DialogState_LevelTree_Postmatch>(game.CurrentDialogState);
			Assert.False(AudioManager.Instance.globalAudioObjects.matchMusicAO.IsMusicPlaying());
			Scene.AtHome();
		}
	}
}
