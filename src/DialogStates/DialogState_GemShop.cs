/*
 * Runs a shop dialog with six buttons, each buying a pack of secondary currency. Awake binds each
 * button to a DialogAction_GemShop value and fills the pack amounts from RemoteConfig. Entering
 * the dialog refreshes the billing connection and fills the prices, with "BUY" as a placeholder
 * until billing is available; UpdateDialogState retries the connection once per cooldown and fills
 * real prices once it succeeds. Clicks come back through HandleUiEvent, which passes each option's
 * product id to HandleOption, and option 1 may open the upsale offer dialog first. That dialog
 * reads the cached amounts and prices through the public methods and the shared static text.
 */
using UnityEngine;
using Titan.Ui;
using UnityEngine.UI;
using Titan.Managers;

namespace Titan.DialogStates
{
    public class DialogState_GemShop : DialogState
    {
        #region Variables
        // Core Gameplay
        [SerializeField] private UiButton btn_exit;
        /// <summary>
        /// Button n buys product "currency_secondary_n"; HandleUiEvent maps the bound
        /// DialogAction_GemShop value back to that id.
        /// </summary>
        [SerializeField] private UiButton btn_option1;
        [SerializeField] private UiButton btn_option2;
        [SerializeField] private UiButton btn_option3;
        [SerializeField] private UiButton btn_option4;
        [SerializeField] private UiButton btn_option5;
        [SerializeField] private UiButton btn_option6;
        /// <summary>
        /// Show the pack amounts read from RemoteConfig, formatted by Utility.SpacingForNumbers.
        /// </summary>
        [SerializeField] private Text txt_value1;
        [SerializeField] private Text txt_value2;
        [SerializeField] private Text txt_value3;
        [SerializeField] private Text txt_value4;
        [SerializeField] private Text txt_value5;
        [SerializeField] private Text txt_value6;
        /// <summary>
        /// Show either the billing price for each product or the "BUY" placeholder set by
        /// SetPriceTexts.
        /// </summary>
        [SerializeField] private Text txt_price1;
        [SerializeField] private Text txt_price2;
        [SerializeField] private Text txt_price3;
        [SerializeField] private Text txt_price4;
        [SerializeField] private Text txt_price5;
        [SerializeField] private Text txt_price6;

        /// <summary>
        /// Visible only while the current player is not a paying user; it is set on entering the
        /// dialog and hidden during updates once the player becomes paying.
        /// </summary>
        [SerializeField] private GameObject noAdsTexts;

        /// <summary>
        /// Cached in Awake; value_option1 is also handed to the upsale dialog through
        /// SetValueAndPriceTextForUpsaleOffer.
        /// </summary>
        private int value_option1;
        private int value_option2;
        private int value_option3;
        private int value_option4;
        private int value_option5;
        private int value_option6;
        private string price_option1;
        private string price_option2;
        private string price_option3;
        private string price_option4;
        private string price_option5;
        private string price_option6;

        /// <summary>
        /// The upsale amount and the "bundle_2_a" price are not shown by this dialog and are only
        /// passed on through SetValueAndPriceTextForUpsaleOffer.
        /// </summary>
        private int value_secondaryCurrencyUpsaleOffer1;
        private string price_upsaleOffer1;

        //Shared with UpsaleOffer DialogState
        public static Text dialogSecondaryCurrencyText = null;

        //Iab connection
        private const float retryConnectionCooldown = 1f;
        /// <summary>
        /// Starts at the full cooldown, so the first retry waits one cooldown after billing is
        /// found unavailable. The timer is not reset on entering the dialog.
        /// </summary>
        private float retryConnectionTimer = retryConnectionCooldown;
        /// <summary>
        /// True only after SetPriceTexts ran while billing was available; it keeps
        /// UpdateDialogState from re-reading prices every frame.
        /// </summary>
        private bool productPricesSet;
        #endregion


