/*
 * The dialogs in the shared scene: a Home button opens its dialog, a dialog's button stacks another over it
 * and closing returns to it, the back key reaches the top dialog's own OnEscape, and every dialog opens from
 * its prefab at Home and shows its texts.
 */
using System.Linq;
using Titan.DialogStates;
using Titan.Managers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Titan.Tests
{
	[Collection("engine")]
	public class DialogTests
	{
		static void Back()
		{
			Input.PressKey(KeyCode.Escape);
			Scene.Frames(2);
		}

		[Fact]
		public void HomesOptionsButtonOpensSettingsAndItsCloseButtonClosesIt()
		{
			GameManager game = Scene.AtHome();
			Thumb.Tap("options");
			Assert.IsType<DialogState_Settings>(game.CurrentDialogState);
			Thumb.Tap("btn_Close");
			Assert.Null(game.CurrentDialogState);
			Assert.Empty(Scene.Exceptions);
		}

		[Fact]
		public void AShopOpenedFromADialogReturnsToItWhenClosed()
		{
			GameManager game = Scene.AtHome();
			game.OpenDialog(DialogStateEnum.DialogState_EnergyRefill);
			DialogState refill = game.CurrentDialogState;
			Thumb.Tap("btn_secondaryCurrency");
			Assert.IsType<DialogState_GemShop>(game.CurrentDialogState);
			Assert.Equal(new[] { refill }, game.DialogStateStack);

			Thumb.Tap("btn_exit");
			Assert.Same(refill, game.CurrentDialogState);
			Assert.True(refill.gameObject.activeInHierarchy);
			Assert.Empty(Scene.Exceptions);
		}

		[Fact]
		public void TheBackKeyReachesTheTopDialogsOwnOnEscape()
		{
			GameManager game = Scene.AtHome();
			game.OpenDialog(DialogStateEnum.DialogState_Settings);
			game.OpenDialog(DialogStateEnum.DialogState_LivesFull);
			Back();
			Assert.IsType<DialogState_Settings>(game.CurrentDialogState);

			/* RestoreGame's back asks whether to keep this game; that dialog's back returns to it. */
			game.OpenDialog(DialogStateEnum.DialogState_RestoreGame);
			Back();
			Assert.IsType<DialogState_RestoreGame_Keep>(game.CurrentDialogState);
			Back();
			Assert.IsType<DialogState_RestoreGame>(game.CurrentDialogState);
			Assert.IsType<DialogState_Settings>(game.DialogStateStack.Peek());
			Assert.Empty(Scene.Exceptions);
		}

		/* The pre-match, SaveMe and post-match dialogs need their level (MatchTests), the leaderboard a Facebook
		   user, the upsale offer its gem shop; the two offers and the video close themselves when not due. */
		[Theory]
		[InlineData(DialogStateEnum.DialogState_BoosterUnlocked, "txt_boosterName")]
		[InlineData(DialogStateEnum.DialogState_Breakout_PreMatch, "txt_maxRound")]
		[InlineData(DialogStateEnum.DialogState_BuyBooster, "txt_title")]
		[InlineData(DialogStateEnum.DialogState_CoinShop, "txt_value6")]
		[InlineData(DialogStateEnum.DialogState_ConfirmAppExit, "btn_no")]
		[InlineData(DialogStateEnum.DialogState_ConfirmMatchExit, "btn_no")]
		[InlineData(DialogStateEnum.DialogState_DailyReward, "txt_rewardAmount")]
		[InlineData(DialogStateEnum.DialogState_EnergyRefill, "txt_timer_value")]
		[InlineData(DialogStateEnum.DialogState_FacebookAskForLife, "txt_nSelected")]
		[InlineData(DialogStateEnum.DialogState_FacebookConnect, "txt_freeGems")]
		[InlineData(DialogStateEnum.DialogState_FacebookConnectSuccessful, "btn_continue")]
		[InlineData(DialogStateEnum.DialogState_FacebookSendLife, "txt_nSelected")]
		[InlineData(DialogStateEnum.DialogState_GemShop, "txt_value6")]
		[InlineData(DialogStateEnum.DialogState_Inbox, "txt_title")]
		[InlineData(DialogStateEnum.DialogState_LivesFull, "txt_description")]
		[InlineData(DialogStateEnum.DialogState_NoInternetConnection, "txt_description")]
		[InlineData(DialogStateEnum.DialogState_PurchaseComplete, "btn_ok")]
		[InlineData(DialogStateEnum.DialogState_RateThisApp, "rateThisAppDescription")]
		[InlineData(DialogStateEnum.DialogState_ReEngagementReward, "rewardText")]
		[InlineData(DialogStateEnum.DialogState_RestoreGame, "cloud_maxLevel")]
		[InlineData(DialogStateEnum.DialogState_RestoreGame_Keep, "txt_description")]
		[InlineData(DialogStateEnum.DialogState_RestoreGame_Load, "txt_description")]
		[InlineData(DialogStateEnum.DialogState_Settings, "txt_language")]
		[InlineData(DialogStateEnum.DialogState_StarterPack, "txt_timeLeft")]
		[InlineData(DialogStateEnum.DialogState_TransactionFailed, "txt_description")]
		[InlineData(DialogStateEnum.DialogState_UpdateAvailable, "txt_description")]
		public void ADialogOpensAtHomeFromItsPrefabAndShowsItsTexts(DialogStateEnum dialog, string text)
		{
			GameManager game = Scene.AtHome();
			game.OpenDialog(dialog);
			Scene.Frames(30);
			Assert.Equal(dialog, game.CurrentDialogState.thisDialogStateEnum);
			Assert.Contains(game.CurrentDialogState.GetComponentsInChildren<Text>(), t => t.name == text && t.text != "");
			Assert.True(game.CurrentDialogState.GetComponentsInChildren<Button>().Any(b => b.IsInteractable()));
			Assert.Empty(Scene.Exceptions);
			Scene.AtHome();
			Time.timeScale = 1f;
		}
	}
}
