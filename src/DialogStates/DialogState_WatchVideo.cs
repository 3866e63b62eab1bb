/*
 * Manages rewarded-video watching. The static settings and ShowWatchVideoButton maintain each
 * player's daily quota and batch of watchable videos, while the dialog explains the feature and
 * pays out rewards. OnVideoAdRewarded opens the dialog, and entering it with the tutorial flag off
 * grants one reward and updates the counters; a tutorial entry only shows help text. Pressing
 * watch clears the tutorial flag, starts an ad and closes the dialog, so the next entry pays out.
 * While open, the dialog refreshes the remaining count or a countdown to the next refill each
 * frame.
 */
namespace Titan.DialogStates
{
    using System;
    using UnityEngine;
    using UnityEngine.UI;

    using Ui;
    using Managers;
    using Localization;
    using Audio;

    public class DialogState_WatchVideo : DialogState
    {
        private enum DialogAction_WatchVideo
        {
            WatchVideo,
            Close,
        }


        #region Inspector

        [SerializeField] private UiButton btn_watch;
        [SerializeField] private UiButton btn_close;
        [SerializeField] private Text txt_tutorial;
        [SerializeField] private Text txt_title;
        [SerializeField] private Text txt_rewardValue;
        [SerializeField] private Text txt_NextVideoInTime;
        [SerializeField] private Text txt_NextVideoInTimeValue;
        [SerializeField] private Text txt_VideosRemaining;
        [SerializeField] private Text txt_VideosRemainingValue;
        [SerializeField] private Image rewardGraphic_Coin;
        [SerializeField] private Image rewardGraphic_Gems;
        [SerializeField] private Text btn_watch_text;
        [SerializeField] private Image img_cogwheel;
        [SerializeField] private Image img_cogwheel_shadow;
        [SerializeField] private AudioObject getCurrencyAudioObject;
        [SerializeField] private Material grayscaleMaterial;
        [SerializeField] private LocalizationFontType timeRemainingFontType;
        #endregion

        #region Private

        private bool showTutorial;
        /// <summary>
        /// Set through the write-only properties below. They are read as the refill cooldown, batch
        /// size, daily cap, unlock level and on/off switch.
        /// </summary>
        private static int videoCooldownMinutes;
        private static int videoBatchSize;
        private static int videoCapPerDay;
        private static int levelTreshold;
        /// <summary>
        /// Zero turns the feature off: ShowWatchVideoButton then returns false without touching the
        /// player's counters.
        /// </summary>
        private static int reward_enabled;
        /// <summary>
        /// Raised by OnVideoAdRewarded and cleared again on every entry into the dialog.
        /// </summary>
        private static bool openWatchVideoDialog = false;

        #endregion

        public static int VideoCooldownMinutes { set { videoCooldownMinutes = value; } }
        public static int VideoBatchSize { set { videoBatchSize = value; } }
        public static int VideoCapPerDay { set { videoCapPerDay = value; } }
        public static int LevelTreshold { set { levelTreshold = value; } }
        public static int Reward_enabled { set { reward_enabled = value; } }
        public static bool OpenWatchVideoDialog { get { return openWatchVideoDialog; } set { openWatchVideoDialog = value; } }

        public static int GetVideosLeftValue()
        {
            return PlayerManager.Instance.CurrentPlayer.VideosInCurrentBatch;
        }

        /// <summary>
        /// Besides answering whether a video can be watched, this updates the player's quota, so
        /// calling it is what applies daily resets and cooldown refills. It leaves the counters
        /// alone while no ad is available, the threshold level is locked or rewards are off.
        /// </summary>
        public static bool ShowWatchVideoButton()
        {
            bool levelCheckPassed = !PlayerManager.Instance.CurrentPlayer.GetLevelData(levelTreshold).locked;
            bool hasVideo = AdsManager.Instance.IsVideoAvailable();

            if (!hasVideo || !levelCheckPassed || reward_enabled == 0)
                return false;

            Player player = PlayerManager.Instance.CurrentPlayer;

            DateTime previousFill = DateTime.FromBinary(player.PreviousVideoRewardFillTime);
            DateTime now = DateTime.Now;

            // On the first check of a new calendar day the counters are reset and a full batch is
            // granted, then saved at once.
            if (now.Date != previousFill.Date)
            {
                player.VideosWatchedToday = 0;
                player.RecievedGemFromVideosToday = false;
                player.VideosInCurrentBatch = (byte)videoBatchSize;
                player.PreviousVideoRewardFillTime = now.ToBinary();

                GameManager.Instance.SaveGame();
            }
            else if (player.VideosWatchedToday < videoCapPerDay)
            {
                if ((now - previousFill).TotalMinutes >= videoCooldownMinutes)
                {
                    int refillAmount = videoBatchSize;
                    int currentAmount = player.VideosInCurrentBatch;
                    // A refill tops the batch up to videoBatchSize: with nothing left the full
                    // batch is added, otherwise only the gap. Example: batch size 3 with 1 left
                    // adds 2.
                    int maxPossibleRefil = currentAmount + refillAmount <= videoBatchSize ? refillAmount : videoBatchSize - currentAmount;

                    // The top-up is shrunk so that watched plus queued videos stay within the
                    // daily cap. Example: cap 10, 8 watched, 1 left, and a top-up of 2 would reach
                    // 11, so only 10 - 9 = 1 is added.
                    if (maxPossibleRefil + currentAmount + player.VideosWatchedToday <= videoCapPerDay)
                        player.VideosInCurrentBatch += (byte)maxPossibleRefil;
                    else
                    {
                        maxPossibleRefil = videoCapPerDay - (player.VideosWatchedToday + player.VideosInCurrentBatch);
                        player.VideosInCurrentBatch += (byte)maxPossibleRefil;
                    }

                    // The cooldown restarts from now even when nothing was added. Unlike the daily
                    // reset, this path does not save.
                    player.PreviousVideoRewardFillTime = now.ToBinary();
                }
            }

            return player.VideosInCurrentBatch > 0;
        }

