/*
 * The paid services as the game uses them: the shop shows the store's prices and an unpaid purchase
 * ends in the transaction-failed dialog; a paid one (set by the test) grants its rewards once; a
 * watched video pays its reward; a cloud save with more progress is offered for restore and loaded.
 */
using System.IO;
using System.Linq;
using Titan.DialogStates;
using Titan.Managers;
using Titan.Serialization;
using UnityEngine;
using Xunit;

namespace Titan.Tests
{
	/// <summary>
	/// Each test drives the game through scripted commands: a Phone runs lines such as "wait",
	/// "tap" and "screen", and the returned text is split on "state: " so each "screen" dump can be
	/// checked on its own. One test instead calls IabManager directly, advances the scene with
	/// Scene.Frames and restores the shared player, billing flag and catalogue file in a finally
	/// block. The cloud tests read or write player.bin under play_games_saves with
	/// BinarySerializer, keeping GlobalSettings first and the Player second. The "engine"
	/// collection stops xUnit from running these tests in parallel with the others in that
	/// collection.
	/// </summary>
	[Collection("engine")]
	public class ServicesTests
	{
		/// <summary>
		/// Every phone-based test runs this script first, so its own commands start past the three
		/// intro screens.
		/// </summary>
		static readonly string[] Intro = { "wait 3", "tap btn_introNext1", "tap btn_introNext2", "tap btn_introNext3", "wait 1" };
		/// <summary>
		/// The catalogue has a single SKU, so only the first price label gets a value.
		/// </summary>
		const string Catalogue = "{\"currency_secondary_1\":{\"price\":0.99,\"currency\":\"EUR\"}}";

		/// <summary>
		/// The file must be written before Run, because the intro is where the game starts; for a
		/// bare file name GetDirectoryName gives an empty string and CreateDirectory gets the save
		/// folder itself.
		/// </summary>
		static Phone NewPhone(string file, string text)
		{
			Phone phone = new Phone();
			Directory.CreateDirectory(Path.Combine(phone.SaveFolder, Path.GetDirectoryName(file)));
			File.WriteAllText(Path.Combine(phone.SaveFolder, file), text);
			phone.Run(Intro);
			return phone;
		}

		[Fact]
		public void AnUnpaidPurchaseEndsInTheTransactionFailedDialogAndGrantsNothing()
		{
			Phone phone = NewPhone("billing_catalogue.json", Catalogue);
			// screens[0] holds the output before the first dump, so screens[1] is the shop and
			// screens[2] is the screen after the offer is tapped.
			string[] screens = phone.Run("wait 3", "tap btn_secondaryCurrency", "wait 1", "screen", "tap btn_option1", "tap btn_defaultOffer", "wait 1", "screen").Split("state: ");
			Assert.Contains("txt_price1 \"0.99 EUR\"", screens[1]);
			Assert.Contains("txt_price2 \"\"", screens[1]);
			Assert.Contains("dialog: DialogState_TransactionFailed", screens[2]);
			// Asserting the balance text at "20" after the failed dialog shows that nothing was
			// credited.
			Assert.Contains("txt_secondaryCurrency \"20\"", screens[2]);
			Assert.Contains("event iap_failed", phone.File("firebase_analytics.log"));
		}

		[Fact]
		public void APaidPurchaseGrantsItsRewardsOnceThroughIabManager()
		{
			GameManager game = Scene.AtHome();
			string catalogue = Path.Combine(Application.persistentDataPath, "billing_catalogue.json");
			File.WriteAllText(catalogue, Catalogue);
			// The flag makes the billing call succeed; it is cleared in finally because the engine
			// is shared with later tests.
			Prime31.GoogleIAB.paid = true;
			try
			{
				Player player = PlayerManager.Instance.CurrentPlayer;
				long gems = player.SecondaryCurrency;
				// Single also fails the test unless the SKU has exactly one reward.
				int reward = IabManager.Instance.SkuToInAppPurchaseContent[SkuMap.CURRENCY_SECONDARY_1].iapRewards.Single().value;
				IabManager.Instance.PurchaseProduct(SkuMap.CURRENCY_SECONDARY_1);
				// The purchase completes through frame updates, so the dialog and balance are
				// checked only after four frames.
				Scene.Frames(4);
				Assert.IsType<DialogState_PurchaseComplete>(game.CurrentDialogState);
				Assert.Equal(gems + reward, player.SecondaryCurrency);
				Assert.True(player.IsPayingUser);

				// Consuming the same product must leave the balance at gems + reward, so the
				// reward is paid only once.
				IabManager.Instance.ConsumeProduct(SkuMap.CURRENCY_SECONDARY_1);
				Scene.Frames(4);
				Assert.Equal(gems + reward, player.SecondaryCurrency);
				Assert.Empty(Scene.Exceptions);
			}
			finally
			{
				Prime31.GoogleIAB.paid = false;
				File.Delete(catalogue);
				PlayerManager.Instance.CurrentPlayer.IsPayingUser = false;
				Scene.AtHome();
			}
		}

