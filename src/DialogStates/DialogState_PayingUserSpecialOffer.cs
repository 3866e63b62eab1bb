/*
 * Runs a timed purchase offer whose state lives in player fields. `TryShow` decides whether to
 * start the offer, or to reopen an active one after a cooldown. While the dialog is open,
 * `UpdateDialogState` checks for expiry with `ValidateOfferTime` and either closes the dialog and
 * hides the home offer button, or refreshes the countdown through `SetTimeLeftString`. The
 * countdown text is cached in static fields and shared with the home UI timer.
 */
namespace Titan.DialogStates
{
  using GameStates;
  using Managers;
  using System;
  using System.Text;
  using Ui;
  using UnityEngine;
  using UnityEngine.UI;

  public class DialogState_PayingUserSpecialOffer : DialogState
  {
    /// <summary>
    /// Last whole-second value that was formatted; starting at -1 forces formatting on the first
    /// call.
    /// </summary>
    private static int cachedTimeLeft = -1;
    /// <summary>
    /// True while the offer is running and not over, and this dialog is not the current one.
    /// </summary>
    public static bool IsOfferActiveAndDialogClosed
    {
      get
      {
        var player = PlayerManager.Instance.CurrentPlayer;
        var gameManager = GameManager.Instance;
        var currentDialog = gameManager.CurrentDialogState;
        return player.PayingUserSpecialOffer_over == false &&
               player.PayingUserSpecialOffer_active == true &&
               (currentDialog == null || currentDialog.thisDialogStateEnum != DialogStateEnum.DialogState_PayingUserSpecialOffer);
      }
    }
    private enum DialogAction_PayingUserSpecialOffer { Close, Buy }

    [SerializeField]
    private UiButton btn_close;
    [SerializeField]
    private UiButton btn_buy;

    [SerializeField]
    private Text txt_price;
    [SerializeField]
    private Text txt_timeLeft;
    [SerializeField]
    private Text txt_secondaryCurrencyAmount;