        protected override void Awake()
        {
            base.Awake();

            btn_watch.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_WatchVideo.WatchVideo);
            btn_close.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_WatchVideo.Close);

            // The dialog works on its own copy of the grayscale material rather than the shared
            // asset.
            grayscaleMaterial = Material.Instantiate(grayscaleMaterial);

            Color c = btn_watch_text.color;
            // Same alpha that ToggleWatchVideo uses for the enabled state.
            c.a = 220f/255f;
            btn_watch_text.color = c;
        }

        public override void OnEnterDialogState()
        {
            base.OnEnterDialogState();

            txt_NextVideoInTimeValue.font = LocalizationManager.Get(timeRemainingFontType);

            openWatchVideoDialog = false;

            showTutorial = PlayerManager.Instance.CurrentPlayer.ShowWatchVideoTutorial;

            if (showTutorial)
            {
                txt_tutorial.gameObject.SetActive(showTutorial);
                txt_title.gameObject.SetActive(!showTutorial);
                txt_rewardValue.gameObject.SetActive(!showTutorial);
                rewardGraphic_Coin.gameObject.SetActive(!showTutorial);
                rewardGraphic_Gems.gameObject.SetActive(!showTutorial);
                txt_NextVideoInTime.gameObject.SetActive(!showTutorial);
                txt_VideosRemaining.gameObject.SetActive(!showTutorial);
            }
            else
            {
                // Every non-tutorial entry pays out one reward and consumes one video from the
                // batch.
                GiveRewardForWatching();
                getCurrencyAudioObject.Play();
                txt_tutorial.gameObject.SetActive(false);
                txt_title.gameObject.SetActive(true);

                // Read before ShowWatchVideoButton may refill the batch. The labels can reflect
                // the pre-refill count until UpdateDialogState recomputes them next frame.
                bool hasVideosLeft = PlayerManager.Instance.CurrentPlayer.VideosInCurrentBatch > 0;

                ToggleWatchVideo(ShowWatchVideoButton());

                txt_NextVideoInTime.gameObject.SetActive(!hasVideosLeft);
                txt_VideosRemaining.gameObject.SetActive(!showTutorial && hasVideosLeft);
            }
        }

        public override void UpdateDialogState()
        {
            base.UpdateDialogState();
            Player player = PlayerManager.Instance.CurrentPlayer;
            DateTime today = DateTime.Today;
            DateTime timeLastRefilled = DateTime.FromBinary(player.PreviousVideoRewardFillTime);
            // ShowWatchVideoButton runs here only when the batch is empty, which lets an expired
            // cooldown refill it while the dialog is open.
            bool hasVideosLeft = player.VideosInCurrentBatch > 0 || ShowWatchVideoButton();

            if (!hasVideosLeft)
            {

                // The countdown targets midnight when the cooldown would end on a later day or the
                // daily cap is used up, because the daily reset then comes first. Example: a
                // refill at 23:30 with a 60-minute cooldown ends at 00:30 the next day, so the
                // timer counts to midnight.
                if (timeLastRefilled.Day != timeLastRefilled.AddMinutes(videoCooldownMinutes).Day || player.VideosWatchedToday == videoCapPerDay)
                {

                    var timeSpan = today.AddDays(1).Subtract(System.DateTime.Now);

                    // Only hours, minutes and seconds are printed; whole days in the span are not
                    // shown.
                    txt_NextVideoInTimeValue.text = string.Format("{0:00}:{1:00}:{2:00}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
                }
                else
                {
                    var timeSpan = timeLastRefilled.AddMinutes(videoCooldownMinutes).Subtract(System.DateTime.Now);
                    txt_NextVideoInTimeValue.text = string.Format("{0:00}:{1:00}:{2:00}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
                }
            }
            else
            {
                txt_NextVideoInTime.gameObject.SetActive(!hasVideosLeft);
                txt_VideosRemaining.gameObject.SetActive(!showTutorial && hasVideosLeft);
                ToggleWatchVideo(ShowWatchVideoButton());
                txt_VideosRemainingValue.text = GetVideosLeftValue().ToString();
            }

            // Spins the cogwheel and its shadow at 120 degrees per second, independent of frame
            // rate.
            float rotateAmount = -120f * Time.deltaTime;
            img_cogwheel.transform.Rotate(0f, 0f, rotateAmount);
            img_cogwheel_shadow.transform.Rotate(0f, 0f, rotateAmount);
        }

        public override void HandleUiEvent(object data)
        {
            if (data is DialogAction_WatchVideo)
            {
                switch ((DialogAction_WatchVideo)data)
                {
                    case DialogAction_WatchVideo.WatchVideo:
                        {
                            StartPlayingIncentivizedVideo();
                            // Clearing the flag here means the next entry into the dialog takes
                            // the payout branch.
                            PlayerManager.Instance.CurrentPlayer.ShowWatchVideoTutorial = false;
                            GameManager.Instance.CloseCurrentDialog();
                            break;
                        }
                    case DialogAction_WatchVideo.Close:
                        GameManager.Instance.CloseCurrentDialog();
                        break;
                }
            }
        }

        private void GiveRewardForWatching()
        {
            var gm = GameManager.Instance;
            Player player = PlayerManager.Instance.CurrentPlayer;
            int value;

            bool isSecondaryCurrency = GenerateReward(out value);

            // The last video of the day turns a coin reward into one gem when no gem came from
            // videos today. Example: cap 10, 9 watched, and a coin reward becomes 1 gem.
            if (player.VideosWatchedToday + 1 == videoCapPerDay && !player.RecievedGemFromVideosToday && !isSecondaryCurrency)
            {
                isSecondaryCurrency = true;
                value = 1;
            }

            txt_rewardValue.gameObject.SetActive(true);

            txt_rewardValue.text = "x " + value;

            rewardGraphic_Gems.gameObject.SetActive(isSecondaryCurrency);
            rewardGraphic_Coin.gameObject.SetActive(!isSecondaryCurrency);

            if (isSecondaryCurrency)
            {
                gm.CurrentGameState.UiController.CurrencyContainerController.AddAnimatedSecondaryCurrency(value);
                player.RecievedGemFromVideosToday = true;
            }

            else
            {
                gm.CurrentGameState.UiController.CurrencyContainerController.AddAnimatedPrimaryCurrency(value);
            }

            // Counters change only after the currency is granted, and the save follows.
            player.VideosInCurrentBatch--;
            player.VideosWatchedToday++;
            player.VideosWatchedTotal++;

            gm.SaveGame();
        }

        private bool GenerateReward(out int value)
        {
            var reward = RemoteConfig.Instance.VideoRewardGenerator.GenerateReward();

            bool isSecondaryCurrency = reward.type == RemoteConfig.CurrencyRewardGenerator.CurrencyType.Secondary;
            value = reward.amount;

            return isSecondaryCurrency;
        }

        private void StartPlayingIncentivizedVideo()
        {
            // In the editor a web page is opened in place of a video ad.
            if (BuildInfo.IsEditor())
            {
                Application.OpenURL("www.google.com");
            }
            else
            {
                if (AdsManager.Instance.IsVideoAvailable())
                {
                    AdsManager.Instance.ShowVideo(AdsManager.VideoRequestSource.watchVideo);
                }
            }
        }

        private void ToggleWatchVideo(bool enabled)
        {
            btn_watch.interactable = enabled;
            btn_watch.image.material = enabled ? null : grayscaleMaterial;
            Color c = btn_watch_text.color;
            c.a = enabled ? 220f / 255f : 0.5f;
            btn_watch_text.color = c;
            // True only when the button is off while videos remain in the batch. That happens when
            // no ad is loaded, the threshold level is locked or rewards are disabled; the spinning
            // cogwheel then replaces the label.
            bool isLevelCapReached = !enabled && PlayerManager.Instance.CurrentPlayer.VideosInCurrentBatch != 0;
            img_cogwheel.gameObject.SetActive(isLevelCapReached);
            img_cogwheel_shadow.gameObject.SetActive(isLevelCapReached);
            btn_watch_text.gameObject.SetActive(!isLevelCapReached);
        }
        /// <summary>
        /// Opens the dialog after a rewarded ad. OnEnterDialogState then clears the flag and pays
        /// out unless the tutorial is still pending.
        /// </summary>
        public static void OnVideoAdRewarded()
        {
            openWatchVideoDialog = true;
            GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_WatchVideo);

        }
    }
}
