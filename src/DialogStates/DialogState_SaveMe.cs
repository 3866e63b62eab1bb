/*
 * Runs the continue offer shown when a match is lost. On entry it picks a message from the loss
 * cause, derives a price in secondary currency and a brick-shift distance, and decides whether a
 * rewarded video option is shown. Button clicks arrive as DialogAction_SaveMe values through
 * HandleUiEvent, which pays, opens a shop, starts a video or gives up. Paying and a rewarded video
 * both end in ActivateSaveMePerks, which clears the balls, gives a new one, tops up a time goal,
 * shifts the brick pool and re-grants a saved power-up. A countdown driven from UpdateDialogState
 * gives up when it expires, and static counters and flags persist across instances until Awake or
 * ResetSaveMeCount clears them.
 */
namespace Titan.DialogStates
{
    using Titan.Audio;
    using Titan.GameStates;
    using Titan.Localization;
    using Titan.Managers;
    using Titan.Match;
    using static Titan.Match.PowerUp;
    using Titan.Ui;
    using UnityEngine;
    using UnityEngine.UI;

    public class DialogState_SaveMe : DialogState
    {
        [SerializeField] private GameObject extraButtonPanel;
        [SerializeField] private UiButton btn_watchVideo;
        [SerializeField] private UiButton btn_payWithCurrency;
        [SerializeField] private Text payWithCurrencyValue;
        [SerializeField] private Text saveMeText;
        [SerializeField] private DialogOptionTimePressure payWithCurrencyTimePressure;
        [SerializeField] private UiButton quitButton;
        [SerializeField] private AudioObject audio_spendGems;
        [SerializeField] private UiButton btn_primaryCurrency;
        [SerializeField] private UiButton btn_secondaryCurrency;
        [SerializeField] private Text txt_primaryCurrency;
        [SerializeField] private Text txt_secondaryCurrency;
        [SerializeField] private LocalizationFontType saveMeDescriptionFontType;

        /// <summary>
        /// Set by ActivateSaveMePerks when a time goal was restarted or topped up; it is only
        /// reported to analytics on a paid save.
        /// </summary>
        private bool adjustedTime;

        /// <summary>
        /// Vertical shift of the brick pool, in brick rows. The default is overwritten on every
        /// entry by SetSaveMePrice or SetSaveMeBreakoutPrice before any perk reads it.
        /// </summary>
        private float numberOfRowsBumpedUp = 5f;

        /// <summary>
        /// Price in secondary currency for the current offer; it is compared against the balance
        /// for canBuy and deducted on payment.
        /// </summary>
        private int actualPrice;
        /// <summary>
        /// Seconds a time-attack goal is set to on a save, and the number substituted into the
        /// extra-time message.
        /// </summary>
        private float saveMeExtraSeconds = 15f;
        /// <summary>
        /// Static price used instead of the progress-based price when the loss came from the
        /// deathline or from time running out. It can only be set through ConstPrice and is 0 until
        /// then.
        /// </summary>
        private static int constPrice = 0;

        // Save Me Matters
        private static int saveMeCount;

        /// <summary>
        /// Power-up type captured from the active balls on entry and re-granted after the save;
        /// Undefined means nothing is re-granted.
        /// </summary>
        private PowerUpType savedPowerUpType = PowerUpType.Undefined;
        /// <summary>
        /// Set when a save came from a rewarded video, and cleared together with the count.
        /// </summary>
        private static bool videoSaveMe;

        // Currency
        private bool canBuy;

        /// <summary>
        /// Marks that the player went to a shop. When the balance later covers the price, the
        /// countdown is restarted with doubled time, once.
        /// </summary>
        private bool triedToBuy;
        /// <summary>
        /// Requests a one-time refresh of the currency labels on the next update after a shop was
        /// opened.
        /// </summary>
        private bool openedShop;

        /// <summary>
        /// Captured on entry so that give-up, the perks and video eligibility all follow the mode
        /// the dialog opened in.
        /// </summary>
        private bool isBreakout;
        private const float SLOW_DOWN_ON_BREAKOUT_SAVE_ME = 0.75f;
        private const float BREAKOUT_NUMBER_OF_ROWS_BUMBED_UP = 7f;