    protected override void Awake()
    {
      base.Awake();
      this.btn_buy.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_PayingUserSpecialOffer.Buy);
      this.btn_close.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_PayingUserSpecialOffer.Close);
    }

    /// <summary>
    /// Shared with the home UI timer, so the same text appears in both places.
    /// </summary>
    private static string cachedTimeLeftString;
    /// <summary>
    /// Hours that must pass since the offer was last shown before an active offer reopens.
    /// </summary>
    private const int DIALOG_SHOW_COOLDOWN = 8;

    public override void OnEnterDialogState()
    {
      base.OnEnterDialogState();
      var player = PlayerManager.Instance.CurrentPlayer;
      // Updated on every showing so that the cooldown in `TryShow` counts from the latest opening.
      player.PayingUserSpecialOffer_lastShownDateTime = DateTime.Now;
      GameManager.Instance.SaveGame();
      DialogState_PayingUserSpecialOffer.SetTimeLeftString();

      this.txt_timeLeft.text = DialogState_PayingUserSpecialOffer.cachedTimeLeftString;
      this.txt_secondaryCurrencyAmount.text = RemoteConfig.Instance.values.shiny_pack_secondary_currency_amount.ToString();

      // Uses the store price when billing is available; otherwise a plain "BUY" label.
      if (IabManager.Instance.IsBillingAvailable() == true)
      {
        this.txt_price.text = IabManager.Instance.GetProductPrice("bundle_3_a");
      }
      else
      {
        this.txt_price.text = "BUY";
      }
    }

    public override void UpdateDialogState()
    {
      base.UpdateDialogState();
      var validOfferTime = DialogState_PayingUserSpecialOffer.ValidateOfferTime();

      // Closes as soon as the offer has expired or was already marked over.
      if (validOfferTime == false || PlayerManager.Instance.CurrentPlayer.PayingUserSpecialOffer_over == true)
      {
        (HomeGameState.Instance.UiController as HomeUiController).SetSpecialOfferVisibility(false);
        GameManager.Instance.CloseCurrentDialog();
      }
      else
      {
        DialogState_PayingUserSpecialOffer.SetTimeLeftString();
        this.txt_timeLeft.text = DialogState_PayingUserSpecialOffer.cachedTimeLeftString;
      }
    }

    public override void HandleUiEvent(object data)
    {
      if (data is DialogAction_PayingUserSpecialOffer)
      {
        var dialogAction = (DialogAction_PayingUserSpecialOffer)data;
        switch (dialogAction)
        {
          case DialogAction_PayingUserSpecialOffer.Close:
            GameManager.Instance.CloseCurrentDialog();
            break;
          case DialogAction_PayingUserSpecialOffer.Buy:
            // Without billing, the buy button does nothing.
            if (IabManager.Instance.IsBillingAvailable() == true)
            {
              IabManager.Instance.PurchaseProduct("bundle_3_a");
            }
            break;
        }
      }
    }

    public static void SetTimeLeftString()
    {
      var player = PlayerManager.Instance.CurrentPlayer;

      var timeSpanSinceFirstShown = (DateTime.Now - player.PayingUserSpecialOffer_firstShownDateTime);
      var totalSecondsTimerDuration = RemoteConfig.Instance.values.shiny_pack_duration_minutes * 60;
      // Remaining seconds are the configured minutes times 60, minus the elapsed time. With 60
      // minutes and 1000.4 s elapsed, this gives 2599.6, truncated to 2599, which formats as
      // "00:43:19".
      var totalSecondsLeft = totalSecondsTimerDuration - (float)timeSpanSinceFirstShown.TotalSeconds;

      int totalSecondsLeft_int = (int)totalSecondsLeft;

      var homeUiController = (HomeGameState.Instance.UiController as HomeUiController);

      // Reformats only when the whole-second value changes; the shared string builder is reused.
      if (totalSecondsLeft_int != DialogState_PayingUserSpecialOffer.cachedTimeLeft)
      {
        cachedTimeLeft = totalSecondsLeft_int;

        // Converts the time to a readable format "00:00:00"
        int hours = totalSecondsLeft_int / 3600;
        int mins = (totalSecondsLeft_int % 3600) / 60;
        int secs = totalSecondsLeft_int % 60;

        StringBuilder sb = Utility.StringBuilder;
        // The builder is shared, so it must be emptied before reuse.
        sb.Length = 0; // Equivalent to StringBuilder.Clear()

        //Hours
        if (hours < 10)
          sb.Append("0");
        sb.Append(hours.ToString());

        sb.Append(":");

        //Minutes
        if (mins < 10)
          sb.Append("0");
        sb.Append(mins.ToString());

        sb.Append(":");

        //Seconds
        if (secs < 10)
          sb.Append("0");
        sb.Append(secs.ToString());

        DialogState_PayingUserSpecialOffer.cachedTimeLeftString = sb.ToString();
      }

      homeUiController.SetSpecialOfferTimerText(DialogState_PayingUserSpecialOffer.cachedTimeLeftString);
      // The home timer text is set on every call; the button is hidden once no time is left.
      homeUiController.SetSpecialOfferVisibility(totalSecondsLeft > 0);
    }

    public static bool ValidateOfferTime()
    {
      var player = PlayerManager.Instance.CurrentPlayer;
      var timerIsAlreadyOver = player.PayingUserSpecialOffer_over;

      if (timerIsAlreadyOver == true)
      {
        return false;
      }

      var timeSpanSinceFirstShown = (DateTime.Now - player.PayingUserSpecialOffer_firstShownDateTime);
      var timerDurationMinutes = RemoteConfig.Instance.values.shiny_pack_duration_minutes;
      // The check is strict, so the offer is still valid at exactly the configured minute count.
      var timerIsOver = timeSpanSinceFirstShown.TotalMinutes > timerDurationMinutes;


      if (timerIsOver == true)
      {
        // The over flag is persisted, so later calls return false straight away.
        player.PayingUserSpecialOffer_over = true;
        GameManager.Instance.SaveGame();
        return false;
      }
      else
      {
        return true;
      }
    }

    public static bool TryShow()
    {
      var player = PlayerManager.Instance.CurrentPlayer;
      if (player.PayingUserSpecialOffer_over == false)
      {
        if (player.PayingUserSpecialOffer_active == false)
        {
          // The offer becomes eligible 24 hours after the starter pack was bought. Otherwise it
          // becomes eligible 24 hours after the starter pack window (first shown plus its
          // duration) ended; for example, first shown at noon with 120 minutes means eligible from
          // 14:00 the next day.
          var show = player.StarterPack_boughtDateTime != DateTime.MinValue;
          if (show == true)
          {
            show = (DateTime.Now - player.StarterPack_boughtDateTime).TotalHours >= 24;
          }
          if (show == false && player.StarterPack_FirstShownDateTime != DateTime.MinValue)
          {
            show = (DateTime.Now - player.StarterPack_FirstShownDateTime.AddMinutes(RemoteConfig.Instance.values.bundle_1_duration_minutes)).TotalHours >= 24;
          }

          if (show == true)
          {
            var iabManager = IabManager.Instance;
            if (iabManager.IsBillingAvailable() == true)
            {
              // If the most expensive bought item is more expensive than this one, dont show this one.
              if (player.MostExpensiveItemBoughtSKU != string.Empty &&
                  iabManager.GetProductPriceValue("bundle_3_a") < iabManager.GetProductPriceValue(player.MostExpensiveItemBoughtSKU))
              {
                return false;
              }

              player.PayingUserSpecialOffer_active = true;
              player.PayingUserSpecialOffer_firstShownDateTime = DateTime.Now;
              player.PayingUserSpecialOffer_lastShownDateTime = DateTime.Now;
              GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_PayingUserSpecialOffer);
              return true;
            }
          }
        }
        else
        {
          // An active offer reopens only when at least the cooldown hours have passed since it was
          // last shown.
          var showDialog = (DateTime.Now - player.PayingUserSpecialOffer_lastShownDateTime).TotalHours >= DIALOG_SHOW_COOLDOWN;

          if (showDialog == true)
          {
            GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_PayingUserSpecialOffer);
          }
        }
      }

      // Reached by every path that did not start the offer, including a cooldown reopen.
      return false;
    }
  }
}
