/*
 * Runs the pre-match dialog, where the player sees the level, objective and high score, picks at
 * most one of three boosters, and then starts the match or returns home. OnEnterDialogState fills
 * the labels and sets each booster slot to locked, unlocked or buy from the player's saved counts
 * and level data. It also resets the booster flags on the MatchLogicController. HandleUiEvent
 * receives the enum payloads bound in Awake and either selects a booster, deselects it, or opens
 * the buy dialog. UpdateDialogState watches for booster counts rising above what is shown and then
 * auto-selects that booster. Play closes the dialog and may activate the chosen power-up.
 */
using UnityEngine;
using UnityEngine.UI;
using Utility = Titan.Utility;
using TitanLocalizer = Titan.Localization;
using Titan.Managers;
using UiButton = Titan.Ui.UiButton;
using UiButtonEventType = Titan.Ui.UiButtonEventType;
using Titan.Misc;
using static Titan.Match.PowerUp;
using HomeUiController = Titan.GameStates.HomeUiController;
using FacebookLeaderboard = Titan.Ui.FacebookMatchLevelLeaderboard;
using Titan.GameStates;
using Titan.Ui;

namespace Titan.DialogStates
{
    public class DialogState_PreMatch : DialogState
    {
        [SerializeField]
        private FacebookMatchLevelLeaderboard levelLeaderboardPrefab;

        [SerializeField]
        private Transform levelLeaderboardParent;

        /// <summary>
        /// Filled in each time the dialog is entered; the two public friend-refresh methods use it
        /// and throw a NullReferenceException if called before the first entry.
        /// </summary>
        private FacebookMatchLevelLeaderboard levelLeaderboard;

        [SerializeField]
        private UiButton btn_booster1;
        [SerializeField]
        private UiButton btn_booster2;
        [SerializeField]
        private UiButton btn_booster3;
        [SerializeField]
        private UiButton btn_play;
        [SerializeField]
        private UiButton btn_goToMainMenu;
        [SerializeField]
        private Text txt_level;
        [SerializeField]
        private Text txt_levelObjective;
        [SerializeField]
        private Text txt_highScore;
        [SerializeField]
        private Text txt_highScoreValue;        
        [SerializeField]
        private Text txt_countBooster1;
        [SerializeField]
        private Text txt_countBooster2;
        [SerializeField]
        private Text txt_countBooster3;
        [SerializeField]
        private Text txt_booster1_levelUnlocked;
        [SerializeField]
        private Text txt_booster2_levelUnlocked;
        [SerializeField]
        private Text txt_booster3_levelUnlocked;
        /// <summary>
        /// Tints for the booster button images: the chosen booster gets boosterSelected and the
        /// other two get boosterUnselected.
        /// </summary>
        [SerializeField]
        private Color boosterSelected;
        [SerializeField]
        private Color boosterUnselected;
        [SerializeField]
        private Image image_booster1_locked;
        [SerializeField]
        private Image image_booster2_locked;
        [SerializeField]
        private Image image_booster3_locked;
        [SerializeField]
        private Image image_booster1_unlocked;
        [SerializeField]
        private Image image_booster2_unlocked;
        [SerializeField]
        private Image image_booster3_unlocked;
        [SerializeField]
        private Image image_booster1_buy;
        [SerializeField]
        private Image image_booster2_buy;
        [SerializeField]
        private Image image_booster3_buy;
        [SerializeField]
        private Image image_booster1_count;
        [SerializeField]
        private Image image_booster2_count;
        [SerializeField]
        private Image image_booster3_count;
        [SerializeField]
        private TutorialTip_NewLevelTypeBadge_TimeLimit tutorialTipNewLevelTypeBadge_TimeLimit;
        [SerializeField]
        private TutorialTip_NewLevelTypeBadge_StarHunt tutorialTipNewLevelTypeBadge_StarHunt;
        [SerializeField]
        private TutorialTip_BoosterGlow1 tutorialTipNewBoosterGlow1;
        [SerializeField]
        private TutorialTip_BoosterGlow2 tutorialTipNewBoosterGlow2;
        [SerializeField]
        private TutorialTip_BoosterGlow3 tutorialTipNewBoosterGlow3;
        [SerializeField]
        private HeartbeatAnimator levelFailBoosterAnimator1;
        [SerializeField]
        private HeartbeatAnimator levelFailBoosterAnimator2;
        [SerializeField]
        private HeartbeatAnimator levelFailBoosterAnimator3;
        [SerializeField]
        private TitanLocalizer.LocalizationFontType levelFontType;
        [SerializeField]
        private TitanLocalizer.LocalizationFontType levelDescriptionFontType;

