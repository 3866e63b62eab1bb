/*
 * The currency bar: its plus buttons open the coin shop, the gem shop and the energy refill; coins
 * picked up in a match are counted on the bar and given to the player when the match is won; a life
 * comes back once RefillEnergyCooldown has passed, with the timer to the next one and the heart at rest.
 */
using System;
using System.Linq;
using Titan.DialogStates;
using Titan.GameStates;
using Titan.Managers;
using Titan.Match;
using Titan.Misc;
using Titan.Ui;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Titan.Tests
{
	/// <summary>
	/// Sharing the engine collection, these tests run one after another with the other engine
	/// tests, never in parallel, since all drive the one scene and its singletons.
	/// </summary>
	[Collection("engine")]
	public class CurrencyBarTests
	{
		/// <summary>
		/// Reads the label's text from any child Text, inactive ones too; Single fails the test
		/// when no child, or more than one, has that name.
		/// </summary>
		static string Shown(Component bar, string name)
		{
			return bar.GetComponentsInChildren<Text>(true).Single(t => t.name == name).text;
		}

		[Fact]
		public void ThePlusButtonsOpenTheCoinShopTheGemShopAndTheEnergyRefill()
		{
			GameManager game = Scene.AtHome();
			EnergyController lives = HomeGameState.Instance.UiController.CurrencyContainerController.EnergyController;
			// The energy plus button starts out not interactable at Home, and Tap only finds
			// interactable buttons, so the refill dialog is reached only after a life is taken
			// away below.
			Assert.False(lives.EnergyButton.interactable);
			try
			{
				Play.Tap("btn_primaryCurrency");
				Assert.IsType<DialogState_CoinShop>(game.CurrentDialogState);
				// Each shop is closed before the next tap, so the dialog asserted next is the one
				// that tap opened.
				game.CloseCurrentDialog();
				Play.Tap("btn_secondaryCurrency");
				Assert.IsType<DialogState_GemShop>(game.CurrentDialogState);
				game.CloseCurrentDialog();
				lives.AddEnergy(-1);
				Play.Tap("energyButton");
				Assert.IsType<DialogState_EnergyRefill>(game.CurrentDialogState);
				Assert.Empty(Scene.Exceptions);
			}
			finally
			{
				// Back Home, closing whatever dialog is open, and lives are given back, so later
				// tests start with energy to play.
				Scene.AtHome();
				lives.AddEnergy(EnergyController.MaxEnergy);
			}
		}

		[Fact]
		public void CoinsPickedUpInAMatchAreCountedOnTheBarAndGivenToThePlayerWhenItIsWon()
		{
			GameManager game = Scene.AtHome();
			Player player = PlayerManager.Instance.CurrentPlayer;
			// The total is read before the match; the checks below compare against this starting
			// value.
			long coins = player.PrimaryCurrency;
			Play.StartLevel(2);
			for (int n = 0; n < 3; n++)
				PowerUpPool.Instance.Pull(PowerUp.PowerUpType.Coin, Vector2.zero).PowerUp_Activate();
			Scene.Frames(90);
			// The match bar counts picked-up coins from zero, so it reads 3 while the player's
			// total stays where it was until the win.
			Assert.Equal("3", Shown(MatchGameState.Instance.UiController.CurrencyContainerController, "txt_primaryCurrency"));
			Assert.Equal(coins, player.PrimaryCurrency);

			Play.Win();
			Assert.IsType<DialogState_LevelTree_Postmatch>(game.CurrentDialogState);
			Assert.Equal(coins + 3, player.PrimaryCurrency);
			Play.Tap("btn_goHome");
			Scene.Frames(90);
			// Still the old total plus 3 after returning Home, so the coins are given once, at the
			// win, and not again on the way back.
			Assert.Equal(coins + 3, player.PrimaryCurrency);
			Assert.Equal((coins + 3).ToString().SpacingForNumbers(), Shown(HomeGameState.Instance.UiController.CurrencyContainerController, "txt_primaryCurrency"));
			Assert.Empty(Scene.Exceptions);
		}

		[Fact]
		public void ALifeComesBackAfterTheCooldownWithTheTimerToTheNextAndTheHeartStopsBeating()
		{
			Scene.AtHome();
			Player player = PlayerManager.Instance.CurrentPlayer;
			CurrencyContainerController bar = HomeGameState.Instance.UiController.CurrencyContainerController;
			HeartbeatAnimator heart = bar.GetComponentInChildren<HeartbeatAnimator>(true);
			try
			{
				// Taking away all lives starts the refill timer, which first shows the full
				// cooldown and sets the heart beating.
				bar.EnergyController.AddEnergy(-EnergyController.MaxEnergy);
				Scene.Frames(2);
				Assert.True(heart.enabled);
				Assert.Equal(Utility.GetTimeString(EnergyController.RefillEnergyCooldown), Shown(bar, "txt_energyTimer"));

				// Moving the last refill back by the cooldown plus 65 seconds makes exactly one
				// life due and leaves 65 seconds of the next cooldown used up.
				player.LastEnergyRefillDateTime = DateTime.Now.AddSeconds(-EnergyController.RefillEnergyCooldown - 65).ToBinary();
				Scene.Frames(2);
				Assert.Equal(1, player.Energy);
				Assert.Equal("1 / " + EnergyController.MaxEnergy, Shown(bar, "energyText"));
				// Only the text up to the first colon is compared, so seconds that pass during the
				// frames don't fail the check.
				Assert.StartsWith(Utility.GetTimeString(EnergyController.RefillEnergyCooldown - 65).Split(':')[0] + ":", Shown(bar, "txt_energyTimer"));
				Assert.False(heart.enabled);
			}
			finally
			{
				// Refills lives whatever the test left, for the tests that follow in the same
				// scene.
				bar.EnergyController.AddEnergy(EnergyController.MaxEnergy);
			}
		}
	}
}