        private MatchLogicController mlc;

        /// <summary>
        /// Gates the video option. It must be enabled through AllowToShowVideoAd and is cleared
        /// after any video is rewarded or closed.
        /// </summary>
        private static bool allowToShowVideoAd;

        private const string EXTRA_BALL = "SAVEME_EXTRA_BALL";
        private const string PLUS_TIME = "SAVEME_PLUS_TIME";
        private const string MOVE_BRICKS = "SAVEME_MOVE_BRICKS";

        /// <summary>
        /// Payloads bound to the buttons in Awake and handed back to HandleUiEvent.
        /// </summary>
        private enum DialogAction_SaveMe
        {
            PayWithCurrency,
            GiveUp,
            CoinShop,
            GemShop,
            WatchVideo
        }

        #region Properties
        public static int ConstPrice
        {
            set { constPrice = value; }
        }
        public static int SaveMeCount
        {
            get { return saveMeCount; }
        }
        public static bool VideoSaveMe
        {
            get { return videoSaveMe; }
        }
        #endregion

        public static void AllowToShowVideoAd() { allowToShowVideoAd = true; }

        /// <summary>
        /// Binds each button to its action, caches the match logic controller and resets the static
        /// save counters.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            this.btn_payWithCurrency.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_SaveMe.PayWithCurrency);
            this.quitButton.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_SaveMe.GiveUp);
            this.btn_primaryCurrency.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_SaveMe.CoinShop);
            this.btn_secondaryCurrency.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_SaveMe.GemShop);
            this.btn_watchVideo.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_SaveMe.WatchVideo);          

            // The cast assumes the match state's logic controller is a MatchLogicController; every
            // later use of mlc relies on this cached reference.
            this.mlc = (MatchLogicController)MatchGameState.Instance.LogicController;

            saveMeCount = 0;
            videoSaveMe = false;
        }



        /// <summary>
        /// Order matters here. The price methods set numberOfRowsBumpedUp and the video panel, and
        /// canBuy is computed only after actualPrice is known.
        /// </summary>
        public override void OnEnterDialogState()
        {
            base.OnEnterDialogState();
            this.saveMeText.font = LocalizationManager.Get(saveMeDescriptionFontType);

            // Hands the currency labels to the shop dialogs as static references so those dialogs
            // can update them; OnGiveUp clears these references.
            DialogState_CoinShop.dialogPrimaryCurrencyText = this.txt_primaryCurrency;
            DialogState_GemShop.dialogSecondaryCurrencyText = this.txt_secondaryCurrency;

            this.openedShop = false;

            this.txt_primaryCurrency.text = this.txt_primaryCurrency.text = Utility.SpacingForNumbers(PlayerManager.Instance.CurrentPlayer.PrimaryCurrency.ToString());
            this.txt_secondaryCurrency.text = Utility.SpacingForNumbers(PlayerManager.Instance.CurrentPlayer.SecondaryCurrency.ToString());

            this.SetSaveMeText();

            // Cleared before scanning so that a type from an earlier save is not carried over.
            this.savedPowerUpType = PowerUpType.Undefined;
            this.SetNewBallPowerUp();

            this.triedToBuy = false;

            if (LevelManager.Instance.IsBreakoutMode)
            {
                isBreakout = true;
                this.SetSaveMeBreakoutPrice();
            }
            else
            {
                isBreakout = false;
                this.SetSaveMePrice();
            }

            this.canBuy = this.actualPrice <= PlayerManager.Instance.CurrentPlayer.SecondaryCurrency;
            // Starts the countdown with normal time.
            this.payWithCurrencyTimePressure.ActivateTimePressure(false);
   
        }



        public static void ResetSaveMeCount()
        {
            saveMeCount = 0;
            videoSaveMe = false;
        }



        /// <summary>
        /// Polled each frame while the dialog is open; it handles the label refresh after a shop
        /// visit, countdown expiry and the buy state.
        /// </summary>
        public override void UpdateDialogState()
        {
            base.UpdateDialogState();

            if (this.openedShop)
            {
                this.txt_primaryCurrency.text = Utility.SpacingForNumbers(PlayerManager.Instance.CurrentPlayer.PrimaryCurrency.ToString());
                this.txt_secondaryCurrency.text = Utility.SpacingForNumbers(PlayerManager.Instance.CurrentPlayer.SecondaryCurrency.ToString());
                this.openedShop = false;
            }

            // When the countdown runs out, the offer is declined automatically, as if Give Up had
            // been pressed.
            if (!this.payWithCurrencyTimePressure.UpdateTimePressure())
            {
                this.OnGiveUp();
            }

            this.canBuy = this.actualPrice <= PlayerManager.Instance.CurrentPlayer.SecondaryCurrency;

            // Example: price 4 and balance 2, the player opens the gem shop and buys. Once the
            // balance reaches 4, the countdown restarts with doubled time and triedToBuy clears,
            // so this happens only once.
            if (this.triedToBuy && this.canBuy)
            {
                this.ResetTimePressure(true);
                this.triedToBuy = false;
            }

            // The spend sound is attached to the pay button only when a click will actually pay;
            // otherwise the click opens the gem shop with no spend sound attached.
            if (this.canBuy)
            {
                this.btn_payWithCurrency.ButtonClickAO = audio_spendGems;
            }
            else
            {
                this.btn_payWithCurrency.ButtonClickAO = null;
            }
        }



        public void ResetTimePressure(bool doubleTime = false)
        {
            this.payWithCurrencyTimePressure.ActivateTimePressure(doubleTime);
        }



        /// <summary>
        /// Any payload that is not a DialogAction_SaveMe is ignored, so unrelated UI events pass
        /// through without effect.
        /// </summary>
        public override void HandleUiEvent(object data)
        {
            if (!(data is DialogAction_SaveMe))
            {
                return;
            }

            switch ((DialogAction_SaveMe)data)
            {
                case DialogAction_SaveMe.PayWithCurrency:
                    // Without enough currency, the pay button routes to the gem shop and sets
                    // triedToBuy but not openedShop, so UpdateDialogState does not refresh the
                    // labels on return.
                    if (this.canBuy)
                    {
                        this.ActivateOnSaveMeWithCurrency();
                    } else
                    {
                        this.triedToBuy = true;
                        GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_GemShop);
                    }
                    break;
                case DialogAction_SaveMe.GiveUp:
                    this.OnGiveUp();
                    break;
                // The shop buttons set both flags, so the labels refresh and a later affordable
                // balance restarts the countdown.
                case DialogAction_SaveMe.CoinShop:
                    this.openedShop = true;
                    this.triedToBuy = true;
                    GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_CoinShop);
                    break;
                case DialogAction_SaveMe.GemShop:
                    this.openedShop = true;
                    this.triedToBuy = true;
                    GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_GemShop);
                    break;
                case DialogAction_SaveMe.WatchVideo:
                    this.ActivateOnSaveMeWithWatchVideo();
                    break;                    
            } // end switch 
        }



        /// <summary>
        /// Shared decline path used by the Give Up button and by countdown expiry. It shows the
        /// post-match dialog, detaches the shop label references and stops the match music.
        /// </summary>
        private void OnGiveUp()
        {
            this.ActivateOnGiveUp();
            DialogState_CoinShop.dialogPrimaryCurrencyText = null;
            DialogState_GemShop.dialogSecondaryCurrencyText = null;
            AudioManager.Instance.globalAudioObjects.matchMusicAO.Stop();
        }



        /// <summary>
        /// Overridden as empty so the escape input cannot dismiss the offer.
        /// </summary>
        protected override void OnEscape()
        {
            // Do nothing
        }



        /// <summary>
        /// Executed when the save me is ready
        /// </summary>
        private void ActivateOnSaveMeWithCurrency()
        {
            // Counts the paid save before the price is deducted; the count is also what raises the
            // next breakout price.
            saveMeCount++;
            // Deducts by adding a negative amount. The caller checked canBuy, so the balance is at
            // least the price beforehand.
            PlayerManager.Instance.CurrentPlayer.AddSecondaryCurrency(-this.actualPrice);
            MatchGameState.Instance.UiController.RefreshCurrencyValues();
            MatchGameState.Instance.UiController.CurrencyContainerController.RefreshCurrencyInMatchCollected();
            // The perks run before logging so that adjustedTime reflects this save.
            this.ActivateSaveMePerks();
            AnalyticsManager.Instance.Log_screen_saveme(PlayerManager.Instance.CurrentPlayer.SecondaryCurrency, saveMeCount, true, LevelManager.Instance.CurrentLevelId, actualPrice, adjustedTime);
            GameManager.Instance.CloseCurrentDialog();
        }



        /// <summary>
        /// Executed when the save me is ready
        /// </summary>
        private void ActivateOnSaveMeWithWatchVideo()
        {
            // Pausing keeps the offer from expiring while the video plays; OnVideoAdClosed resumes
            // the countdown if time remains.
            this.payWithCurrencyTimePressure.PauseTimer();
            this.StartPlayingIncentivizedVideo();
        }



        /// <summary>
        /// Executed when the save me is not to be taken
        /// </summary>
        private void ActivateOnGiveUp()
        {
            // Logs the decline with a zero price and no time adjustment.
            AnalyticsManager.Instance.Log_screen_saveme(PlayerManager.Instance.CurrentPlayer.SecondaryCurrency, saveMeCount, false, LevelManager.Instance.CurrentLevelId, 0, false);
            this.payWithCurrencyTimePressure.EnableOption();
            GameManager.Instance.CloseCurrentDialog();
            // Which post-match dialog opens depends on the mode captured on entry.
            if (this.isBreakout)
            {
                GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_Breakout_Postmatch);
            }
            else
            {
                GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_LevelTree_Postmatch);
            }
        }



        /// <summary>
        /// Revives all balls and gives the player one extra ball for the current match
        /// </summary>
        private void ActivateSaveMePerks()
        {
            // Cleared first so it only reports adjustments made by this call.
            this.adjustedTime = false;

            BrickPool brickPool = BrickPool.Instance;
            Level currentLevel = LevelManager.Instance.CurrentLevel;

            // Example: pool at y -3, brick height 0.5 and 3 rows gives -1.5. At y -1 with 5 rows,
            // the result of 1.5 is clamped to 0 below. The row count comes from the price method
            // run on entry.
            float posY = brickPool.transform.localPosition.y + currentLevel.BrickSizeAndOffset.y * this.numberOfRowsBumpedUp;

            this.mlc.IsFirstBallActive = false;

            // dont allow bricks to go above 0,0 map position
            posY = posY < 0 ? posY : 0;

            // Restart any broken level goals because of time run out
            if (this.mlc.TimeRunOut)
            {
                // When time ran out, the time-attack goal slot is empty. Each null slot whose
                // prefab is a time-attack goal is rebuilt and set to saveMeExtraSeconds.
                for (int i = 0; i < currentLevel.ActiveLevelGoals.Length; i++)
                {
                    if (currentLevel.ActiveLevelGoals[i] == null && currentLevel.LevelGoalPrefabs[i].Type == PowerUpType.LevelGoal_TimeAttack)
                    {
                        LevelGoal levelGoal = currentLevel.ReinitializeLevelGoal(i);
                        ((LevelGoal_TimeAttack)levelGoal).SetTime(this.saveMeExtraSeconds);
                        this.adjustedTime = true;
                    }
                }
            }
            else
            {
                // increase time for time run goal
                for (int i = 0; i < currentLevel.ActiveLevelGoals.Length; i++)
                {
                    // Otherwise only the first time-attack goal is considered. It is raised to 15
                    // seconds if it has less, so 6 seconds left becomes 15 while 20 stays 20, and
                    // the loop stops there.
                    if (currentLevel.ActiveLevelGoals[i].Type == PowerUpType.LevelGoal_TimeAttack)
                    {
                        if (((LevelGoal_TimeAttack)currentLevel.ActiveLevelGoals[i]).TimeLeft < this.saveMeExtraSeconds)
                        {
                            ((LevelGoal_TimeAttack)currentLevel.ActiveLevelGoals[i]).SetTime(this.saveMeExtraSeconds);
                            this.adjustedTime = true;
                        }

                        break;
                    }
                }
            }

            // set stars to blank
            this.mlc.ScoreProgressBar.ResetStarsImages(true);
            // The stars were blanked first; the progress bar is then redrawn from the current
            // score.
            this.mlc.ScoreProgressBar.UpdateScoreProgress();

            // clear out the balls on screen, give the player a new ball
            BallPool.Instance.ClearActiveBalls();

            // Breakout also slows the shared ball speed by 0.75, floored at the collection's
            // starting speed. A speed of 5.0 becomes 4.25, but with a starting speed of 4.5 it
            // becomes 4.5.
            if (this.isBreakout)
            {
                this.mlc.GiveExtraBall(false, false);
                Ball.GlobalBallVelocity -= SLOW_DOWN_ON_BREAKOUT_SAVE_ME;
                if (Ball.GlobalBallVelocity < BreakoutLevelCollection.Instance.BallStartingVelocity)
                {
                    Ball.GlobalBallVelocity = BreakoutLevelCollection.Instance.BallStartingVelocity;
                }
            }
            else
            {
                this.mlc.GiveExtraBall(false, false);
            }

            this.mlc.ResetDeathLineColor();

            // Move brick pool down 
            brickPool.TeleportBrickPoolPosition(new Vector2(brickPool.transform.localPosition.x, posY));
            
            // give power up if there was any
            if (this.savedPowerUpType != PowerUpType.Undefined)
            {
                // The saved type is placed on the pad, and a pooled power-up of that type is
                // pulled at the origin and activated, then the booster is marked active.
                this.mlc.BoosterOnPad = this.savedPowerUpType;

                PowerUp powerUp = PowerUpPool.Instance.Pull(this.mlc.BoosterOnPad, Vector2.zero, -1);
                powerUp.PowerUp_Activate();
                this.mlc.BoosterActive = true;
            }
        }



        /// <summary>
        /// copies the power up of the ball that has one before save me. if not, nothing happens
        /// </summary>
        private void SetNewBallPowerUp()
        {
            // Walks the active-ball linked list, which works only because this runs on entry,
            // before the perks clear the balls. Balls with no power-up, with Undefined or with
            // PadProjectile are skipped. Otherwise the last qualifying ball sets the type, except
            // that once WreckingBall is stored it is kept.
            for (var ball = BallPool.Instance.ActiveBalls.First; ball != null; ball = ball.Next)
            {
                Ball b = ball.Value;
                if (b.ActivePowerUp != null && b.ActivePowerUp.Type != PowerUpType.Undefined && b.ActivePowerUp.Type != PowerUpType.PadProjectile)
                {
                    if (this.savedPowerUpType != PowerUpType.WreckingBall) // only give wrecking ball so that player is safe from bricks
                        this.savedPowerUpType = b.ActivePowerUp.Type;
                }
            }
        }



        /// <summary>
        /// Sets the text based on if player lost because of deathline, time was out, or lost a ball
        /// </summary>
        private void SetSaveMeText()
        {
            // Time running out takes precedence over the deathline when both are set; any other
            // loss is treated as a lost ball.
            if (this.mlc.TimeRunOut)
            {
                this.saveMeText.text = this.LocalizationParser_ExtraTime();
            }
            else if (this.mlc.DeathlineReached)
            {
                this.saveMeText.text = LocalizationManager.Get(MOVE_BRICKS);
            }
            else
            {
                this.saveMeText.text = LocalizationManager.Get(EXTRA_BALL);
            }
        }



        /// <summary>
        /// Sets the price based on if player lost because of deathline, time was out, or lost a ball
        /// </summary>
        private void SetSaveMePrice()
        {
            // Progress is the share of destroyable bricks broken, with unbreakable bricks counted
            // as destroyed subtracted, clamped to 0..1. Example: 30 destroyed, 0 unbreakable and
            // 100 destroyable gives 0.3, which falls in the second band: price 2 and a shift of
            // 1.5 rows.
            float progress = (float)(LevelManager.Instance.MatchStatTracker.bricksDestroyed - LevelManager.Instance.MatchStatTracker.unbreakableBricksDestroyed) / LevelManager.Instance.CurrentLevel.NumberOfDestroyableBricks;
            progress = Mathf.Clamp01(progress);

            const float prog1 = 0.2f;
            const float prog2 = 0.45f;
            const float prog3 = 0.8f;
            const float prog4 = 1.0f;

            // Each higher band raises both the price and how far the bricks are shifted.
            if (progress <= prog1)
            {
                this.actualPrice = 1;
                this.numberOfRowsBumpedUp = 0.5f;
            }
            else if (prog1 < progress && progress <= prog2)
            {
                this.actualPrice = 2;
                this.numberOfRowsBumpedUp = 1.5f;
            }
            else if (prog2 < progress && progress <= prog3)
            {
                this.actualPrice = 4;
                this.numberOfRowsBumpedUp = 3f;
            }
            else if (prog3 < progress && progress <= prog4)
            {
                this.actualPrice = 8;
                this.numberOfRowsBumpedUp = 5f;
            }

            // Deathline and timeout losses override the progress price with the static constPrice
            // and a full 5-row shift.
            if (this.mlc.DeathlineReached || this.mlc.TimeRunOut)
            {
                this.actualPrice = constPrice;
                this.numberOfRowsBumpedUp = 5f;
            }


            this.payWithCurrencyValue.text = this.actualPrice.ToString();
            // The video option panel is shown only when CanWatchVideoToPay passes for this price.
            this.extraButtonPanel.SetActive(CanWatchVideoToPay(this.actualPrice));
        }



        private void SetSaveMeBreakoutPrice()
        {
            // Doubles with each paid save in the run: 0 saves gives 4, 1 gives 8 and 2 gives 16.
            // The shift is fixed at 7 rows.
            this.actualPrice = (int)Mathf.Pow(2f,(float)(saveMeCount+2));
            this.numberOfRowsBumpedUp = BREAKOUT_NUMBER_OF_ROWS_BUMBED_UP;

            this.payWithCurrencyValue.text = this.actualPrice.ToString();
            this.extraButtonPanel.SetActive(CanWatchVideoToPay(this.actualPrice));
        }



        /// <summary>
        /// Checks, in order: the static video flag; a price cap of 2 outside breakout and 4 in
        /// breakout, so in breakout only the price with no paid saves qualifies; a remote level
        /// threshold; the daily per-mode video limit; and ad availability.
        /// </summary>
        private bool CanWatchVideoToPay(int price)
        {
            if (DialogState_SaveMe.allowToShowVideoAd)
            {
                if ((!isBreakout && price <= 2) || (price <= 4 && isBreakout))
                {
                    Player currentPlayer = PlayerManager.Instance.CurrentPlayer;
                    // A threshold of 5 means a player with 4 completed levels passes.
                    bool pass_levelTreshold = (currentPlayer.MaxLevelCompleted >= RemoteConfig.Instance.values.saveme_watch_video_level_treshold - 1);

                    if (pass_levelTreshold)
                    {
                        // On the first check of a new day, both daily counters are zeroed and the
                        // date is saved, so each mode's limit applies per local calendar day.
                        if (currentPlayer.SaveMeLastVideoWatchedDateTime < System.DateTime.Today)
                        {
                            currentPlayer.SaveMeLastVideoWatchedDateTime = System.DateTime.Today;
                            currentPlayer.SaveMeNumberOfVideosWatchedToday = 0;
                            currentPlayer.SaveMeBreakout_numberOfVideosWatchedToday = 0;
                            GameManager.Instance.SaveGame();
                        }

                        if (isBreakout)
                        {
                            if (currentPlayer.SaveMeBreakout_numberOfVideosWatchedToday < RemoteConfig.Instance.values.saveme_max_videos_per_day && AdsManager.Instance.IsVideoAvailable())
                            {
                                return true;
                            }
                        }
                        else
                        {
                            if (currentPlayer.SaveMeNumberOfVideosWatchedToday < RemoteConfig.Instance.values.saveme_max_videos_per_day && AdsManager.Instance.IsVideoAvailable())
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            
            return false;
        }



        private void StartPlayingIncentivizedVideo()
        {
            // In the editor a page is opened instead of an ad, ShowVideo is not called and no save
            // is granted from this path.
            if (BuildInfo.IsEditor())
            {
                Application.OpenURL("www.google.com");
                return;
            }

            // The controller flag is set before showing the video, and both ad callbacks clear it.
            if (AdsManager.Instance.IsVideoAvailable())
            {
                this.mlc.IsSaveMeVideoActive = true;
                AdsManager.Instance.ShowVideo(AdsManager.VideoRequestSource.saveMe);
            }
        }



        /// <summary>
        /// Called when a save-me video pays out. The per-mode watch counter is incremented and
        /// saved even if the dialog is no longer current. The perks are granted only when the
        /// save-me dialog is still the current dialog.
        /// </summary>
        public static void OnVideoAdRewarded()
        {
            Player player = PlayerManager.Instance.CurrentPlayer;

            if (LevelManager.Instance.IsBreakoutMode)
            {
                player.SaveMeBreakout_numberOfVideosWatchedToday += 1;
            }
            else
            {
                player.SaveMeNumberOfVideosWatchedToday += 1;
            }

            GameManager.Instance.SaveGame();

            DialogState dialogState = GameManager.Instance.CurrentDialogState;
            if (dialogState != null && dialogState.thisDialogStateEnum == DialogStateEnum.DialogState_SaveMe)
            {
                videoSaveMe = true;
                ((DialogState_SaveMe)dialogState).ActivateSaveMePerks();
                GameManager.Instance.CloseCurrentDialog();
                ((MatchLogicController)MatchGameState.Instance.LogicController).IsSaveMeVideoActive = false;

            }

            // Cleared so that another video needs a new AllowToShowVideoAd call.
            allowToShowVideoAd = false;
        }



        /// <summary>
        /// Called when the video closes. The countdown restarts with normal time and resumes only
        /// if time was left, and the video panel is hidden for the rest of this offer.
        /// </summary>
        public static void OnVideoAdClosed()
        {
            DialogState dialogState = GameManager.Instance.CurrentDialogState;
            if (dialogState != null && dialogState.thisDialogStateEnum == DialogStateEnum.DialogState_SaveMe)
            {
                DialogState_SaveMe dialog = (DialogState_SaveMe)dialogState;
                if (dialog.payWithCurrencyTimePressure.TimeLeft > 0f)
                {
                    dialog.ResetTimePressure(false);
                    dialog.payWithCurrencyTimePressure.ResumeTimer();
                }

                dialog.extraButtonPanel.SetActive(false);
            }

            ((MatchLogicController)MatchGameState.Instance.LogicController).IsSaveMeVideoActive = false;
            allowToShowVideoAd = false;
        }



        /// <summary>
        /// Reuses the shared StringBuilder, so its length is reset first. The &lt;n&gt; token
        /// becomes the extra seconds, for example 15.
        /// </summary>
        private string LocalizationParser_ExtraTime()
        {
            string text = LocalizationManager.Get(PLUS_TIME);

            Utility.StringBuilder.Length = 0;
            Utility.StringBuilder.Append(text);
            Utility.StringBuilder.Replace("<n>", this.saveMeExtraSeconds.ToString());
            return Utility.StringBuilder.ToString();
        }
    }
}