        /// <summary>
        /// Last booster counts written to the count labels. UpdateDialogState compares them with
        /// the player's live counts to spot boosters that were just added.
        /// </summary>
        private byte booster1DisplayedCount;
        private byte booster2DisplayedCount;
        private byte booster3DisplayedCount;
        /// <summary>
        /// Lock state of each booster, cached on entry so UpdateDialogState can refresh the buy
        /// icons without reading level data again.
        /// </summary>
        private bool booster1Locked;
        private bool booster2Locked;
        private bool booster3Locked;
        /// <summary>
        /// Set when the chosen booster must be pulled from the power-up pool and activated as Play
        /// is pressed. Selecting a wrecking ball or fire ball sets it; selecting a shooting pad
        /// clears it.
        /// </summary>
        private bool activateBooster = false;

        /// <summary>
        /// A booster unlocks once the player's data for this level number is no longer locked.
        /// These numbers also pick which new-booster glow tip to show and where the level-fail
        /// suggestion animation starts.
        /// </summary>
        public const int BOOSTER1_UNLOCK_LEVEL = 8;
        public const int BOOSTER2_UNLOCK_LEVEL = 19;
        public const int BOOSTER3_UNLOCK_LEVEL = 25;
        /// <summary>
        /// Base scales given to the button press animators by SelectBooster: 1.2 for the chosen
        /// booster and 0.9 for the other two. ResetBoosterScales puts all three back to 1.
        /// </summary>
        private const float BOOSTER_SELECTED_SCALE = 1.2f;
        private const float BOOSTER_UNSELECTED_SCALE = 0.9f;
        /// <summary>
        /// Number of level-fail replays needed before the booster buttons start their heartbeat
        /// animation.
        /// </summary>
        private const int SUGGEST_BOOSTER_AFTER_LEVEL_FAIL_WITHOUT_BOOSTER_COUNT = 2;

        /// <summary>
        /// Cast from the match game state's logic controller on each entry. The BoosterOnPad,
        /// BoosterActive and ConsumeBooster flags set here are how the booster choice reaches the
        /// match.
        /// </summary>
        private MatchLogicController mlc;

        private Titan.Audio.AudioObject buttonAO_Low;
        private Titan.Audio.AudioObject buttonAO_High;

        private Player player;

        /// <summary>
        /// Payload values bound to the five buttons in Awake and matched again in HandleUiEvent.
        /// </summary>
        private enum DialogAction_PreMatch
        {
            Booster1,
            Booster2,
            Booster3,
            Play,
            GoToMainMenu
        }

