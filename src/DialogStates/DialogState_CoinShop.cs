/*
 * Shows a shop of six primary-currency packs, where each pack's amount comes from RemoteConfig and
 * each price comes from IabManager under the SKU "currency_primary_N". Awake binds every button to
 * a DialogAction_CoinShop value, and HandleUiEvent maps those values back to SKUs for purchase, or
 * closes the dialog on Exit. While billing is unavailable, the prices show a placeholder and
 * UpdateDialogState asks IabManager to reconnect about once a second. It then fills in the real
 * prices the first time billing reports available. Another dialog can register a Text in
 * dialogPrimaryCurrencyText, and SetDialogPrimaryCurrencyText refreshes it with the player's
 * balance.
 */
using Titan.Managers;
using Titan.Ui;
using UnityEngine;
using UnityEngine.UI;

namespace Titan.DialogStates
{

	public class DialogState_CoinShop : DialogState 
	{
		/// <summary>
		/// Exit plus one value per pack button, and Option1 to Option6 map one-to-one onto the SKUs
		/// "currency_primary_1" to "currency_primary_6" in HandleUiEvent.
		/// </summary>
		private enum DialogAction_CoinShop { Exit, Option1, Option2, Option3, Option4, Option5, Option6 };

		[SerializeField] UiButton btn_exit;
		[SerializeField] UiButton btn_option1;
		[SerializeField] UiButton btn_option2;
		[SerializeField] UiButton btn_option3;
		[SerializeField] UiButton btn_option4;
		[SerializeField] UiButton btn_option5;
		[SerializeField] UiButton btn_option6;

		[SerializeField] Text txt_value1;
		[SerializeField] Text txt_value2;
		[SerializeField] Text txt_value3;
		[SerializeField] Text txt_value4;
		[SerializeField] Text txt_value5;
		[SerializeField] Text txt_value6;

		[SerializeField] Text txt_price1;
		[SerializeField] Text txt_price2;
		[SerializeField] Text txt_price3;
		[SerializeField] Text txt_price4;
		[SerializeField] Text txt_price5;
		[SerializeField] Text txt_price6;

		[SerializeField] GameObject noAdsTexts;

		/// <summary>
		/// Currency amounts per pack, copied from RemoteConfig once in Awake, so later RemoteConfig
		/// changes do not reach an existing instance.
		/// </summary>
		int value_option1;
		int value_option2;
		int value_option3;
		int value_option4;
		int value_option5;
		int value_option6;

		/// <summary>
		/// Display strings for the price labels: localized store prices when billing is available,
		/// otherwise the "BUY" placeholder.
		/// </summary>
		string price_option1;
		string price_option2;
		string price_option3;
		string price_option4;
		string price_option5;
		string price_option6;

		const float retryConnectionCooldown = 1f;

		/// <summary>
		/// Becomes true only after SetPriceTexts has read real prices, which stops
		/// UpdateDialogState from fetching them again every frame.
		/// </summary>
		bool productPricesSet;
		/// <summary>
		/// Starts at the full cooldown, so the first reconnect attempt in UpdateDialogState waits
		/// about one second; at 60 fps that is roughly 60 frames between attempts.
		/// </summary>
		float retryConnectionTimer = retryConnectionCooldown;
		
		/// <summary>
		/// Static slot for a Text owned by another dialog, such as the energy refill dialog, which
		/// sets it on entry and clears it on close; null means nothing gets refreshed.
		/// </summary>
		public static Text dialogPrimaryCurrencyText = null;

