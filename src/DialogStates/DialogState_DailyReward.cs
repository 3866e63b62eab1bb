/*
 * Daily reward popup. Each time the dialog is entered, a reward is drawn from RemoteConfig's daily
 * reward generator and handed to the randomizer animator as a coin or gem amount. Collecting, by
 * button or Escape, tells the animator to collect and dims the button. Other code can call
 * ForceCollectReward, which asks the animator to collect and close the dialog in one step.
 */
using Titan.GameStates;
using Titan.Localization;
using Titan.Managers;
using Titan.Misc;
using Titan.Ui;
using UnityEngine;
using UnityEngine.UI;

namespace Titan.DialogStates {
	public class DialogState_DailyReward : DialogState 
	{
		private enum DialogAction_DailyReward { Collect };
		public enum DailyRewardType { Coin, Gem };

		[SerializeField] UiButton btn_collect;
		[SerializeField] DailyRewardRandomizer randomizerAnimator;
		
		private class DailyRewardData
		{
            public DailyRewardType rewardType;
			public int rewardValue;

			public DailyRewardData( DailyRewardType type, int value )
			{
				rewardType = type;
                rewardValue = value;
			}
		}

        protected override void Awake()
        {
            base.Awake();
            btn_collect.BindEvent( UiButtonEventType.OnPointerClick, DialogAction_DailyReward.Collect);
        }
		
		public override void OnEnterDialogState()
		{
			base.OnEnterDialogState();
			// The button is dimmed after a collect, so it is re-enabled every time the dialog
			// opens.
			SetCollectButtonInteractable( true );
			GenerateReward();
		}

        public override void HandleUiEvent(object data)
        {
            if (data is DialogAction_DailyReward)
            {
                switch ((DialogAction_DailyReward)data)
                {
                    case DialogAction_DailyReward.Collect:
						ForceCollect();
						break;
                }
            }
        }

		/// <summary>
		/// Public entry for outside callers; unlike ForceCollect, it leaves closing to the animator
		/// and does not touch the button.
		/// </summary>
		public void ForceCollectReward()
		{
			randomizerAnimator.CollectRewardAndCloseDialog();
		}

		void ForceCollect()
		{
			randomizerAnimator.CollectReward();
			// Disabling right after collecting blocks a second collect for the same reward through
			// the button; Escape still calls ForceCollect.
			SetCollectButtonInteractable( false );
		}

        protected override void OnEscape()
        {
			ForceCollect();
        }
		
		void SetCollectButtonInteractable( bool interactable )
		{
			btn_collect.interactable = interactable;
			
			Color color =btn_collect.Text.color;
			// Dims the label to half alpha while disabled, keeping its RGB.
			color.a = interactable ? 1 : .5f;
			btn_collect.Text.color = color;
		}

		private void GenerateReward()
		{
			RemoteConfig.CurrencyRewardGenerator.CurrencyReward currencyReward = RemoteConfig.Instance.DailyRewardGenerator.GenerateReward();
			
			// Primary currency maps to Coin, and every other currency type maps to Gem.
			DailyRewardType rewardType = currencyReward.type == RemoteConfig.CurrencyRewardGenerator.CurrencyType.Primary ? DailyRewardType.Coin : DailyRewardType.Gem;
			randomizerAnimator.Play( rewardType, currencyReward.amount );
		}
	}
}
