/*
 * The currency bar of a game state's UI: coins, gems and lives (through its EnergyController, with the
 * time to the next life). Its plus buttons open the coin shop, the gem shop and the energy refill.
 * At Home it shows the player's coins and gems; in a match it shows the coins and gems collected in
 * that match (kept in LevelManager's MatchStatTracker and given to the player when the match ends).
 * An animated add counts the shown value up to the new one.
 */
using Titan.Managers;
using Titan.Match;
using UnityEngine;
using UnityEngine.UI;

namespace Titan.Ui
{
	public class CurrencyContainerController : MonoBehaviour
	{
		[SerializeField]
		private Text txt_primaryCurrency;
		[SerializeField]
		private Text txt_secondaryCurrency;
		[SerializeField]
		private Image img_secondaryCurrency;
		[SerializeField]
		private UiButton btn_primaryCurrency;
		[SerializeField]
		private UiButton btn_secondaryCurrency;
		[SerializeField]
		private EnergyController energyController;
		[SerializeField]
		private Text txt_energyTimer;
		[SerializeField]
		private GemCurrencyPositionAnimator gemCurrencyPositionAnimator;
		[SerializeField]
		private float countUpDuration = 1f;

		private enum CurrencyAction { CoinShop, GemShop, EnergyRefill }

		private class Counter
		{
			public double shown;
			public long target;
			public double speed;
		}

		private readonly Counter primary = new Counter();
		private readonly Counter secondary = new Counter();
		private bool isInMatch;

		public EnergyController EnergyController { get { return energyController; } }
		public GemCurrencyPositionAnimator GemCurrencyPositionAnimator { get { return gemCurrencyPositionAnimator; } }

		public void BindButtonsToActions()
		{
			btn_primaryCurrency.BindEvent(UiButtonEventType.OnPointerClick, CurrencyAction.CoinShop);
			btn_secondaryCurrency.BindEvent(UiButtonEventType.OnPointerClick, CurrencyAction.GemShop);
			energyController.EnergyButton.BindEvent(UiButtonEventType.OnPointerClick, CurrencyAction.EnergyRefill);
		}

