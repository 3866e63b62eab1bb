/*
 * Offers a pack of the booster held by the match logic controller as BoosterOnPad, paid for with
 * primary currency. On entry it picks the price, localized name, description and sprite for the
 * shooting pad, wrecking ball or fire ball, and hands its currency labels to the coin and gem shop
 * dialogs. Buy tries to take the price from the player's coins. On success it adds the pack to the
 * player's boosters, closes the dialog, logs the purchase and refreshes the currency displays; on
 * failure it logs a failed attempt and stays open. Opening a shop makes the next frame reread both
 * balances, and Exit or Escape log a non-purchase, clear the shared labels and close.
 */
using Titan.Managers;
using UnityEngine;
using UnityEngine.UI;
using Titan.Ui;
using Titan.GameStates;
using static Titan.Match.PowerUp;
using Titan.Localization;
using Titan.Audio;

namespace Titan.DialogStates
{
    public class DialogState_BuyBooster : DialogState
    {
        [SerializeField] UiButton btn_exit;
        [SerializeField] UiButton btn_buy;
        [SerializeField] Text txt_price;
        [SerializeField] Text txt_boosterName;
        [SerializeField] Text txt_boosterDescription;
        [SerializeField] Image booster;
        [SerializeField] Sprite sprite_wreckingBall;
        [SerializeField] Sprite sprite_fireBall;
        [SerializeField] Sprite sprite_shootingPad;
        [SerializeField] AudioObject audio_spendCoins;

        [SerializeField] UiButton btn_primaryCurrency;
        [SerializeField] UiButton btn_secondaryCurrency;
        [SerializeField] Text txt_primaryCurrency;
        [SerializeField] Text txt_secondaryCurrency;

		[SerializeField] LocalizationFontType boosterNameFontType;
		[SerializeField] LocalizationFontType boosterDescriptionFontType;

        PowerUpType boosterType;
        /// <summary>
        /// Localization keys read through LocalizationManager.Get; the suffix pairs each name with
        /// its description: 1 for the shooting pad, 2 for the wrecking ball, 3 for the fire ball.
        /// </summary>
        const string BOOSTER_NAME_1 = "BOOSTER_GUN_CAPS";
        const string BOOSTER_NAME_2 = "BOOSTER_WRECKING_BALL_CAPS";
        const string BOOSTER_NAME_3 = "BOOSTER_FIREBALL_CAPS";
        const string BOOSTER_DESCRIPTION_1 = "BOOSTER_DESCRIPTION_GUN";
        const string BOOSTER_DESCRIPTION_2 = "BOOSTER_DESCRIPTION_WRECKING_BALL";
        const string BOOSTER_DESCRIPTION_3 = "BOOSTER_DESCRIPTION_FIREBALL";

        MatchLogicController mlc;

        /// <summary>
        /// Static and set through the properties below, so the prices are shared by every instance
        /// and read 0 until assigned.
        /// </summary>
        static int shootingPadPrice;
        static int wreckingBallPrice;
        static int fireBallPrice;
        /// <summary>
        /// Each successful purchase adds 3 of the chosen booster.
        /// </summary>
        byte boosterPackQuantity = 3;

        enum DialogAction_BuyBooster
        {
            Exit,
            Buy,
            CoinShop,
            GemShop
        }

        public static int ShootingPadPrice
        {
            get { return shootingPadPrice; }
            set { shootingPadPrice = value; }
        }

        public static int WreckingBallPrice
        {
            get { return wreckingBallPrice; }
            set { wreckingBallPrice = value; }
        }

        public static int FireBallPrice
        {
            get { return fireBallPrice; }
            set { fireBallPrice = value; }
        }

