/*
 * Runs a timed upsell offer dialog for the gem shop. TryShow decides from the player's stored
 * last-shown time and paying status whether the offer may open, and it keeps the gem shop
 * reference that the dialog later uses for prices and purchases. Entering the dialog starts a
 * fresh 15-minute window only when more than 24 hours have passed since the last one; otherwise it
 * resumes the old window. Each frame the countdown is refreshed, and the dialog closes itself once
 * the window ends or the player becomes a paying user.
 */
namespace Titan.DialogStates
{
    using System;
    using UnityEngine;
    using UnityEngine.UI;

    using Ui;
    using Managers;
    

    public class DialogState_UpsaleOffer : DialogState
    {
        #region Inspector

        [SerializeField] private UiButton btn_close;
        [SerializeField] private UiButton btn_defaultOffer;
        [SerializeField] private UiButton btn_upsaleOffer;
        [SerializeField] private Text txt_value_upsaleCurrency;
        [SerializeField] private Text txt_price_upsale;
        [SerializeField] private Text txt_value_default;
        [SerializeField] private Text txt_price_default;
        [SerializeField] private Text txt_timeLeft;

        #endregion


        /// <summary>
        /// Set only by TryShow when it returns true. OnEnterDialogState and HandleUiEvent call into
        /// it, so TryShow must run before the dialog opens.
        /// </summary>
        private static DialogState_GemShop gemShop = null;
        const int offerUptime_min = 15; // minutes
        const int offerDowntime_hrs = 24; // hours

        /// <summary>
        /// Start of the current offer window, loaded from the player record on entry; SetTimeLeft
        /// measures the countdown from it.
        /// </summary>
        DateTime DTlastUpsaleShown = DateTime.MinValue;


        private enum DialogAction_UpsaleOffer
        {
            Close,
            DefaultOffer,
            UpsaleOffer
        }


        protected override void Awake()
        {
            base.Awake();

            btn_close.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_UpsaleOffer.Close);
            btn_defaultOffer.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_UpsaleOffer.DefaultOffer);
            btn_upsaleOffer.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_UpsaleOffer.UpsaleOffer);
        }


        #region DialogState Methods

        public override void OnEnterDialogState()
        {
            base.OnEnterDialogState();

            gemShop.SetValueAndPriceTextForUpsaleOffer(txt_value_upsaleCurrency, txt_price_upsale, txt_price_default, txt_value_default);
            
            DateTime DTnow = DateTime.Now;
            DTlastUpsaleShown = DateTime.FromBinary(PlayerManager.Instance.CurrentPlayer.LastUpsaleOfferShownDateTime);
            long passed_min = (long)(DTnow - DTlastUpsaleShown).TotalMinutes;

            // A stored 0 decodes to year 1, so the elapsed minutes far exceed 1440 and a new
            // window starts now. Under 1440 minutes the earlier start is kept, so reopening
            // resumes the countdown instead of restarting it.
            if (passed_min > offerDowntime_hrs * 60) // more than 24 hours
            {
                DTlastUpsaleShown = DTnow;
                PlayerManager.Instance.CurrentPlayer.LastUpsaleOfferShownDateTime = DTlastUpsaleShown.ToBinary();
            }
        }

        public override void UpdateDialogState()
        {
            base.UpdateDialogState();

            // Runs every frame, so the offer closes as soon as its window has run out or the
            // player has become a paying user.
            if (!SetTimeLeft()
                || PlayerManager.Instance.CurrentPlayer.IsPayingUser)
            {
                GameManager.Instance.CloseCurrentDialog();
            }
        }

        #endregion


        #region Ui Event handling

        public override void HandleUiEvent(object data)
        {
            if (data is DialogAction_UpsaleOffer)
            {
                var uiEvent = (DialogAction_UpsaleOffer)data;
                if (uiEvent == DialogAction_UpsaleOffer.UpsaleOffer)
                {
                    gemShop.HandleUpgradedUpsaleOfferOption();
                }
                else if (uiEvent == DialogAction_UpsaleOffer.DefaultOffer)
                {
                    gemShop.HandleDefaultUpsaleOffer();
                }
                else if (uiEvent == DialogAction_UpsaleOffer.Close)
                {
                    GameManager.Instance.CloseCurrentDialog();
                }
            }
        }

        #endregion


        bool SetTimeLeft()
        {
            DateTime DTnow = DateTime.Now;
            float timeLeft_sec = (float)(DTnow - DTlastUpsaleShown).TotalSeconds;

            // Example: 130 seconds after the window start leaves 900 - 130 = 770 seconds. Past 900
            // seconds the caller closes the dialog.
            if (timeLeft_sec > offerUptime_min*60) // offer passed uptime
                return false;
            
            timeLeft_sec = offerUptime_min*60 - timeLeft_sec;

            string timeLeft = Utility.GetTimeString(timeLeft_sec);

            // Assigns only when the formatted string differs, so most frames leave the label
            // untouched.
            if(txt_timeLeft.text != timeLeft)
                txt_timeLeft.text = timeLeft;

            return true;
        }


        public static bool TryShow(DialogState_GemShop gemShop)
        {
            DateTime DTnow = DateTime.Now;

            // A never-shown, non-paying player skips this check and can always see the offer.
            if (PlayerManager.Instance.CurrentPlayer.LastUpsaleOfferShownDateTime != 0 || PlayerManager.Instance.CurrentPlayer.IsPayingUser)
            {
                DateTime DTlastUpsaleShown = DateTime.FromBinary(PlayerManager.Instance.CurrentPlayer.LastUpsaleOfferShownDateTime);
                long passed_min = (long)(DTnow - DTlastUpsaleShown).TotalMinutes;
                // True inside the rest period, from 15 minutes to 24 hours after the window start,
                // and that blocks showing. Example: shown 10 minutes ago gives false, so TryShow
                // returns true and the remaining five minutes can be shown. Shown 60 minutes ago
                // gives true, so TryShow returns false.
                bool canBeShown = passed_min > offerUptime_min && passed_min < offerDowntime_hrs * 60;

                if(PlayerManager.Instance.CurrentPlayer.IsPayingUser
                    || canBeShown)
                {
                    return false;
                }
            }

            // Reached only when showing is allowed; a refused call leaves the previously stored
            // shop in place.
            DialogState_UpsaleOffer.gemShop = gemShop;
            return true;
        }
    }
}
