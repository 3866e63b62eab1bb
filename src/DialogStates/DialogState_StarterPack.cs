/*
 * Runs a time-limited starter pack offer. OnEnterDialogState picks the experiment variant from
 * remote config, stamps the first and last show times on the player, saves, and fills the price,
 * discount and countdown texts. Update animates the magnetic pad glow each frame and closes the
 * dialog once ValidateOfferTime reports the offer expired. The static members work without an open
 * dialog: TryShow decides whether to open it, ValidateOfferTime marks an expired offer over,
 * SetTimeLeftString formats the countdown into a shared cache and pushes it to the home UI, and
 * BuyStarterPackContent grants the bundle.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

using Titan.GameStates;
using Titan.Managers;
using Titan.Match;
using Titan.Ui;

using Titan.Localization;

namespace Titan.DialogStates
{
	public class DialogState_StarterPack : DialogState
	{
		private enum DialogAction_StarterPack
		{
			Buy,
			Close,
		}
		//
		[SerializeField] CanvasScaler canvasScaler;
		//
		[SerializeField] UiButton btn_buy;
		[SerializeField] UiButton btn_close;
		//
		[SerializeField] Text txt_timeLeft;				// time left countdown						
		/// <summary>
		/// Shared by all instances and the static methods. SetTimeLeftString rebuilds it only when
		/// the whole-second value, tracked in cachedTimeStringSeconds, changes.
		/// </summary>
		private static string cachedTimeString;         // cashed time left string
		//
		[SerializeField] Text txt_price;                // price of the offer
		[SerializeField] Text txt_priceOld;             // old full price
		[SerializeField] Text txt_discount;            // discount (70%, or 80% if exp_1_b)
		//
		//
		const int CAN_SHOW_COOLDOWN_HOURS = 12;         // Duration in hours between 2 consecutive shows of the Starter Pack
		//
		//
		[Header("Magnetic pad animation")]
		[SerializeField] private Animator magneticPadAnimator;
		[SerializeField] private RawImage magneticPadGlow;
		[SerializeField] private AnimationCurve magneticPadGlowCurve;
		[SerializeField] private float magneticPadGlowAnimationDuration = 1.0f;
		/// <summary>
		/// Progress through the glow curve from 0 to 1. It is reset on each entry and clamped at 1
		/// in Update, so the glow then holds the curve's last value.
		/// </summary>
		private float magneticPadGlowNormalizedTime = 0.0f;



		/// <summary>
		/// True while the offer is in progress and not over and the current dialog, if any, is not
		/// this one; a null CurrentDialogState counts as closed.
		/// </summary>
		public static bool IsOfferActiveAndDialogClosed
		{
			get
			{
				Player player = PlayerManager.Instance.CurrentPlayer;
				DialogState currentDialog = GameManager.Instance.CurrentDialogState;
				//
				bool isOfferActiveAndDialogClosed = !player.StarterPack_IsOfferOver &&
												player.StarterPack_isOfferInProgress &&
												(currentDialog == null || currentDialog.thisDialogStateEnum != DialogStateEnum.DialogState_StarterPack);
				//
				return isOfferActiveAndDialogClosed;
			}
		}
		//
		//
		//
		public static int GetTimeLeftInSeconds()
		{
			// Returns the last whole-second value computed by SetTimeLeftString, or -1 until that
			// has run once.
			return cachedTimeStringSeconds;
		}
		//
		//
		//
		protected override void Awake()
		{
			base.Awake();
			//
			btn_buy.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_StarterPack.Buy);
			btn_close.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_StarterPack.Close);
			//
			float aspectRatio = (float)Screen.height / (float)Screen.width;
			// Tall screens raise the reference height to 2220. For example, 2340 by 1080 gives
			// 2340 / 1080 ≈ 2.17 > 1.8, while 1920 by 1080 gives ≈ 1.78 and keeps the serialized
			// resolution.
			if(aspectRatio > 1.8f)
			{
				Vector2 referenceResolution = canvasScaler.referenceResolution;
				referenceResolution.y = 2220.0f;
				canvasScaler.referenceResolution = referenceResolution;
			}
		}
		//
		public override void OnEnterDialogState()
		{
			base.OnEnterDialogState();
			//
			bool isExperiment1_A = RemoteConfig.Instance.values.experiment_1 != "exp_1_b";
			//
			// set discount text
			txt_discount.font = LocalizationManager.Get(LocalizationFontType.Font_1);
			// Variant A is any experiment_1 value other than exp_1_b, so an empty or unknown value
			// falls back to A, with the 70% text and the bundle_1_a price.
			if(isExperiment1_A)
			{
				txt_discount.text = LocalizationManager.Get("GENERIC_70%_OFF");
			}
			else
			{
				txt_discount.text = LocalizationManager.Get("GENERIC_80%_OFF");
			}
			//
			Player currentPlayer = PlayerManager.Instance.CurrentPlayer;
			// The first show starts the offer clock by stamping FirstShownDateTime, which the
			// countdown and ValidateOfferTime measure from. Every show updates LastShownDateTime,
			// which TryShow's cooldown uses, and the save persists both.
			if (currentPlayer.StarterPack_isOfferInProgress == false)
			{
				currentPlayer.StarterPack_isOfferInProgress = true;
				currentPlayer.StarterPack_FirstShownDateTime = System.DateTime.Now;
			}
			currentPlayer.StarterPack_LastShownDateTime = System.DateTime.Now;
			//
			GameManager.Instance.SaveGame();
			//
			SetTimeLeftString();
			// SetTimeLeftString must run first so the cache reflects the current time; it also
			// updates the home UI timer.
			txt_timeLeft.text = cachedTimeString;
			if(isExperiment1_A)
			{
				txt_price.text = IabManager.Instance.GetProductPrice("bundle_1_a");
			}
			else
			{
				txt_price.text = IabManager.Instance.GetProductPrice("bundle_1_b");
			}
			// The old price always comes from bundle_1_a_full, whichever variant is shown.
			txt_priceOld.text = IabManager.Instance.GetProductPrice("bundle_1_a_full");
			//
			// magnetic pad animation
			magneticPadAnimator.Play("MagneticPadRotateIntro", 0, 0.0f);
			// Restarts the glow curve in step with the intro animation, which is played from its
			// start.
			magneticPadGlowNormalizedTime = 0.0f;
		}
		//
		//
		public override void OnExitDialogState()
		{
			base.OnExitDialogState();
		}
		//
		//
		void Update()
		{
			// magnetic pad glow
			Color c = magneticPadGlow.color;
			// Example: with the default duration of 1.0 and a 0.02 s frame, the time advances by
			// 0.02 per frame and reaches 1 after about 50 frames.
			c.a = magneticPadGlowCurve.Evaluate(magneticPadGlowNormalizedTime);
			magneticPadGlow.color = c;
			magneticPadGlowNormalizedTime += Time.deltaTime / magneticPadGlowAnimationDuration;
			if (magneticPadGlowNormalizedTime > 1.0f)
			{
				magneticPadGlowNormalizedTime = 1.0f;
			}
			//
			// offer time
			if (!ValidateOfferTime())
			{
				((HomeUiController)HomeGameState.Instance.UiController).SetSpecialOfferVisibility(false);
				// When ValidateOfferTime fails, which also marks the offer over and saves if it
				// has just expired, the home special-offer badge is hidden before the dialog
				// closes.
				GameManager.Instance.CloseCurrentDialog();
			}
			else
			{
				SetTimeLeftString();
				txt_timeLeft.text = cachedTimeString;
			}
		}

		//
		//
		//
		public override void HandleUiEvent(object data)
		{
			if (data is DialogAction_StarterPack)
			{
				DialogAction_StarterPack action = (DialogAction_StarterPack)data;
				switch (action)
				{
					case DialogAction_StarterPack.Buy:
						{
							// Without billing the button does nothing; the product purchased
							// matches the variant chosen in OnEnterDialogState.
							if (IabManager.Instance.IsBillingAvailable())
							{
								bool isExperiment1_A = RemoteConfig.Instance.values.experiment_1 != "exp_1_b";
								if(isExperiment1_A)
								{
									IabManager.Instance.PurchaseProduct("bundle_1_a");
								}
								else
								{
									IabManager.Instance.PurchaseProduct("bundle_1_b");
								}
							}
						}
						break;
					//
					case DialogAction_StarterPack.Close:
						{
							GameManager.Instance.CloseCurrentDialog();
						}
						break;
				}
			}
		}
		//
		//
		//

		//
		//
		// static methods
		public static void SetTimeLeftString()
		{
			Player player = PlayerManager.Instance.CurrentPlayer;
			// Time left is the remote duration in seconds minus the time since the first show. For
			// example, 1440 minutes with 20 hours passed gives 86400 - 72000 = 14400 s, shown as
			// 04:00:00.
			TimeSpan timePassed = System.DateTime.Now - player.StarterPack_FirstShownDateTime;
			float timeLeftInSeconds = RemoteConfig.Instance.values.bundle_1_duration_minutes * 60.0f - (float)timePassed.TotalSeconds;
			int timeLeftInSecondsValue = (int)timeLeftInSeconds;
			//
			HomeUiController HUIC = (HomeUiController)HomeGameState.Instance.UiController;
			//
			if (timeLeftInSecondsValue != cachedTimeStringSeconds)
			{
				// Example: 3725 s gives hours 1, minutes (3725 % 3600) / 60 = 2 and seconds 5,
				// formatted as 01:02:05; each part under 10 gets a leading zero. Hours are not
				// capped, so 100 hours print as 100.
				cachedTimeStringSeconds = timeLeftInSecondsValue;
				//
				int hours = timeLeftInSecondsValue / 3600;
				int minutes = (timeLeftInSecondsValue % 3600) / 60;
				int seconds = timeLeftInSecondsValue % 60;
				//
				StringBuilder stringBuilder = Utility.StringBuilder;
				// Utility.StringBuilder is shared, so its length is cleared before use.
				stringBuilder.Length = 0;
				//
				// hours
				if (hours < 10)
				{
					stringBuilder.Append("0");
				}
				stringBuilder.Append(hours.ToString());
				stringBuilder.Append(":");
				//
				// minutes
				if (minutes < 10)
				{
					stringBuilder.Append("0");
				}
				stringBuilder.Append(minutes.ToString());
				stringBuilder.Append(":");
				//
				// seconds
				if (seconds < 10)
				{
					stringBuilder.Append("0");
				}
				stringBuilder.Append(seconds.ToString());
				//
				cachedTimeString = stringBuilder.ToString();
			}
			//
			HUIC.SetSpecialOfferTimerText(cachedTimeString);
			// The home timer text is pushed on every call, and the badge is visible only while the
			// unrounded time left is above zero.
			HUIC.SetSpecialOfferVisibility(timeLeftInSeconds > 0);
		}
		//
		public static void BuyStarterPackContent()
		{
			// Ends the offer, then grants 10000 primary and 100 secondary currency with animation
			// through the current state's currency container. It buys the magnetic pad only if it
			// is still locked, applies the equipped pad skin, adds two hours of unlimited lives
			// and saves once at the end.
			Player player = PlayerManager.Instance.CurrentPlayer;
			//
			player.StarterPack_IsOfferOver = true;
			player.StarterPack_boughtDateTime = System.DateTime.Now;
			//
			CurrencyContainerController currencyCC = GameManager.Instance.CurrentGameState.UiController.CurrencyContainerController;
			currencyCC.AddAnimatedPrimaryCurrency(10000);
			currencyCC.AddAnimatedSecondaryCurrency(100);
			// 
			// Magnetic Pad
			PadColorScheme.PadColorSchemeStatus magneticPadStatus;
			player.GetPadColorSchemeStatus(1, 0, out magneticPadStatus);
			if (magneticPadStatus == PadColorScheme.PadColorSchemeStatus.Locked)
			{
				player.BuyPad(1, 0);
			}
			player.EquipPadSkin();
			// 
			// Lives
			currencyCC.EnergyController.AddUnlimitedLivesFor2Hours();
			// 
			GameManager.Instance.SaveGame();
		}
		//
		public static bool ValidateOfferTime()
		{
			// Returns true only for an offer that is in progress, not over, and whose age in
			// minutes is within the remote duration. Once the duration is exceeded (for example
			// 1500 minutes against 1440), it marks the offer over and saves, so later calls return
			// false without rechecking the time.
			Player player = PlayerManager.Instance.CurrentPlayer;
			//
			if (player.StarterPack_IsOfferOver == false &&
				player.StarterPack_isOfferInProgress == true)
			{
				System.TimeSpan timePassed = System.DateTime.Now - player.StarterPack_FirstShownDateTime;
				if (timePassed.TotalMinutes > RemoteConfig.Instance.values.bundle_1_duration_minutes)
				{
					player.StarterPack_IsOfferOver = true;
					GameManager.Instance.SaveGame();
				}
				else
				{
					return true;
				}
			}
			//
			return false;
		}
		//
		public static bool TryShow()
		{
			// Returns false once the magnetic pad (pad 1, scheme 0) is no longer locked. Otherwise
			// it requires no open dialog, billing available, the offer not over and the level at
			// bundle_1_level_treshold completed. A first offer then opens the dialog. An offer
			// already in progress and still valid reopens it only after more than
			// CAN_SHOW_COOLDOWN_HOURS since the last show (13 hours passes, 12 does not). The
			// result is true only for that valid in-progress case, whether or not it opened; a
			// first-time open returns false.
			GameManager gameManager = GameManager.Instance;
			Player player = PlayerManager.Instance.CurrentPlayer;
			//
			PadColorScheme.PadColorSchemeStatus magneticPadStatus;
			player.GetPadColorSchemeStatus(1, 0, out magneticPadStatus);
			//
			if (magneticPadStatus != PadColorScheme.PadColorSchemeStatus.Locked)
			{
				return false;
			}
			//
			if (gameManager.CurrentDialogState == null &&
				IabManager.Instance.IsBillingAvailable() &&
				player.StarterPack_IsOfferOver == false)
			{
				bool isCompletedEnough = player.GetLevelData(RemoteConfig.Instance.values.bundle_1_level_treshold).levelCompleted;
				//
				if (player.StarterPack_isOfferInProgress == false)
				{
					if (isCompletedEnough)
					{
						GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_StarterPack);
					}
				}
				else
				{
					if (ValidateOfferTime())
					{
						if ((System.DateTime.Now - player.StarterPack_LastShownDateTime).TotalHours > CAN_SHOW_COOLDOWN_HOURS &&
								isCompletedEnough)
						{
							gameManager.OpenDialog(DialogStateEnum.DialogState_StarterPack);
						}
						return true;
					}
				}
			}
			return false;
		}
		//
		//
		//
		private static int cachedTimeStringSeconds = -1;
		//
		//
		//
	}
}