        /// <summary>
        /// Caches the low and high button sounds. These are later assigned only to the selected
        /// booster's button. Each button is bound to its DialogAction_PreMatch value so clicks
        /// arrive at HandleUiEvent.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            buttonAO_Low = AudioManager.Instance.globalAudioObjects.buttonSound_Low;
            buttonAO_High = AudioManager.Instance.globalAudioObjects.buttonSound_High;
            btn_booster1.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_PreMatch.Booster1);
            btn_booster2.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_PreMatch.Booster2);
            btn_booster3.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_PreMatch.Booster3);
            btn_play.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_PreMatch.Play);
            btn_goToMainMenu.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_PreMatch.GoToMainMenu);
        }

        public override void OnEnterDialogState()
        {
            base.OnEnterDialogState();

            DialogState_SaveMe.AllowToShowVideoAd();

            // Fonts are taken from the localization manager on every entry, so the level and
            // objective labels follow the current language.
            txt_level.font = TitanLocalizer.LocalizationManager.Get(levelFontType);
            txt_levelObjective.font = TitanLocalizer.LocalizationManager.Get(levelDescriptionFontType);

            mlc = (MatchLogicController)MatchGameState.Instance.LogicController;
            // Clears any booster choice from an earlier visit, so each entry starts with no
            // booster active or queued for consumption.
            mlc.ConsumeBooster = false;
            mlc.BoosterActive = false;

            player = PlayerManager.Instance.CurrentPlayer;
            var levelmanager = LevelManager.Instance;

            txt_level.text = levelmanager.LocalizationParser_LevelId();
            txt_levelObjective.text = levelmanager.GetLevelTypeDescription();
            // Counts are bytes, shown as plain numbers. These values become the baseline for the
            // increase check in UpdateDialogState.
            booster1DisplayedCount = player.BoosterShootingPad;
            booster2DisplayedCount = player.BoosterWreckingBall;
            booster3DisplayedCount = player.BoosterFireBall;
            txt_countBooster1.text = booster1DisplayedCount.ToString();
            txt_countBooster2.text = booster2DisplayedCount.ToString();
            txt_countBooster3.text = booster3DisplayedCount.ToString();

            var levelData = player.GetLevelData(levelmanager.CurrentLevelId);
            var highScore = levelData.highScore;
            // The "high score" caption is hidden when the score is 0, but the value label is still
            // set from the formatted number.
            txt_highScore.gameObject.SetActive(highScore > 0);
            txt_highScoreValue.text = Utility.SpacingForNumbers(highScore.ToString());

            // The booster is locked exactly when its unlock level is still locked. Example: if
            // level 25 is unlocked, the fire ball button is interactable, shows its count and
            // hides the lock image.
            booster3Locked = player.GetLevelData(BOOSTER3_UNLOCK_LEVEL).locked;
            btn_booster3.interactable = !booster3Locked;
            image_booster3_count.gameObject.SetActive(!booster3Locked);
            image_booster3_locked.gameObject.SetActive(booster3Locked);
            image_booster3_unlocked.gameObject.SetActive(!booster3Locked);
            txt_booster3_levelUnlocked.text = BOOSTER3_UNLOCK_LEVEL.ToString();
            // The buy badge shows only on an unlocked booster with a count of zero; a locked
            // booster never shows it.
            image_booster3_buy.gameObject.SetActive(!booster3Locked && player.BoosterFireBall == 0);

            booster2Locked = player.GetLevelData(BOOSTER2_UNLOCK_LEVEL).locked;
            btn_booster2.interactable = !booster2Locked;
            image_booster2_count.gameObject.SetActive(!booster2Locked);
            image_booster2_locked.gameObject.SetActive(booster2Locked);
            image_booster2_unlocked.gameObject.SetActive(!booster2Locked);
            txt_booster2_levelUnlocked.text = BOOSTER2_UNLOCK_LEVEL.ToString();
            image_booster2_buy.gameObject.SetActive(!booster2Locked && player.BoosterWreckingBall == 0);

            booster1Locked = player.GetLevelData(BOOSTER1_UNLOCK_LEVEL).locked;
            btn_booster1.interactable = !booster1Locked;
            image_booster1_count.gameObject.SetActive(!booster1Locked);
            image_booster1_locked.gameObject.SetActive(booster1Locked);
            image_booster1_unlocked.gameObject.SetActive(!booster1Locked);
            txt_booster1_levelUnlocked.text = BOOSTER1_UNLOCK_LEVEL.ToString();
            image_booster1_buy.gameObject.SetActive(!booster1Locked && player.BoosterShootingPad == 0);

            // No booster is selected on entry, so every button goes back to scale 1 with its scale
            // animator on. Any level-fail heartbeat left from before is stopped.
            ResetBoosterScales();
            levelFailBoosterAnimator1.Stop();
            levelFailBoosterAnimator2.Stop();
            levelFailBoosterAnimator3.Stop();

            //tutorials
            if (levelmanager.CurrentLevel.LevelType == Match.LevelType.TimeLimit)
                tutorialTipNewLevelTypeBadge_TimeLimit.TryShow();
            else if (levelmanager.CurrentLevel.LevelType == Match.LevelType.StarHunt)
                tutorialTipNewLevelTypeBadge_StarHunt.TryShow();

            // The glow tip fires only on the exact level where a booster unlocks. Example: level
            // 19 tries the wrecking ball tip, and level 20 tries none.
            if (levelmanager.CurrentLevelId == BOOSTER1_UNLOCK_LEVEL)
                tutorialTipNewBoosterGlow1.TryShow();
            else if (levelmanager.CurrentLevelId == BOOSTER2_UNLOCK_LEVEL)
                tutorialTipNewBoosterGlow2.TryShow();
            else if (levelmanager.CurrentLevelId == BOOSTER3_UNLOCK_LEVEL)
                tutorialTipNewBoosterGlow3.TryShow();

            // Each heartbeat uses the current level id, not the lock flags. Example: at level 20
            // with 2 or more fail replays, boosters 1 and 2 pulse and booster 3 does not, since 20
            // < 25.
            bool levelFailWithoutBooster = DialogState_LevelTree_Postmatch.LevelFailReplays >= SUGGEST_BOOSTER_AFTER_LEVEL_FAIL_WITHOUT_BOOSTER_COUNT;
            if (levelFailWithoutBooster && levelmanager.CurrentLevelId >= BOOSTER1_UNLOCK_LEVEL)
                levelFailBoosterAnimator1.Play();
            if (levelFailWithoutBooster && levelmanager.CurrentLevelId >= BOOSTER2_UNLOCK_LEVEL)
                levelFailBoosterAnimator2.Play();
            if (levelFailWithoutBooster && levelmanager.CurrentLevelId >= BOOSTER3_UNLOCK_LEVEL)
                levelFailBoosterAnimator3.Play();

            //reset sounds
            btn_booster1.ButtonDownAO = null;
            // Booster buttons carry press and click sounds only while that booster is selected, so
            // all six are cleared here.
            btn_booster1.ButtonClickAO = null;
            btn_booster2.ButtonDownAO = null;
            btn_booster2.ButtonClickAO = null;
            btn_booster3.ButtonDownAO = null;
            btn_booster3.ButtonClickAO = null;

            // Main menu music is only started if it is not already playing, so it does not restart
            // when the dialog is reopened.
            if (!AudioManager.Instance.globalAudioObjects.mainMenuMusicAO.IsMusicPlaying())
                AudioManager.Instance.globalAudioObjects.mainMenuMusicAO.Play();

            // The leaderboard comes from FacebookLeaderboard.GetInstance with the prefab. It is
            // then re-parented under this dialog's slot, repositioned, and its friend list
            // refreshed.
            levelLeaderboard = FacebookLeaderboard.GetInstance(levelLeaderboardPrefab);
            levelLeaderboard.SetParentResetPositionAndRefreshFriends(levelLeaderboardParent);
        }

        private static bool needToRefreshFriends;        
        
        /// <summary>
        /// Forwards the friendsRemoved flag to the leaderboard obtained in OnEnterDialogState.
        /// </summary>
        public void RefreshFacebookFriends(bool friendsRemoved)
        {
            levelLeaderboard.RefreshFriends(friendsRemoved);
        }

        /// <summary>
        /// After a Facebook login, re-parents the leaderboard and refreshes it twice: once through
        /// the combined call and once with friendsRemoved set to false.
        /// </summary>
        public void ConnectedWithFacebookRefreshFriends()
        {
            levelLeaderboard.SetParentResetPositionAndRefreshFriends(levelLeaderboardParent);
            levelLeaderboard.RefreshFriends(false);
        }
        /// <summary>
        /// Runs every update while the dialog is open. It asks the home UI controller to request a
        /// video, refreshes the buy badges, and auto-selects any booster whose count went up, for
        /// example after a purchase in the buy-booster dialog.
        /// </summary>
        public override void UpdateDialogState()
        {
            base.UpdateDialogState();

            ((HomeUiController)HomeGameState.Instance.UiController).TryToRequestVideo();

            // Uses the lock flags cached on entry with the live counts, so a badge disappears as
            // soon as a purchase gives a count above zero.
            image_booster1_buy.gameObject.SetActive(!booster1Locked && player.BoosterShootingPad == 0);
            image_booster2_buy.gameObject.SetActive(!booster2Locked && player.BoosterWreckingBall == 0);
            image_booster3_buy.gameObject.SetActive(!booster3Locked && player.BoosterFireBall == 0);

            //if more than what we have on display
            if (booster1DisplayedCount < player.BoosterShootingPad)
            {
                // Example: shown 0, player now has 3. The label becomes 3, the shooting pad is set
                // on the controller as active and to be consumed, and its button gets the
                // selection look and sounds. As in HandleUiEvent, activateBooster stays false for
                // this booster.
                booster1DisplayedCount = player.BoosterShootingPad;
                txt_countBooster1.text = booster1DisplayedCount.ToString();

                mlc.BoosterOnPad = PowerUpType.ShootingPad;
                mlc.BoosterActive = true;
                mlc.ConsumeBooster = true;
                activateBooster = false;                
                SelectBooster(1);

                btn_booster1.ButtonDownAO = buttonAO_High;
                btn_booster1.ButtonClickAO = buttonAO_Low;
            }
            // The three checks run one after another, so if several counts rise in the same
            // update, the last one wins BoosterOnPad and the visual selection. Displayed counts
            // are only ever raised here, never lowered.
            if (booster2DisplayedCount < player.BoosterWreckingBall)
            {
                booster2DisplayedCount = player.BoosterWreckingBall;
                txt_countBooster2.text = booster2DisplayedCount.ToString();

                mlc.BoosterOnPad = PowerUpType.WreckingBall;
                mlc.BoosterActive = true;
                mlc.ConsumeBooster = true;
                activateBooster = true;
                SelectBooster(2);

                btn_booster2.ButtonDownAO = buttonAO_High;
                btn_booster2.ButtonClickAO = buttonAO_Low;
            }
            if (booster3DisplayedCount < player.BoosterFireBall)
            {
                booster3DisplayedCount = player.BoosterFireBall;
                txt_countBooster3.text = booster3DisplayedCount.ToString();

                mlc.BoosterOnPad = PowerUpType.FireBall;
                mlc.BoosterActive = true;
                mlc.ConsumeBooster = true;
                activateBooster = true;
                SelectBooster(3);

                btn_booster3.ButtonDownAO = buttonAO_High;
                btn_booster3.ButtonClickAO = buttonAO_Low;
            }
        }

        /// <summary>
        /// Puts all three buttons back to a neutral look: the scale animators are on again, and
        /// both the image scale and the press animator base scale are 1. This undoes the 1.2 and
        /// 0.9 base scales set by SelectBooster.
        /// </summary>
        private void ResetBoosterScales()
        {
            btn_booster1.ScaleAnimatorEnabled = true;
            btn_booster2.ScaleAnimatorEnabled = true;
            btn_booster3.ScaleAnimatorEnabled = true;
            btn_booster1.image.transform.localScale = Vector3.one;
            btn_booster2.image.transform.localScale = Vector3.one;
            btn_booster3.image.transform.localScale = Vector3.one;
            btn_booster1.ButtonPressAnimator.SetBaseScale(Vector3.one);
            btn_booster2.ButtonPressAnimator.SetBaseScale(Vector3.one);
            btn_booster3.ButtonPressAnimator.SetBaseScale(Vector3.one);
        }

        /// <summary>
        /// Gives booster 1, 2 or 3 the selected look and greys out the other two. A boosterId
        /// outside 1 to 3 marks all three as unselected.
        /// </summary>
        private void SelectBooster(int boosterId)
        {
            //if the player had chosen a booster he now forgets the level fail count (after next fail his suggestion will appear again)
            levelFailBoosterAnimator1.Stop();
            levelFailBoosterAnimator2.Stop();
            levelFailBoosterAnimator3.Stop();
            DialogState_LevelTree_Postmatch.LevelFailReplays = 0;

            bool b1 = boosterId == 1;
            bool b2 = boosterId == 2;
            bool b3 = boosterId == 3;

            btn_booster1.image.color = b1 ? boosterSelected : boosterUnselected;
            btn_booster2.image.color = b2 ? boosterSelected : boosterUnselected;
            btn_booster3.image.color = b3 ? boosterSelected : boosterUnselected;

            // The selected button's scale animator is turned off so its larger base scale stays
            // put. The other buttons keep animating around their 0.9 base.
            btn_booster1.ScaleAnimatorEnabled = !b1;
            btn_booster2.ScaleAnimatorEnabled = !b2;
            btn_booster3.ScaleAnimatorEnabled = !b3;
            btn_booster1.ButtonPressAnimator.SetBaseScale(Vector3.one * (b1 ? BOOSTER_SELECTED_SCALE : BOOSTER_UNSELECTED_SCALE));
            btn_booster2.ButtonPressAnimator.SetBaseScale(Vector3.one * (b2 ? BOOSTER_SELECTED_SCALE : BOOSTER_UNSELECTED_SCALE));
            btn_booster3.ButtonPressAnimator.SetBaseScale(Vector3.one * (b3 ? BOOSTER_SELECTED_SCALE : BOOSTER_UNSELECTED_SCALE));
        }

        /// <summary>
        /// Handles both this dialog's button payloads and the leaderboard's UiAction payloads, told
        /// apart by type. Any other data is ignored. Each booster case has three branches: tapping
        /// the booster that is already active deselects it, having stock selects it, and having
        /// none opens the buy dialog.
        /// </summary>
        public override void HandleUiEvent(object data)
        {
            if (data is DialogAction_PreMatch)
            {
                switch ((DialogAction_PreMatch)data)
                {
                    case DialogAction_PreMatch.Booster1:
                        // Deselecting clears the controller flags and the pending activation, and
                        // resets every scale. BoosterOnPad keeps its last value but has no effect
                        // while BoosterActive is false.
                        if (mlc.BoosterActive && mlc.BoosterOnPad == PowerUpType.ShootingPad)
                        {
                            //we want to press the active booster again and discard it
                            mlc.BoosterActive = false;
                            mlc.ConsumeBooster = false;
                            activateBooster = false;
                            btn_booster1.image.color = boosterUnselected;
                            ResetBoosterScales();
                            btn_booster1.ButtonDownAO = null;
                            btn_booster1.ButtonClickAO = null;
                        }
                        else if (player.BoosterShootingPad > 0)
                        {
                            //we don't have an active booster but we have from this type
                            mlc.BoosterOnPad = PowerUpType.ShootingPad;
                            // Choosing this booster replaces any other choice, because the
                            // controller holds only one BoosterOnPad. That is also why the sound
                            // objects of the other two buttons are cleared.
                            mlc.BoosterActive = true;
                            mlc.ConsumeBooster = true;
                            activateBooster = false;
                            SelectBooster(1);
                            tutorialTipNewBoosterGlow1.Hide();

                            btn_booster1.ButtonDownAO = buttonAO_High;
                            btn_booster1.ButtonClickAO = buttonAO_Low;
                            btn_booster2.ButtonDownAO = null;
                            btn_booster2.ButtonClickAO = null;
                            btn_booster3.ButtonDownAO = null;
                            btn_booster3.ButtonClickAO = null;
                        }
                        else
                        {
                            //we dont have any from this type
                            //display bank dialog to buy more                            
                            mlc.BoosterOnPad = PowerUpType.ShootingPad;
                            // The empty booster type is recorded on the controller, but it stays
                            // inactive and nothing is consumed, and all buttons show as
                            // unselected.
                            mlc.BoosterActive = false;
                            mlc.ConsumeBooster = false;
                            activateBooster = false;

                            btn_booster1.image.color = boosterUnselected;
                            btn_booster2.image.color = boosterUnselected;
                            btn_booster3.image.color = boosterUnselected;
                            ResetBoosterScales();

                            // If the purchase raises the count, UpdateDialogState notices it on a
                            // later update and selects this booster automatically.
                            GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_BuyBooster);
                        }
                        break;
                    case DialogAction_PreMatch.Booster2:
                        if (mlc.BoosterActive && mlc.BoosterOnPad == PowerUpType.WreckingBall)
                        {
                            //we want to press the active booster again and discard it
                            mlc.BoosterActive = false;
                            mlc.ConsumeBooster = false;
                            activateBooster = false;
                            btn_booster2.image.color = boosterUnselected;
                            ResetBoosterScales();
                            btn_booster2.ButtonDownAO = null;
                            btn_booster2.ButtonClickAO = null;
                        }
                        else if (player.BoosterWreckingBall > 0)
                        {
                            //we don't have an active booster but we have from this type
                            mlc.BoosterOnPad = PowerUpType.WreckingBall;
                            mlc.BoosterActive = true;
                            mlc.ConsumeBooster = true;
                            // Unlike the shooting pad, the wrecking ball sets activateBooster, so
                            // Play will pull it from the power-up pool and activate it.
                            activateBooster = true;
                            SelectBooster(2);
                            tutorialTipNewBoosterGlow2.Hide();

                            btn_booster1.ButtonDownAO = null;
                            btn_booster1.ButtonClickAO = null;
                            btn_booster2.ButtonDownAO = buttonAO_High;
                            btn_booster2.ButtonClickAO = buttonAO_Low;
                            btn_booster3.ButtonDownAO = null;
                            btn_booster3.ButtonClickAO = null;
                        }
                        else
                        {
                            //we dont have any from this type
                            //display bank dialog to buy more
                            mlc.BoosterOnPad = PowerUpType.WreckingBall;
                            mlc.BoosterActive = false;
                            mlc.ConsumeBooster = false;
                            activateBooster = false;

                            btn_booster1.image.color = boosterUnselected;
                            btn_booster2.image.color = boosterUnselected;
                            btn_booster3.image.color = boosterUnselected;
                            ResetBoosterScales();

                            GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_BuyBooster);
                        }
                        break;
                    case DialogAction_PreMatch.Booster3:
                        if (mlc.BoosterActive && mlc.BoosterOnPad == PowerUpType.FireBall)
                        {
                            //we want to press the active booster again and discard it
                            mlc.BoosterActive = false;
                            mlc.ConsumeBooster = false;
                            activateBooster = false;
                            btn_booster3.image.color = boosterUnselected;
                            ResetBoosterScales();
                            btn_booster3.ButtonDownAO = null;
                            btn_booster3.ButtonClickAO = null;
                        }
                        else if (player.BoosterFireBall > 0)
                        {
                            //we don't have an active booster but we have from this type
                            mlc.BoosterOnPad = PowerUpType.FireBall;
                            mlc.BoosterActive = true;
                            mlc.ConsumeBooster = true;
                            activateBooster = true;
                            SelectBooster(3);
                            tutorialTipNewBoosterGlow3.Hide();

                            btn_booster1.ButtonDownAO = null;
                            btn_booster1.ButtonClickAO = null;
                            btn_booster2.ButtonDownAO = null;
                            btn_booster2.ButtonClickAO = null;
                            btn_booster3.ButtonDownAO = buttonAO_High;
                            btn_booster3.ButtonClickAO = buttonAO_Low;
                        }
                        else
                        {
                            //we dont have any from this type
                            //display bank dialog to buy more
                            mlc.BoosterOnPad = PowerUpType.FireBall;
                            mlc.BoosterActive = false;
                            mlc.ConsumeBooster = false;
                            activateBooster = false;

                            btn_booster1.image.color = boosterUnselected;
                            btn_booster2.image.color = boosterUnselected;
                            btn_booster3.image.color = boosterUnselected;
                            ResetBoosterScales();

                            GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_BuyBooster);
                        }
                        break;
                    // Hides every tutorial tip belonging to this dialog, closes the dialog, and
                    // triggers the pending booster if there is one. It then shows in-match tips,
                    // logs the level start once per player, and switches to match music.
                    case DialogAction_PreMatch.Play:
                        tutorialTipNewBoosterGlow1.Hide();
                        tutorialTipNewBoosterGlow2.Hide();
                        tutorialTipNewBoosterGlow3.Hide();

                        // The level data is read before the dialog closes; its analytics flag is
                        // checked and set further down.
                        var playerData = PlayerManager.Instance.CurrentPlayer.GetLevelData(LevelManager.Instance.CurrentLevelId);

                        Match.Level currentLevel = LevelManager.Instance.CurrentLevel;
                        Match.LevelType currentLevelType = currentLevel.LevelType;
                        if (currentLevelType == Match.LevelType.TimeLimit)
                            tutorialTipNewLevelTypeBadge_TimeLimit.Hide();
                        else if (currentLevelType == Match.LevelType.StarHunt)
                            tutorialTipNewLevelTypeBadge_StarHunt.Hide();

                        // The dialog is closed before the booster is activated and before the
                        // in-match tips are tried.
                        GameManager.Instance.CloseCurrentDialog();

                        // Only the booster types that set activateBooster are triggered here. The
                        // flag is cleared right away so it cannot fire twice.
                        if (activateBooster)
                        {
                            Match.PowerUpPool.Instance.Pull(mlc.BoosterOnPad, Vector2.zero, -1).PowerUp_Activate();
                            activateBooster = false;
                        }

                        //reset booster selection color
                        btn_booster1.image.color = boosterUnselected;
                        btn_booster2.image.color = boosterUnselected;
                        btn_booster3.image.color = boosterUnselected;

                        if( currentLevelType == Match.LevelType.TimeLimit)
                            mlc.TutorialTip_LevelTypeTimeLimit.TryShow();
                        else if (currentLevelType == Match.LevelType.StarHunt)
                            mlc.TutorialTip_LevelTypeStarHunt.TryShow();

                        // Each brick-type tip has its own trigger level. The tip on the logic
                        // controller is tried only when the current level id equals that trigger.
                        switch (LevelManager.Instance.CurrentLevelId)
                        {
                            case TutorialTip_NewBrickType_Moving.LEVEL_ID_TRIGGER: mlc.TutorialTip_NewBrickType_Moving.TryShow(); break;
                            case TutorialTip_NewBrickType_Fading.LEVEL_ID_TRIGGER: mlc.TutorialTip_NewBrickType_Fading.TryShow(); break;
                            case TutorialTip_NewBrickType_Spawning.LEVEL_ID_TRIGGER: mlc.TutorialTip_NewBrickType_Spawning.TryShow(); break;
                            case TutorialTip_NewBrickType_Unbreakable.LEVEL_ID_TRIGGER: mlc.TutorialTip_NewBrickType_Unbreakable.TryShow(); break;
                            case TutorialTip_NewBrickType_BorderPortal.LEVEL_ID_TRIGGER: mlc.TutorialTip_NewBrickType_BorderPortal.TryShow(); break;
                        }

                        //is this a "played at least once" (skip unlocked levels
                        if(!playerData.analytics_levelVisited)
                        {
                            //visited by certain player
                            playerData.analytics_levelVisited = true;
                            // The levelVisited flag makes the unique level-start event go out only
                            // the first time this player plays this level.
                            AnalyticsManager.Instance.Log_level_started_unique(LevelManager.Instance.CurrentLevelId);

                            //save that now//as early as files needed to resend analytics message
                            GameManager.Instance.SaveGame();
                        }

                        //play match music
                        AudioManager.Instance.globalAudioObjects.mainMenuMusicAO.Stop();
                        // The menu music is stopped before the match music starts, so the two
                        // tracks never play together.
                        AudioManager.Instance.globalAudioObjects.matchMusicAO.Play();

                        break;
                    case DialogAction_PreMatch.GoToMainMenu:
                        GoHome();
                        break;
                }
            }
            else if (data is FacebookLeaderboard.UiAction)
            {
                // Leaderboard buttons route here: Invite opens Facebook's invite window and
                // Connect starts a Facebook login.
                switch ((FacebookLeaderboard.UiAction)data)
                {
                    case FacebookLeaderboard.UiAction.Invite:
                        FacebookManager.Instance.OpenInviteFriendsWindow();
                        break;
                    case FacebookLeaderboard.UiAction.Connect:
                        FacebookManager.Instance.Login();
                        break;
                }
            }
        }

        /// <summary>
        /// The escape or back action behaves exactly like the main-menu button.
        /// </summary>
        protected override void OnEscape()
        {
            GoHome();
        }

        /// <summary>
        /// Hides this dialog's tips and closes the dialog. It then clears the booster tint,
        /// BoosterActive and any pending activation before switching to the Home game state.
        /// </summary>
        private void GoHome()
        {
            tutorialTipNewBoosterGlow1.Hide();
            tutorialTipNewBoosterGlow2.Hide();
            tutorialTipNewBoosterGlow3.Hide();
            Match.LevelType currentLevelType = LevelManager.Instance.CurrentLevel.LevelType;
            if (currentLevelType == Match.LevelType.TimeLimit)
                tutorialTipNewLevelTypeBadge_TimeLimit.Hide();
            else if (currentLevelType == Match.LevelType.StarHunt)
                tutorialTipNewLevelTypeBadge_StarHunt.Hide();

            GameManager.Instance.CloseCurrentDialog();

            //reset booster selection color
            btn_booster1.image.color = boosterUnselected;
            btn_booster2.image.color = boosterUnselected;
            btn_booster3.image.color = boosterUnselected;
            // Only BoosterActive is cleared on the controller here; ConsumeBooster and
            // BoosterOnPad are set again the next time OnEnterDialogState runs.
            mlc.BoosterActive = false;
            activateBooster = false;

            GameManager.Instance.SwitchGameState(GameStateEnum.Home);
        }
    }
}