        protected override void Awake()
        {
            base.Awake();
            productPricesSet = false;
            btn_exit.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_CoinShop.Exit);
            btn_option1.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_CoinShop.Option1);
			btn_option2.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_CoinShop.Option2);
			btn_option3.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_CoinShop.Option3);
			btn_option4.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_CoinShop.Option4);
			btn_option5.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_CoinShop.Option5);
			btn_option6.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_CoinShop.Option6);
			
            SetValueTexts();
        }

        public override void OnEnterDialogState()
        {
            base.OnEnterDialogState();

			// Refresh connection in case the iap manager did not initialize due to some internet issue
			IabManager.Instance.RefreshConnection();
			
			// If the reconnect above has not finished, this shows the placeholder, and
			// UpdateDialogState replaces it once billing becomes available.
			SetPriceTexts();

			// The no-ads notes show only to players who have not paid yet.
			noAdsTexts.gameObject.SetActive( !PlayerManager.Instance.CurrentPlayer.IsPayingUser );
        }

        public override void UpdateDialogState()
        {
            base.UpdateDialogState();

			// Refresh connection if it was missing
			if ( !IabManager.Instance.IsBillingAvailable() )
			{
				// Reconnect only when the countdown has run out, then restart it, so the request
				// is throttled rather than sent every frame.
				if( retryConnectionTimer <= 0f )
				{
					IabManager.Instance.RefreshConnection();
					retryConnectionTimer = retryConnectionCooldown;
				}
				
				retryConnectionTimer -= Time.deltaTime;
			}
			else if( !productPricesSet )
			{
				// Billing is available but the prices were never read, for example because the
				// dialog opened while offline.
				SetPriceTexts();
			}

			
			// Checked every frame so the no-ads notes disappear as soon as a purchase made while
			// the dialog is open turns the player into a paying user.
			if( noAdsTexts.gameObject.activeSelf && PlayerManager.Instance.CurrentPlayer.IsPayingUser )
			{
				noAdsTexts.gameObject.SetActive( false );
			}
        }

        public override void HandleUiEvent(object data)
        {
            if (data is DialogAction_CoinShop)
            {
                switch ((DialogAction_CoinShop)data)
                {
                    case DialogAction_CoinShop.Exit:
                        OnCloseDialog();
                        break;
					case DialogAction_CoinShop.Option1:
						HandleOption( "currency_primary_1" );
						break;
					case DialogAction_CoinShop.Option2:
						HandleOption( "currency_primary_2" );
						break;
					case DialogAction_CoinShop.Option3:
						HandleOption( "currency_primary_3" );
						break;
					case DialogAction_CoinShop.Option4:
						HandleOption( "currency_primary_4" );
						break;
					case DialogAction_CoinShop.Option5:
						HandleOption( "currency_primary_5" );
						break;
					case DialogAction_CoinShop.Option6:
						HandleOption( "currency_primary_6" );
						break;
                }
            }
        }

        void OnCloseDialog()
        {
			HandleAnalyticsInShop();
            GameManager.Instance.CloseCurrentDialog();
        }

        protected override void OnEscape()
        {
            OnCloseDialog();
        }

		void HandleOption( string sku )
		{
			HandleAnalyticsInShop(true, sku);
			// The purchase request goes out only when billing is available; otherwise the click
			// starts no purchase.
			if( IabManager.Instance.IsBillingAvailable() )
			{
				IabManager.Instance.PurchaseProduct( sku ); 
			}
		}

		/// <summary>
		/// Public so it can be called from outside; it is also called on every dialog entry, so
		/// prices are re-read each time the dialog opens, even after productPricesSet is true.
		/// </summary>
		public void SetPriceTexts()
		{
			bool available = IabManager.Instance.IsBillingAvailable();
			
			
			if( available )
			{
				price_option1 = IabManager.Instance.GetProductPrice( "currency_primary_1" );
				price_option2 = IabManager.Instance.GetProductPrice( "currency_primary_2" );
				price_option3 = IabManager.Instance.GetProductPrice( "currency_primary_3" );
				price_option4 = IabManager.Instance.GetProductPrice( "currency_primary_4" );
				price_option5 = IabManager.Instance.GetProductPrice( "currency_primary_5" );
				price_option6 = IabManager.Instance.GetProductPrice( "currency_primary_6" );
				
				productPricesSet = true;
			}
			else
			{
				// The placeholder keeps productPricesSet false, so UpdateDialogState keeps trying
				// until real prices arrive.
				price_option1 = "BUY";
				price_option2 = "BUY";
				price_option3 = "BUY";
				price_option4 = "BUY";
				price_option5 = "BUY";
				price_option6 = "BUY";
			}

			txt_price1.text = price_option1;
			txt_price2.text = price_option2;
			txt_price3.text = price_option3;
			txt_price4.text = price_option4;
			txt_price5.text = price_option5;
			txt_price6.text = price_option6;

		}
		
		void SetValueTexts()
		{
			value_option1 = RemoteConfig.Instance.values.currency_primary_1_value;
			value_option2 = RemoteConfig.Instance.values.currency_primary_2_value;
			value_option3 = RemoteConfig.Instance.values.currency_primary_3_value;
			value_option4 = RemoteConfig.Instance.values.currency_primary_4_value;
			value_option5 = RemoteConfig.Instance.values.currency_primary_5_value;
			value_option6 = RemoteConfig.Instance.values.currency_primary_6_value;

			// Amounts go through Utility.SpacingForNumbers for display, while the int fields keep
			// the raw values.
			txt_value1.text = Utility.SpacingForNumbers( value_option1.ToString() );
			txt_value2.text = Utility.SpacingForNumbers( value_option2.ToString() );
			txt_value3.text = Utility.SpacingForNumbers( value_option3.ToString() );
			txt_value4.text = Utility.SpacingForNumbers( value_option4.ToString() );
			txt_value5.text = Utility.SpacingForNumbers( value_option5.ToString() );
			txt_value6.text = Utility.SpacingForNumbers( value_option6.ToString() );
		}

		void HandleAnalyticsInShop(bool initiated_purchase = false, string sku = "")
		{
			string source;
			long currentCurrency = PlayerManager.Instance.CurrentPlayer.PrimaryCurrency;
			
			if( GameManager.Instance.DialogStateStack.Count == 0 )
			{
				source = "home_shop";
			}
			else
			{
				DialogState dialogState = GameManager.Instance.DialogStateStack.Peek();

				if( dialogState.thisDialogStateEnum == DialogStateEnum.DialogState_BuyBooster )
				{
					source = "buy_booster";
				}
				else
				{
					source = "home_shop";
				}
			}
		}

		public static void SetDialogPrimaryCurrencyText()
		{
			// Does nothing unless another dialog has registered a Text; Unity's overloaded != also
			// treats a destroyed Text as null here.
			if( dialogPrimaryCurrencyText != null )
				dialogPrimaryCurrencyText.text = Utility.SpacingForNumbers( PlayerManager.Instance.CurrentPlayer.PrimaryCurrency.ToString() );
		}
	}
}
