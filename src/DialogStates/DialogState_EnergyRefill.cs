/*
 * Out-of-lives dialog that shows the player's energy, the time until the next life and a gem
 * refill price, and lets them refill, ask friends, or open the coin or gem shop. In Home, energy
 * and timer come from the UI's EnergyController; in a match, they come from the saved player data,
 * and CalculateEnergyTimer grants any lives earned since the last refill. UpdateDialogState polls
 * every frame, closes the dialog when energy rises from zero or reaches the maximum, and reopens
 * PreMatch in non-breakout matches. The dialog registers its currency labels in the shop dialogs'
 * static fields so purchases there can refresh them, and it unregisters them on close.
 */
using Titan.GameStates;
using Titan.Localization;
using Titan.Managers;
using Titan.Ui;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Titan.DialogStates 
{
	public class DialogState_EnergyRefill : DialogState 
	{
		private enum DialogAction_EnergyRefill { Refill, Close, AskForLife, CoinShop, GemShop };

        [SerializeField] UiButton btn_close;
		[SerializeField] UiButton btn_refill;
		[SerializeField] UiButton btn_askForLife;
		
		[SerializeField] Text txt_title;
		[SerializeField] Text txt_life_count;
		[SerializeField] Text txt_refillPrice;
		[SerializeField] Text txt_timer_value;
		
		[SerializeField] Image life;
		[SerializeField] Sprite lifeEnabled;
		[SerializeField] Sprite lifeDisabled;
		
		[SerializeField] Audio.AudioObject audio_spendGems;
		
		[SerializeField] UiButton btn_primaryCurrency;
		[SerializeField] UiButton btn_secondaryCurrency;
		[SerializeField] Text txt_primaryCurrency;
		[SerializeField] Text txt_secondaryCurrency;

		[SerializeField] LocalizationFontType titleFont;

		/// <summary>
		/// Set when a shop is opened from here; the next UpdateDialogState call re-reads both
		/// balances once and clears it.
		/// </summary>
		bool openedShop;
		int currentEnergy;
		/// <summary>
		/// Energy count the dialog has reacted to; it trails currentEnergy so each rise is noticed
		/// in UpdateDialogState.
		/// </summary>
		int displayedEnergy;
		int maxEnergy;
		float timeLeft;
		private GameStateEnum gameStateEnum;
		private EnergyController energyController;
		/// <summary>
		/// Last price written to the label, compared each frame against the static price so changes
		/// made while the dialog is open show up.
		/// </summary>
		private int displayedRefillPrice;
		/// <summary>
		/// Shared by all instances and set only through RefillPrice; this is the gem amount charged
		/// for a full refill.
		/// </summary>
		private static int refillPrice;

		// Analytics
		private const string NO_MORE_LIVES = "ENERGY_REFILL_EMPTY_CAPS";
		private const string YOU_HAVE = "ENERGY_REFILL_NOT_EMPTY_CAPS";
		private string analytics_source = string.Empty;
		private bool analytics_refilled = false;
		/// <summary>
		/// Level id sent with analytics; AnalyticsSetup uses -1 for Home and the current level
		/// otherwise.
		/// </summary>
		private int analytics_levelId = -2;
		private int analytics_currentEnergy;
		
		public static int RefillPrice{ set{ refillPrice = value; } }

        protected override void Awake()
        {
            base.Awake();
            btn_close.BindEvent( UiButtonEventType.OnPointerClick, DialogAction_EnergyRefill.Close);
			btn_refill.BindEvent( UiButtonEventType.OnPointerClick, DialogAction_EnergyRefill.Refill);
			btn_askForLife.BindEvent( UiButtonEventType.OnPointerClick, DialogAction_EnergyRefill.AskForLife);
			
			btn_primaryCurrency.BindEvent( UiButtonEventType.OnPointerClick, DialogAction_EnergyRefill.CoinShop);
			btn_secondaryCurrency.BindEvent( UiButtonEventType.OnPointerClick, DialogAction_EnergyRefill.GemShop);
        }
		
        public override void OnEnterDialogState()
        {
			base.OnEnterDialogState();

			// Registers this dialog's labels with the shop dialogs so a purchase there can update
			// the balances shown here.
			DialogState_CoinShop.dialogPrimaryCurrencyText = txt_primaryCurrency;
			DialogState_GemShop.dialogSecondaryCurrencyText = txt_secondaryCurrency;
			openedShop = false;
			
			txt_primaryCurrency.text = Utility.SpacingForNumbers( PlayerManager.Instance.CurrentPlayer.PrimaryCurrency.ToString() );
			txt_secondaryCurrency.text = Utility.SpacingForNumbers( PlayerManager.Instance.CurrentPlayer.SecondaryCurrency.ToString() );
			
			gameStateEnum = GameManager.Instance.CurrentGameStateEnum;
			maxEnergy = EnergyController.MaxEnergy;
            analytics_refilled = false;
			
			// Home reads energy from the live controller and leaves the game state running, while
			// a match reads saved energy, computes the timer itself and pauses the game state.
			if( gameStateEnum == GameStateEnum.Home )
			{
				// HOME GAME STATE
                energyController = GameManager.Instance.CurrentGameState.UiController.CurrencyContainerController.EnergyController;
				currentEnergy = energyController.CurrentEnergy;

				this.pausesGameState = false;

                analytics_source = "home";
			}
			else
			{
				// MATCH GAME STATE
				currentEnergy = PlayerManager.Instance.CurrentPlayer.Energy;
				timeLeft = CalculateEnergyTimer();

				this.pausesGameState = true;

                analytics_source = "match";
			}
			
			base.OnEnterDialogState();
			
			displayedEnergy = currentEnergy;

			
			// Zero energy picks the "no more lives" title and the disabled life icon; any other
			// count picks the "you have" title.
			if( currentEnergy == 0 )
			{
				txt_title.text = LocalizationManager.Get( NO_MORE_LIVES );
				life.sprite = lifeDisabled;
			}
			else
			{
                txt_title.text = LocalizationManager.Get( YOU_HAVE );
				life.sprite = lifeEnabled;
			}

			txt_title.font = LocalizationManager.Get( titleFont );

			txt_life_count.text = "x "+ currentEnergy.ToString();
			
			txt_timer_value.text = Utility.GetTimeString( timeLeft );
			
			txt_refillPrice.text = refillPrice.ToString();
			displayedRefillPrice = refillPrice;
        }
		
        public override void UpdateDialogState()
        {
			
			base.UpdateDialogState();
			
			// Picks up price changes made through RefillPrice while the dialog is open.
			if( displayedRefillPrice != refillPrice )
			{
				txt_refillPrice.text = refillPrice.ToString();
				displayedRefillPrice = refillPrice;
			}
			
			if( openedShop )
			{
				txt_primaryCurrency.text = Utility.SpacingForNumbers( PlayerManager.Instance.CurrentPlayer.PrimaryCurrency.ToString() );
				txt_secondaryCurrency.text = Utility.SpacingForNumbers( PlayerManager.Instance.CurrentPlayer.SecondaryCurrency.ToString() );
				openedShop = false;
			}

			// Home takes both timer and energy from the controller each frame, while a match
			// recomputes them, and CalculateEnergyTimer may raise currentEnergy.
			if( gameStateEnum == GameStateEnum.Home )
			{
				timeLeft = energyController.RefillEnergyTimer;
				currentEnergy = energyController.CurrentEnergy;
			}
			else
			{
				timeLeft = CalculateEnergyTimer();
			}
			
			string timeString = Utility.GetTimeString( timeLeft );
			// The label is assigned only when the formatted time changes, to avoid rewriting
			// identical text every frame.
			if( txt_timer_value.text != timeString )
			{
				txt_timer_value.text = timeString;
			}
			
			if( currentEnergy > displayedEnergy )
			{
				// The first life arriving from zero closes the dialog, and in a non-breakout match
				// it opens PreMatch so the player can start.
				if( displayedEnergy == 0 )
				{
					GameManager.Instance.CloseCurrentDialog();

					if( gameStateEnum != GameStateEnum.Home && !LevelManager.Instance.IsBreakoutMode )
					{
						GameManager.Instance.OpenDialog( DialogStateEnum.DialogState_PreMatch );
					}
				}
				else if (  currentEnergy == maxEnergy )
				{
					GameManager.Instance.CloseCurrentDialog();
				}

				// displayedEnergy rises by one per frame, so a jump of several lives is handled
				// across several frames.
				++displayedEnergy;
				txt_life_count.text = "x "+ currentEnergy.ToString();
			}
			
			// The gem-spend sound plays on click only when the player can afford the refill.
			if ( PlayerManager.Instance.CurrentPlayer.SecondaryCurrency >= refillPrice )
				btn_refill.ButtonClickAO = audio_spendGems;
			else
				btn_refill.ButtonClickAO = null;
        }

        public override void HandleUiEvent(object data)
        {
            if (data is DialogAction_EnergyRefill)
            {
				// Captures energy and level before the action runs, so analytics report the state
				// before any refill.
				AnalyticsSetup();
                switch ((DialogAction_EnergyRefill)data)
                {
                    case DialogAction_EnergyRefill.Close:
                        OnCloseDialog();
                        break;
                    case DialogAction_EnergyRefill.Refill:
						// The refill proceeds only when AddSecondaryCurrency returns true for the
						// negative amount.
						if( PlayerManager.Instance.CurrentPlayer.AddSecondaryCurrency( -refillPrice ) )
						{
                            analytics_refilled = true;

							if( gameStateEnum == GameStateEnum.Home )
							{
								// Adds exactly the missing lives, for example 5 - 2 = 3, to reach
								// the maximum.
								energyController.AddEnergy( maxEnergy - currentEnergy );

								GameManager.Instance.CloseCurrentDialog();
								GameManager.Instance.CurrentGameState.UiController.CurrencyContainerController.RefreshValues();
							}
							else
							{
								// In a match, the saved energy is topped up directly, then
								// PreMatch is reopened and the currency displays are refreshed.
								PlayerManager.Instance.CurrentPlayer.Energy += ( maxEnergy - currentEnergy );

								GameManager.Instance.CloseCurrentDialog();
								GameManager.Instance.OpenDialog( DialogStateEnum.DialogState_PreMatch );
								GameManager.Instance.CurrentGameState.UiController.CurrencyContainerController.RefreshValues();
								GameManager.Instance.CurrentGameState.UiController.CurrencyContainerController.RefreshCurrencyInMatchCollected();
							}
						}
						
                        break;
					case DialogAction_EnergyRefill.AskForLife:
						DialogState_FacebookAskForLife.TryShow();
						break;
					case DialogAction_EnergyRefill.CoinShop:
						openedShop = true;

						GameManager.Instance.OpenDialog( DialogStateEnum.DialogState_CoinShop );
						break;
					case DialogAction_EnergyRefill.GemShop:
						openedShop = true;
						GameManager.Instance.OpenDialog( DialogStateEnum.DialogState_GemShop );
						break;
                }
				
				// Sent after the switch, so analytics_refilled reflects whether this click
				// completed a refill.
				SendAnalytics();
            }
        }
		
		void AnalyticsSetup()
		{
			analytics_currentEnergy = PlayerManager.Instance.CurrentPlayer.Energy;
			analytics_levelId = LevelManager.Instance.CurrentLevelId;
			if( gameStateEnum == GameStateEnum.Home )
				analytics_levelId = -1;
		}
		
		void SendAnalytics()
		{
			AnalyticsManager.Instance.Log_screen_out_of_lives( analytics_source, PlayerManager.Instance.CurrentPlayer.SecondaryCurrency, analytics_currentEnergy, analytics_refilled, analytics_levelId );
		}

        void OnCloseDialog()
        {
			// Unregisters the labels first, so the shop dialogs stop writing to this dialog once
			// it is gone.
			DialogState_CoinShop.dialogPrimaryCurrencyText = null;
			DialogState_GemShop.dialogSecondaryCurrencyText = null;

			if( gameStateEnum == GameStateEnum.Home )
			{
				GameManager.Instance.CloseCurrentDialog();
			}
			else
			{
				GameManager.Instance.CloseCurrentDialog();
				// In a non-breakout match, closing without lives returns to Home; in breakout mode
				// it only closes the dialog.
				if( LevelManager.Instance.IsBreakoutMode )
				{
					return;
				}
				GameManager.Instance.SwitchGameState(GameStateEnum.Home);
			}
        }

        protected override void OnEscape()
        {
			AnalyticsSetup();
            OnCloseDialog();
			SendAnalytics();
        }
		
		/// <summary>
		/// Turns the saved last-refill time into lives earned and seconds left. For example, with a
		/// 600 s cooldown and 1500 s elapsed, 2 lives are added, and if still below the maximum,
		/// 300 s remain and the saved time moves to now minus 300 s so the remainder carries over.
		/// With 200 s elapsed, 400 s remain.
		/// </summary>
		float CalculateEnergyTimer()
		{
			int cooldown = EnergyController.RefillEnergyCooldown;
			DateTime now = DateTime.Now;
			DateTime lastEnergyRefillTime = DateTime.FromBinary( PlayerManager.Instance.CurrentPlayer.LastEnergyRefillDateTime );

			if( now > lastEnergyRefillTime )
			{
				float elapsedSeconds = (float)( now - lastEnergyRefillTime ).TotalSeconds;
				int numberOfEnergyRefills = (int)( elapsedSeconds / cooldown );

				if( numberOfEnergyRefills > 0 )
				{
					currentEnergy += numberOfEnergyRefills;
					
					if( currentEnergy < maxEnergy )
					{
						float secondsSinceLast = ( elapsedSeconds % cooldown );
						timeLeft = cooldown - secondsSinceLast;
						lastEnergyRefillTime = now.AddSeconds( -secondsSinceLast );
						PlayerManager.Instance.CurrentPlayer.LastEnergyRefillDateTime = lastEnergyRefillTime.ToBinary();
					}
					else
					{
						// Capping at the maximum discards the leftover seconds and shows a full
						// cooldown.
						currentEnergy = maxEnergy;
						timeLeft = cooldown;
					}
					
					PlayerManager.Instance.CurrentPlayer.Energy = currentEnergy;
				}
				else
				{
					timeLeft = cooldown - elapsedSeconds;
				}
			}
			else
			{
				// A saved time at or after now restarts the countdown from now with a full
				// cooldown.
				PlayerManager.Instance.CurrentPlayer.LastEnergyRefillDateTime = now.ToBinary();
				timeLeft = cooldown;
			}

			return timeLeft;
		}
		
		void UpdateOutsideHomeGameState()
		{
			timeLeft -= Time.unscaledDeltaTime;
			if( timeLeft < 0 )
			{
				currentEnergy++;
				PlayerManager.Instance.CurrentPlayer.Energy++;
				PlayerManager.Instance.CurrentPlayer.LastEnergyRefillDateTime = DateTime.Now.ToBinary();
				timeLeft = EnergyController.RefillEnergyCooldown;
			}
		}
	}
}
