/*
 * The draw of the daily reward: it rolls through random amounts for a moment and stops on the reward
 * drawn, showing a coin or a gem. Collecting stops the roll, gives the reward to the player through the
 * currency bar (once) and closes the dialog a moment later, or at once when forced.
 */
using Titan.DialogStates;
using Titan.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Titan.Misc
{
	public class DailyRewardRandomizer : MonoBehaviour
	{
		[SerializeField]
		private Text txt_rewardAmount;
		[SerializeField]
		private Image img_coin;
		[SerializeField]
		private Image img_gem;
		[SerializeField]
		private float rollDuration = 1.5f;
		[SerializeField]
		private float closeDelay = 1f;

		private DialogState_DailyReward.DailyRewardType rewardType;
		private int rewardAmount;
		private float rollTimeLeft;
		private float closeTimeLeft;
		private bool isCollected;

		public void Play(DialogState_DailyReward.DailyRewardType type, int amount)
		{
			rewardType = type;
			rewardAmount = amount;
			rollTimeLeft = rollDuration;
			isCollected = false;
			img_coin.gameObject.SetActive(type == DialogState_DailyReward.DailyRewardType.Coin);
			img_gem.gameObject.SetActive(type == DialogState_DailyReward.DailyRewardType.Gem);
		}

		public void CollectReward()
		{
			if (!isCollected)
			{
				isCollected = true;
				rollTimeLeft = 0f;
				txt_rewardAmount.text = "x " + rewardAmount;
				closeTimeLeft = closeDelay;

				var currencyContainer = GameManager.Instance.CurrentGameState.UiController.CurrencyContainerController;
				if (rewardType == DialogState_DailyReward.DailyRewardType.Coin)
				{
					currencyContainer.AddAnimatedPrimaryCurrency(rewardAmount);
				}
				else
				{
					currencyContainer.AddAnimatedSecondaryCurrency(rewardAmount);
				}
			}
		}

		public void CollectRewardAndCloseDialog()
		{
			CollectReward();
			CloseDialog();
		}

		private void CloseDialog()
		{
			if (GameManager.Instance.CurrentDialogState is DialogState_DailyReward)
			{
				GameManager.Instance.CloseCurrentDialog();
			}
		}

		private void Update()
		{
			if (!isCollected)
			{
				rollTimeLeft -= Time.unscaledDeltaTime;
				int shown = rollTimeLeft > 0f ? Utility.Random.Next(1, rewardAmount * 2 + 1) : rewardAmount;
				txt_rewardAmount.text = "x " + shown;
			}
			else if (closeTimeLeft > 0f)
			{
				closeTimeLeft -= Time.unscaledDeltaTime;
				if (closeTimeLeft <= 0f)
				{
					CloseDialog();
				}
			}
		}
	}
}