        #region Monobehaviour Callbacks
        protected override void Awake()
        {
            base.Awake();

            productPricesSet = false;

            //Core
            btn_exit.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_GemShop.Exit);
            btn_option1.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_GemShop.Option1);
            btn_option2.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_GemShop.Option2);
            btn_option3.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_GemShop.Option3);
            btn_option4.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_GemShop.Option4);
            btn_option5.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_GemShop.Option5);
            btn_option6.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_GemShop.Option6);
            
            // Awake runs once per component, so amounts are read from RemoteConfig once and not
            // refreshed on later visits.
            SetValueTexts();
        }

        public override void OnEnterDialogState()
        {
            base.OnEnterDialogState();

            // If billing is not ready yet, SetPriceTexts writes the "BUY" placeholders and
            // UpdateDialogState fills in real prices later.
            IabManager.Instance.RefreshConnection();

            SetPriceTexts();

            noAdsTexts.gameObject.SetActive(!PlayerManager.Instance.CurrentPlayer.IsPayingUser);
        }

        public override void UpdateDialogState()
        {
            base.UpdateDialogState();

            // While billing is unavailable the timer counts down by frame time, and at zero or
            // below it triggers a reconnect and restarts. For example, at 60 frames per second
            // with a 1 second cooldown, a reconnect happens about every 60 frames.
            if (!IabManager.Instance.IsBillingAvailable())
            {
                if (retryConnectionTimer <= 0f)
                {
                    IabManager.Instance.RefreshConnection();
                    retryConnectionTimer = retryConnectionCooldown;
                }

                retryConnectionTimer -= Time.deltaTime;
            }
            else if(!productPricesSet)
            {
                SetPriceTexts();
            }

            // Checking activeSelf first means SetActive is called only on the frame the player's
            // paying status changes.
            if (noAdsTexts.gameObject.activeSelf && PlayerManager.Instance.CurrentPlayer.IsPayingUser)
            {
                noAdsTexts.gameObject.SetActive(false);
            }
        }

        public override void HandleUiEvent(object data)
        {
            
            if (data is DialogAction_GemShop)
            {
                DialogAction_GemShop action = (DialogAction_GemShop)data;

                switch (action)
                {
                    case DialogAction_GemShop.Exit:
                        HandleCloseDialog();
                        break;
                    case DialogAction_GemShop.Option1:

                        // The check receives this dialog; when it returns true, the upsale dialog
                        // opens instead of a direct purchase of pack 1.
                        if (DialogState_UpsaleOffer.TryShow(this))
                        {
                            GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_UpsaleOffer);
                        }
                        else
                        {
                            HandleOption("currency_secondary_1");
                        }
                        break;
                    case DialogAction_GemShop.Option2:
                        HandleOption("currency_secondary_2");
                        break;
                    case DialogAction_GemShop.Option3:
                        HandleOption("currency_secondary_3");
                        break;
                    case DialogAction_GemShop.Option4:
                        HandleOption("currency_secondary_4");
                        break;
                    case DialogAction_GemShop.Option5:
                        HandleOption("currency_secondary_5");
                        break;
                    case DialogAction_GemShop.Option6:
                        HandleOption("currency_secondary_6");
                        break;

                }
            }
        }

        protected override void OnEscape()
        {
            // Escape behaves exactly like the exit button.
            HandleCloseDialog();
        }
        #endregion


        #region Private methods
        private void HandleCloseDialog()
        {
            HandleAnalyticsInShop();

            GameManager.Instance.CloseCurrentDialog();
        }

        private void HandleOption(string sku)
        {
            // This runs before the billing check, so it also runs for clicks that start no
            // purchase.
            HandleAnalyticsInShop(true, sku);

            // Without billing the click has no further effect.
            if(IabManager.Instance.IsBillingAvailable())
            {
                IabManager.Instance.PurchaseProduct(sku);
            }
        }

        public void SetPriceTexts()
        {
            // The upsale price is cached here as well, but no text in this dialog displays it.
            bool available = IabManager.Instance.IsBillingAvailable();

            if(available)
            {
                price_option1 = IabManager.Instance.GetProductPrice("currency_secondary_1");
                price_option2 = IabManager.Instance.GetProductPrice("currency_secondary_2");
                price_option3 = IabManager.Instance.GetProductPrice("currency_secondary_3"); ;
                price_option4 = IabManager.Instance.GetProductPrice("currency_secondary_4"); ;
                price_option5 = IabManager.Instance.GetProductPrice("currency_secondary_5"); ;
                price_option6 = IabManager.Instance.GetProductPrice("currency_secondary_6"); ;

                price_upsaleOffer1 = IabManager.Instance.GetProductPrice("bundle_2_a");

                productPricesSet = true;
            }
            else
            {
                // Placeholder shown until billing becomes available; productPricesSet stays false,
                // so the next update retries.
                price_option1 = "BUY";
                price_option2 = "BUY";
                price_option3 = "BUY";
                price_option4 = "BUY";
                price_option5 = "BUY";
                price_option6 = "BUY";

                price_upsaleOffer1 = "BUY";
            }

            // Written in both branches, so the labels always match the cached strings.
            txt_price1.text = price_option1;
            txt_price2.text = price_option2;
            txt_price3.text = price_option3;
            txt_price4.text = price_option4;
            txt_price5.text = price_option5;
            txt_price6.text = price_option6;
        }

        private void SetValueTexts()
        {
            value_option1 = RemoteConfig.Instance.values.currency_secondary_1_value;
            value_option2 = RemoteConfig.Instance.values.currency_secondary_2_value;
            value_option3 = RemoteConfig.Instance.values.currency_secondary_3_value;
            value_option4 = RemoteConfig.Instance.values.currency_secondary_4_value;
            value_option5 = RemoteConfig.Instance.values.currency_secondary_5_value;
            value_option6 = RemoteConfig.Instance.values.currency_secondary_6_value;

            value_secondaryCurrencyUpsaleOffer1 = RemoteConfig.Instance.values.upsale_offer_1_secondary_currency_ammount;

            txt_value1.text = Utility.SpacingForNumbers(value_option1.ToString());
            txt_value2.text = Utility.SpacingForNumbers(value_option2.ToString());
            txt_value3.text = Utility.SpacingForNumbers(value_option3.ToString());
            txt_value4.text = Utility.SpacingForNumbers(value_option4.ToString());
            txt_value5.text = Utility.SpacingForNumbers(value_option5.ToString());
            txt_value6.text = Utility.SpacingForNumbers(value_option6.ToString());
        }

        /// <summary>
        /// The caller supplies the four target texts. Prices are the ones cached by the last
        /// SetPriceTexts, so they read "BUY" if billing was unavailable then.
        /// </summary>
        public void SetValueAndPriceTextForUpsaleOffer(Text value_currency, Text price_upsaleOffer, Text price_defaultOffer, Text value_defaultOffer)
        {
            value_currency.text = Utility.SpacingForNumbers(value_secondaryCurrencyUpsaleOffer1.ToString());
            price_upsaleOffer.text = price_upsaleOffer1;
            price_defaultOffer.text = price_option1;
            value_defaultOffer.text = value_option1.ToString();
        }

        /// <summary>
        /// Both upsale choices go through HandleOption, so the same billing check applies to them.
        /// </summary>
        public void HandleDefaultUpsaleOffer()
        {
            HandleOption("currency_secondary_1");
        }

        public void HandleUpgradedUpsaleOfferOption()
        {
            HandleOption("bundle_2_a");
        }
        #endregion

        #region Analytics
        /// <summary>
        /// Picks a location label from the dialog on top of DialogStateStack: an empty stack or any
        /// other dialog gives "home_shop", SaveMe gives "save_me", and EnergyRefill gives
        /// "refill_energy".
        /// </summary>
        private void HandleAnalyticsInShop(bool initiated_purchase = false, string sku = "")
        {
            string start_location;
            long diamonds_in_balance = PlayerManager.Instance.CurrentPlayer.SecondaryCurrency;

            if (GameManager.Instance.DialogStateStack.Count == 0)
            {
                start_location = "home_shop";
            }
            else
            {
                DialogState currentDialog = GameManager.Instance.DialogStateStack.Peek();

                if (currentDialog.thisDialogStateEnum == DialogStateEnum.DialogState_SaveMe)
                {
                    start_location = "save_me";
                }
                else if (currentDialog.thisDialogStateEnum == DialogStateEnum.DialogState_EnergyRefill)
                {
                    start_location = "refill_energy";
                }
                else //shop in home
                {
                    start_location = "home_shop";
                }
            }
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Does nothing until a dialog assigns dialogSecondaryCurrencyText; otherwise it shows the
        /// current player's balance with number spacing.
        /// </summary>
        public static void SetDialogSecondaryCurrencyText()
        {
            if (dialogSecondaryCurrencyText != null)
            {
                dialogSecondaryCurrencyText.text = Utility.SpacingForNumbers(PlayerManager.Instance.CurrentPlayer.SecondaryCurrency.ToString());
            }
        }
        #endregion

        enum DialogAction_GemShop { Exit, Option1, Option2, Option3, Option4, Option5, Option6 }
    }
}