		[Fact]
		public void AWatchedVideoPaysItsReward()
		{
			Phone phone = NewPhone("remote_config.json", "{\"video_reward_level_treshold\":1}");
			string[] screens = phone.Run("wait 3", "screen", "tap watchVideo", "tap btn_watch", "wait 1", "screen").Split("state: ");
			Assert.Contains("watchVideoBadgeText \"3\"", screens[1]);
			Assert.Contains("dialog: DialogState_WatchVideo", screens[2]);
			Assert.Contains("txt_VideosRemainingValue \"2\"", screens[2]);
			// This fails only when both balance texts show these values at the same time; a change
			// in either one passes.
			Assert.False(screens[2].Contains("txt_primaryCurrency \"1 000\"") && screens[2].Contains("txt_secondaryCurrency \"20\""), "no reward was paid");
			Assert.Contains("event video_watched", phone.File("firebase_analytics.log"));
		}

		[Fact]
		public void SignedInToGooglePlayEverySaveGoesToTheCloud()
		{
			Phone phone = new Phone();
			phone.Run(Intro);
			// The last two taps open the debug menu and press one of its generated action buttons,
			// addressed by its hierarchy path.
			string output = phone.Run("wait 3", "tap options", "screen", "tap btn_GameCenter", "wait 1", "screen", "tap debugMenuButton", "tap GameManager/DebugManager/debugMenuPanel/debugMenuTemplateActionButton(Clone)#4", "wait 1");
			string[] screens = output.Split("state: ");
			Assert.Contains("btn_GameCenter \"Sign in\"", screens[1]);
			Assert.DoesNotContain("btn_GameCenter \"Sign in\"", screens[2]);
			Assert.NotNull(Scene.Game);
			Player cloud = new Player();
			// The cloud copy is read in the order it was written, GlobalSettings before the
			// Player.
			BinarySerializer read = new BinarySerializer(Path.Combine(phone.SaveFolder, "play_games_saves", "player.bin"));
			read.Deserialize(new GlobalSettings());
			read.Deserialize(cloud);
			Assert.Equal(2000, cloud.PrimaryCurrency);
		}

		[Fact]
		public void ACloudSaveWithMoreProgressIsOfferedForRestoreAndLoaded()
		{
			Phone phone = new Phone();
			phone.Run(Intro);
			/* Another device of the same account saved a player with four levels done. */
			Assert.NotNull(Scene.Game);
			Player other = new Player { MaxLevelCompleted = 4 };
			other.AddPrimaryCurrency(4321);
			string cloud = Path.Combine(phone.SaveFolder, "play_games_saves", "player.bin");
			Directory.CreateDirectory(Path.GetDirectoryName(cloud));
			// The restore reads this file in the same order: settings, player, stats and remote
			// config values, then the buffer is written out.
			BinarySerializer save = new BinarySerializer(cloud);
			save.Serialize(new GlobalSettings());
			save.Serialize(other);
			save.Serialize(StatsManager.Instance);
			save.Serialize(RemoteConfig.Instance.values);
			save.WriteBufferToFile();

			string[] screens = phone.Run("wait 3", "tap options", "tap btn_GameCenter", "wait 1", "screen", "tap btn_loadGame", "tap btn_yes", "wait 1", "screen").Split("state: ");
			Assert.Contains("dialog: DialogState_RestoreGame", screens[1]);
			// MaxLevelCompleted 4 is shown as "Level 5", the level after the last one done.
			Assert.Contains("cloud_maxLevel \"Level 5\"", screens[1]);
			Assert.Contains("cloud_primaryCurrency \"4321\"", screens[1]);
			// After loading, the home screen shows the same 4321 with a space separating the
			// thousands.
			Assert.Contains("txt_primaryCurrency \"4 321\"", screens[2]);
			Player loaded = new Player();
			// The restored player is checked in the local player.bin at the root of the save
			// folder, not in the cloud copy.
			BinarySerializer local = new BinarySerializer(Path.Combine(phone.SaveFolder, "player.bin"));
			local.Deserialize(new GlobalSettings());
			local.Deserialize(loaded);
			Assert.Equal(4, loaded.MaxLevelCompleted);
		}
	}
}