		public void HandleUiAction(object data)
		{
			if (data is CurrencyAction)
			{
				switch ((CurrencyAction)data)
				{
					case CurrencyAction.CoinShop:
						GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_CoinShop);
						break;
					case CurrencyAction.GemShop:
						GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_GemShop);
						break;
					case CurrencyAction.EnergyRefill:
						GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_EnergyRefill);
						break;
				}
			}
		}

		/// <summary>
		/// Shows the player's coins and gems at once.
		/// </summary>
		public void RefreshValues()
		{
			Player player = PlayerManager.Instance.CurrentPlayer;
			SetCounter(primary, txt_primaryCurrency, player.PrimaryCurrency, false);
			SetCounter(secondary, txt_secondaryCurrency, player.SecondaryCurrency, false);
		}

		public void UpdateEnergyController()
		{
			energyController.UpdateEnergyController();
			bool isFull = PlayerManager.Instance.CurrentPlayer.Energy >= EnergyController.MaxEnergy || EnergyController.UnlimitedLives();
			txt_energyTimer.gameObject.SetActive(!isFull);
			if (!isFull)
			{
				txt_energyTimer.text = Utility.GetTimeString(energyController.RefillEnergyTimer);
			}
		}

		public void AddAnimatedPrimaryCurrency(int amount)
		{
			PlayerManager.Instance.CurrentPlayer.AddPrimaryCurrency(amount);
			SetCounter(primary, txt_primaryCurrency, isInMatch ? LevelManager.Instance.MatchStatTracker.coinsCollected : PlayerManager.Instance.CurrentPlayer.PrimaryCurrency, true);
		}

		public void AddAnimatedSecondaryCurrency(int amount)
		{
			PlayerManager.Instance.CurrentPlayer.AddSecondaryCurrency(amount);
			SetCounter(secondary, txt_secondaryCurrency, isInMatch ? LevelManager.Instance.MatchStatTracker.gemsCollected : PlayerManager.Instance.CurrentPlayer.SecondaryCurrency, true);
		}

		public void AddAnimatedPrimaryCurrencyWithoutSaveDuringMatch(int amount)
		{
			LevelManager.Instance.MatchStatTracker.coinsCollected += amount;
			SetCounter(primary, txt_primaryCurrency, LevelManager.Instance.MatchStatTracker.coinsCollected, true);
		}

		public void AddAnimatedSecondaryCurrencyWithoutSaveDuringMatch(int amount)
		{
			LevelManager.Instance.MatchStatTracker.gemsCollected += amount;
			SetCounter(secondary, txt_secondaryCurrency, LevelManager.Instance.MatchStatTracker.gemsCollected, true);
		}

		/// <summary>
		/// Gives the player the coins collected in the match that no post-match dialog has given yet.
		/// </summary>
		public void AddUnsavedPrimaryCurrencyOnMatchEnd()
		{
			MatchStatTracker tracker = LevelManager.Instance.MatchStatTracker;
			if (tracker != null && tracker.coinsCollected > 0)
			{
				PlayerManager.Instance.CurrentPlayer.AddPrimaryCurrency(tracker.coinsCollected);
				tracker.coinsCollected = 0;
			}
		}

		public void AddUnsavedSecondaryCurrencyOnMatchEnd()
		{
			MatchStatTracker tracker = LevelManager.Instance.MatchStatTracker;
			if (tracker != null && tracker.gemsCollected > 0)
			{
				PlayerManager.Instance.CurrentPlayer.AddSecondaryCurrency(tracker.gemsCollected);
				tracker.gemsCollected = 0;
			}
		}

		/// <summary>
		/// Shows the coins and gems collected in this match at once.
		/// </summary>
		public void RefreshCurrencyInMatchCollected()
		{
			MatchStatTracker tracker = LevelManager.Instance.MatchStatTracker;
			SetCounter(primary, txt_primaryCurrency, tracker.coinsCollected, false);
			SetCounter(secondary, txt_secondaryCurrency, tracker.gemsCollected, false);
		}

		public void ResetCurrencyForMatch()
		{
			SetCounter(primary, txt_primaryCurrency, 0, false);
			SetCounter(secondary, txt_secondaryCurrency, 0, false);
		}

		/// <summary>
		/// false when a match starts: lives, the gem counter and the plus buttons are hidden; true when it ends.
		/// </summary>
		public void SetVisibility_Match(bool isVisible)
		{
			isInMatch = !isVisible;
			energyController.gameObject.SetActive(isVisible);
			gemCurrencyPositionAnimator.gameObject.SetActive(isVisible);
			btn_primaryCurrency.interactable = isVisible;
			btn_secondaryCurrency.interactable = isVisible;
		}

		public void ShowSecondaryCurrencyDuringMatch()
		{
			gemCurrencyPositionAnimator.gameObject.SetActive(true);
		}

		public Transform GetSecondaryCurrencyImageTransform()
		{
			return img_secondaryCurrency.transform;
		}

		private void SetCounter(Counter counter, Text text, long value, bool isAnimated)
		{
			counter.target = value;
			if (!isAnimated)
			{
				counter.shown = value;
			}
			counter.speed = System.Math.Abs(counter.target - counter.shown) / countUpDuration;
			text.text = Utility.SpacingForNumbers(((long)counter.shown).ToString());
		}

		private void UpdateCounter(Counter counter, Text text)
		{
			if (counter.shown != counter.target)
			{
				double step = counter.speed * Time.unscaledDeltaTime;
				counter.shown = System.Math.Abs(counter.target - counter.shown) <= step ? counter.target : counter.shown + System.Math.Sign(counter.target - counter.shown) * step;
				text.text = Utility.SpacingForNumbers(((long)counter.shown).ToString());
			}
		}

		private void Update()
		{
			UpdateCounter(primary, txt_primaryCurrency);
			UpdateCounter(secondary, txt_secondaryCurrency);
		}
	}
}
