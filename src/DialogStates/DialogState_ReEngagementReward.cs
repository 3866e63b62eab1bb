/*
 * Grants a fixed reward of 300 primary currency. The amount text is set once in Awake. Collecting,
 * by button or by escape, animates the currency into the current screen's currency container,
 * tells the retention controller the reward was taken and closes the dialog.
 */
using UnityEngine;
using Titan.Ui;
using Titan.Managers;
using Titan.GameStates;
namespace Titan.DialogStates
{
	using UnityEngine.UI;

	public class DialogState_ReEngagementReward : DialogState
	{
		[SerializeField]
		private UiButton btn_collect;
		[SerializeField]
		private Text rewardText;

		private const int PRIMARY_CURENCY_REWARD = 300;

		public DialogState_ReEngagementReward ()
		{
		}

		protected override void Awake ()
		{
			base.Awake ();
			rewardText.text = "x " + PRIMARY_CURENCY_REWARD;
			btn_collect.BindEvent (UiButtonEventType.OnPointerClick, DialogAction_ReEngagementReward.Collect);
		}

		enum DialogAction_ReEngagementReward
		{
			Collect
		}

		public override void HandleUiEvent (object data)
		{
			if (data is DialogAction_ReEngagementReward) {
				DialogAction_ReEngagementReward action = (DialogAction_ReEngagementReward)data;
				switch (action) {
				case DialogAction_ReEngagementReward.Collect: 
						{
							CollectReward();
						}
						break;
				}
			}
		}

		void CollectReward()
		{
			GameManager gameManager = GameManager.Instance;
			CurrencyContainerController currencyContainer = gameManager.CurrentGameState.UiController.CurrencyContainerController;
			currencyContainer.AddAnimatedPrimaryCurrency (PRIMARY_CURENCY_REWARD);
			gameManager.RetentionController.CollectReward ();
			gameManager.CloseCurrentDialog ();
		}

		/// <summary>
		/// Escape also collects, so the dialog can't be dismissed without granting the reward.
		/// </summary>
		protected override void OnEscape ()
		{
			CollectReward ();			
		}
	}
}