        protected override void Awake()
        {
            base.Awake();

            btn_exit.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_BuyBooster.Exit);
            btn_buy.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_BuyBooster.Buy);
            btn_primaryCurrency.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_BuyBooster.CoinShop);
            btn_secondaryCurrency.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_BuyBooster.GemShop);

            // Cached once in Awake; OnEnterDialogState reads BoosterOnPad from it on every entry.
            mlc = (MatchLogicController)MatchGameState.Instance.LogicController;
        }
        /// <summary>
        /// Set when a shop dialog is opened from here; the next UpdateDialogState rereads both
        /// balances and clears it.
        /// </summary>
        bool openedShop;
        /// <summary>
        /// Price of the booster chosen in OnEnterDialogState; both the buy-sound check and the
        /// purchase use it.
        /// </summary>
        int price;
        public override void OnEnterDialogState()
        {
            base.OnEnterDialogState();

            // Hands this dialog's currency labels to the shop dialogs through their static fields;
            // OnCloseDialog sets them back to null.
            DialogState_CoinShop.dialogPrimaryCurrencyText = txt_primaryCurrency;
            DialogState_GemShop.dialogSecondaryCurrencyText = txt_secondaryCurrency;
            
            openedShop = false;

            txt_primaryCurrency.text = PlayerManager.Instance.CurrentPlayer.PrimaryCurrency.ToString().SpacingForNumbers();
            txt_secondaryCurrency.text = PlayerManager.Instance.CurrentPlayer.SecondaryCurrency.ToString().SpacingForNumbers();

            // Only these three types fill in price, texts and sprite; the font lines after them
            // run for any type.
            boosterType = mlc.BoosterOnPad;
            
            if (boosterType == PowerUpType.ShootingPad)
            {
                price = shootingPadPrice;
                txt_price.text = price.ToString();
                txt_boosterName.text = LocalizationManager.Get(BOOSTER_NAME_1);
                txt_boosterDescription.text = LocalizationManager.Get(BOOSTER_DESCRIPTION_1);
                booster.sprite = sprite_shootingPad;
            }
            else if (boosterType == PowerUpType.WreckingBall)
            {
                price = wreckingBallPrice;
                txt_price.text = price.ToString();
                txt_boosterName.text = LocalizationManager.Get(BOOSTER_NAME_2);
                txt_boosterDescription.text = LocalizationManager.Get(BOOSTER_DESCRIPTION_2);
                booster.sprite = sprite_wreckingBall;
            }
            else if (boosterType == PowerUpType.FireBall)
            {
                price = fireBallPrice;
                txt_price.text = price.ToString();
                txt_boosterName.text = LocalizationManager.Get(BOOSTER_NAME_3);
                txt_boosterDescription.text = LocalizationManager.Get(BOOSTER_DESCRIPTION_3);
                booster.sprite = sprite_fireBall;
            }

			txt_boosterName.font = LocalizationManager.Get (boosterNameFontType);
			txt_boosterDescription.font = LocalizationManager.Get (boosterDescriptionFontType);
        }

        public override void UpdateDialogState()
        {
            base.UpdateDialogState();

            // Balances are reread once after a shop visit rather than every frame.
            if (openedShop)
            {
                txt_primaryCurrency.text = PlayerManager.Instance.CurrentPlayer.PrimaryCurrency.ToString().SpacingForNumbers();
                txt_secondaryCurrency.text = PlayerManager.Instance.CurrentPlayer.SecondaryCurrency.ToString().SpacingForNumbers();

                openedShop = false;
            }

            // The spend-coins sound is attached only when the balance covers the price; 150 coins
            // against a price of 200 leaves the buy button without it.
            if (PlayerManager.Instance.CurrentPlayer.PrimaryCurrency >= price)
            {
                btn_buy.ButtonClickAO = audio_spendCoins;
            }
            else
            {
                btn_buy.ButtonClickAO = null;
            }
        }


        public override void HandleUiEvent(object data)
        {
            if (data is DialogAction_BuyBooster)
            {
                // Read before any change, so every log call gets the balance held before this
                // click.
                long coinsBeforeBuy = PlayerManager.Instance.CurrentPlayer.PrimaryCurrency;

                DialogAction_BuyBooster action = (DialogAction_BuyBooster)data;

                if (action == DialogAction_BuyBooster.Buy)
                {
                    // Depends on the bool result: true credits the booster and closes the dialog,
                    // false only logs a failed attempt and keeps the dialog open.
                    if (PlayerManager.Instance.CurrentPlayer.AddPrimaryCurrency(-price))
                    {
                        // The checks are separate, but boosterType holds a single value, so at
                        // most one matches and the dialog closes at most once.
                        if (boosterType == PowerUpType.ShootingPad)
                        {
                            PlayerManager.Instance.CurrentPlayer.BoosterShootingPad += boosterPackQuantity;
                            GameManager.Instance.CloseCurrentDialog();
                        }
                        if (boosterType == PowerUpType.WreckingBall)
                        {
                            PlayerManager.Instance.CurrentPlayer.BoosterWreckingBall += boosterPackQuantity;
                            GameManager.Instance.CloseCurrentDialog();
                        }
                        if (boosterType == PowerUpType.FireBall)
                        {
                            PlayerManager.Instance.CurrentPlayer.BoosterFireBall += boosterPackQuantity;
                            GameManager.Instance.CloseCurrentDialog();
                        }

                        AnalyticsManager.Instance.Log_screen_buy_booster_dialog(boosterType.ToString(), coinsBeforeBuy, true, LevelManager.Instance.CurrentLevelId);

						// After the coins are taken, both the current state's currency display and
						// the match's collected-currency display are refreshed.
						GameManager.Instance.CurrentGameState.UiController.CurrencyContainerController.RefreshValues ();
						MatchGameState.Instance.UiController.CurrencyContainerController.RefreshCurrencyInMatchCollected ();
                    }
                    else
                    {
                        AnalyticsManager.Instance.Log_screen_buy_booster_dialog(boosterType.ToString(), coinsBeforeBuy, false, LevelManager.Instance.CurrentLevelId);
                    }
                }
                else if (action == DialogAction_BuyBooster.CoinShop)
                {
                    // The flag is set before opening, so the balances are reread when this
                    // dialog's UpdateDialogState next runs.
                    openedShop = true;

                    GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_CoinShop);
                    
                }
                else if (action == DialogAction_BuyBooster.GemShop)
                {
                    openedShop = true;

                    GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_GemShop);

                }
                else if (action == DialogAction_BuyBooster.Exit)
                {
                    OnCloseDialog(coinsBeforeBuy);
                }
            }
        }

        /// <summary>
        /// Every exit through this method logs a non-purchase with the balance passed in, then
        /// clears the shop labels before closing.
        /// </summary>
        void OnCloseDialog(long coinsBeforeBuy)
        {
            AnalyticsManager.Instance.Log_screen_buy_booster_dialog(boosterType.ToString(), coinsBeforeBuy, false, LevelManager.Instance.CurrentLevelId);

            DialogState_CoinShop.dialogPrimaryCurrencyText = null;
            DialogState_GemShop.dialogSecondaryCurrencyText = null;

            GameManager.Instance.CloseCurrentDialog();
        }

        /// <summary>
        /// Escape has no click payload, so it reads the balance itself before closing the same way
        /// as Exit.
        /// </summary>
        protected override void OnEscape()
        {
            long coinsBeforeBuy = PlayerManager.Instance.CurrentPlayer.PrimaryCurrency;

            OnCloseDialog(coinsBeforeBuy);
        }
    }
}
