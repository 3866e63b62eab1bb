/*
 * Shows the results screen after a breakout run ends. On entry it credits the coins and gems
 * collected in the match and compares the rounds reached and the score with the stored records. It
 * colours the labels to mark any new record, then reports stats, analytics and quest progress
 * before saving the game. Each frame it either counts down to the next quest set or plays the
 * completion animation of the first quest slot marked for it, and it asks the home UI to request a
 * video. Button payloads arrive through HandleUiEvent, which either returns home or reloads the
 * breakout level collection for a replay; leaderboard payloads open the invite window or a
 * Facebook login.
 */
using UnityEngine;
using UnityEngine.UI;
using Titan.GameStates;
using Titan.Managers;
using Titan.Ui;
using Titan.Localization;
using Titan.Audio;
using Facebook.Unity;
using Titan.Match;

namespace Titan.DialogStates
{
    public class DialogState_Breakout_Postmatch : DialogState
    {
        [Header("Facebook level score leaderboard")]
        [SerializeField] FacebookMatchLevelLeaderboard levelLeaderboardPrefab;
        [SerializeField] Transform levelLeaderboardParent;
        /// <summary>
        /// Fetched through GetInstance on every entry and re-parented under levelLeaderboardParent;
        /// both Facebook refresh methods below use it as set there.
        /// </summary>
        FacebookMatchLevelLeaderboard levelLeaderboard;

        [Header("Buttons")]
        [SerializeField] UiButton btn_goHome;
        [SerializeField] UiButton btn_action;

        [Header("Others")]
        [SerializeField] Text roundReachedText;
        [SerializeField] Text roundReachedValueText;
        [SerializeField] Text scoreText;
        [SerializeField] Text scoreValueText;
        [SerializeField] QuestSlot questSlot1;
        [SerializeField] QuestSlot questSlot2;
        [SerializeField] QuestSlot questSlot3;
        [SerializeField] Color highScoreColor = Color.white;
        [SerializeField] Color highScoreAchivedColor = Color.white;

        /// <summary>
        /// Flags passed to each slot's UpdateTransitionAnimation; all three are set true at the end
        /// of OnEnterDialogState and cleared for later slots by UpdateDialogState.
        /// </summary>
        bool questSlotAnimationDelay1;
        bool questSlotAnimationDelay2;
        bool questSlotAnimationDelay3;

        /// <summary>
        /// Payloads bound to the two buttons in Awake and matched again in HandleUiEvent.
        /// </summary>
        enum DialogAction_LevelWin
        {
            GoToHomeScreen,
            Replay
        }

        protected override void Awake()
        {
            base.Awake();

            btn_goHome.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_LevelWin.GoToHomeScreen);
            btn_action.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_LevelWin.Replay);
        }

        public override void OnEnterDialogState()
        {
			AdsManager.Instance.TryToSmartlyShowInterstitial();
            
            base.OnEnterDialogState();

            DialogState_SaveMe.AllowToShowVideoAd();

            Player player = PlayerManager.Instance.CurrentPlayer;
            var levelManager = LevelManager.Instance;
            var matchStats = levelManager.MatchStatTracker;

            StatsManager.Instance.ReportBrickDestroyed(matchStats.bricksDestroyed);

            var mlc = (MatchLogicController)MatchGameState.Instance.LogicController;
            // The run is over here, so the match logic controller's breakout level-change flag is
            // cleared.
            mlc.BreakoutLevelChangeInProgress = false;

            // Gains equal the collected totals exactly; the int casts convert the tracker's values
            // before they are credited.
            int gainCurrencyPrimary = 0;
            int gainCurrencySecondary = 0;
            int coinsCollected = 0;
            int gemsCollected = 0;

            coinsCollected = (int)matchStats.coinsCollected;
            gainCurrencyPrimary = coinsCollected;

            gemsCollected = (int)matchStats.gemsCollected;
            gainCurrencySecondary = gemsCollected;

            player.AddPrimaryCurrency(gainCurrencyPrimary);
            player.AddSecondaryCurrency(gainCurrencySecondary);

            int maxLevelReached = StatsManager.Instance.MaxBreakoutLevels;
            // Counts the round being played, not rounds cleared: 0 levels cleared gives 1, 4
            // cleared gives 5.
            int actualLevelReached = matchStats.levelsCleared + 1;

            // Round 1 is displayed as 0, so a run that cleared nothing shows 0, while 4 cleared
            // levels shows 5.
            if (actualLevelReached == 1)
            {
                roundReachedValueText.text = "0";
            }
            else
            {
                roundReachedValueText.text = (actualLevelReached).ToString().SpacingForNumbers();
            }

            // A record needs a value strictly above the stored max and at least one cleared level,
            // so a first-round run never sets it. With a stored max of 3 and 4 levels cleared, 5
            // is reported, the labels take highScoreAchivedColor, and a logged-in Facebook user
            // also gets 5 through SetLevelScore.
            if (maxLevelReached < actualLevelReached && actualLevelReached > 1)
            {
                StatsManager.Instance.ReportMaxBreakoutLevels(actualLevelReached);
                roundReachedValueText.color = highScoreAchivedColor;
                roundReachedText.color = highScoreAchivedColor;

                if (FB.IsLoggedIn)
                    FacebookManager.Instance.CurrentUser.SetLevelScore(0, actualLevelReached);
            }
            else
            {
                roundReachedValueText.color = highScoreColor;
                roundReachedText.color = highScoreColor;
            }

            // Reports cleared levels only, actualLevelReached - 1; a run with 4 levels cleared
            // reports 4.
            StatsManager.Instance.ReportTotalBreakoutLevels(actualLevelReached - 1);

            long maxScore = StatsManager.Instance.MaxBreakoutScore;
            long actualScore = matchStats.Score;

            scoreValueText.text = actualScore.ToString().SpacingForNumbers();


            // Strictly greater: matching the stored max score reports nothing and keeps the normal
            // colour.
            if (maxScore < actualScore)
            {
                StatsManager.Instance.ReportMaxBreakoutScore(actualScore);
                scoreText.color = highScoreAchivedColor;
                scoreValueText.color = highScoreAchivedColor;
            }
            else
            {
                scoreText.color = highScoreColor;
                scoreValueText.color = highScoreColor;
            }

            // Reads SaveMeCount before ResetSaveMeCount clears it further down, so this call must
            // stay ahead of that reset.
            AnalyticsManager.Instance.LogBreakoutCompleted(actualLevelReached, actualScore, DialogState_SaveMe.VideoSaveMe, DialogState_SaveMe.SaveMeCount);
            QuestManager.Instance.CheckForCompletedQuest(Quest.QuestType_ENUM.ScorePoints, actualScore);

            // Without this reset, another entry using the same tracker would credit the same coins
            // and gems a second time.
            matchStats.coinsCollected = 0;
            matchStats.gemsCollected = 0;

            RefreshQuestSlots();

            DialogState_SaveMe.ResetSaveMeCount();

            // Saving comes after every currency, stat and quest update above, so the save includes
            // all of them.
            GameManager.Instance.SaveGame();

            levelLeaderboard = FacebookMatchLevelLeaderboard.GetInstance(levelLeaderboardPrefab);
            levelLeaderboard.SetParentResetPositionAndRefreshFriends(levelLeaderboardParent);

            questSlotAnimationDelay1 = true;
            questSlotAnimationDelay2 = true;
            questSlotAnimationDelay3 = true;
        }


        /// <summary>
        /// At most one branch runs per frame. While the quest countdown is active, the timers are
        /// updated, and if the flag reads false right after that update, the daily quests are
        /// refreshed and the slots rebuilt. Otherwise the first slot, in order 1, 2, 3, whose quest
        /// has AnimateCompleteTransition set is animated.
        /// </summary>
        public override void UpdateDialogState()
        {
            base.UpdateDialogState();

            if (QuestManager.Instance.UpdateTimeToNextQuests)
            {
                UpdateTimeToNextQuests();

                if (!QuestManager.Instance.UpdateTimeToNextQuests)
                {
                    QuestManager.Instance.RefreshQuests_Daily();
                    RefreshQuestSlots();
                }
            }
            else if (questSlot1.Quest.AnimateCompleteTransition)
            {
                questSlot1.UpdateTransitionAnimation(questSlotAnimationDelay1);

                // Slot 1 animates first; clearing the later flags means slots 2 and 3 get false
                // when their turn comes after it.
                questSlotAnimationDelay2 = false;
                questSlotAnimationDelay3 = false;
            }
            else if (questSlot2.Quest.AnimateCompleteTransition)
            {
                questSlot2.UpdateTransitionAnimation(questSlotAnimationDelay2);

                // Likewise, slot 3 gets false if it animates after slot 2.
                questSlotAnimationDelay3 = false;
            }
            else if (questSlot3.Quest.AnimateCompleteTransition)
            {
                questSlot3.UpdateTransitionAnimation(questSlotAnimationDelay3);
            }

            ((HomeUiController)HomeGameState.Instance.UiController).TryToRequestVideo();
        }

        /// <summary>
        /// Relies on levelLeaderboard having been set by OnEnterDialogState; it does not create the
        /// leaderboard when missing.
        /// </summary>
        public void RefreshFacebookFriends(bool friendsRemoved)
        {
            levelLeaderboard.RefreshFriends(friendsRemoved);
        }

        /// <summary>
        /// Binds Quests[0] to Quests[2] to the three slots, so QuestManager must hold at least
        /// three quests. allComplete is true only when every quest is completed and none still
        /// awaits its completion animation; three done quests with the third still animating give
        /// false. The result starts the countdown in QuestManager and is passed to each slot.
        /// </summary>
        void RefreshQuestSlots()
        {
            questSlot1.Quest = QuestManager.Instance.Quests[0];
            questSlot2.Quest = QuestManager.Instance.Quests[1];
            questSlot3.Quest = QuestManager.Instance.Quests[2];

            bool allComplete = questSlot1.Quest.QuestCompleted && !questSlot1.Quest.AnimateCompleteTransition;
            allComplete = allComplete && questSlot2.Quest.QuestCompleted && !questSlot2.Quest.AnimateCompleteTransition;
            allComplete = allComplete && questSlot3.Quest.QuestCompleted && !questSlot3.Quest.AnimateCompleteTransition;

            QuestManager.Instance.UpdateTimeToNextQuests = allComplete;

            questSlot1.RefreshSlot(allComplete);
            questSlot2.RefreshSlot(allComplete);
            questSlot3.RefreshSlot(allComplete);
        }
        /// <summary>
        /// All three slots show the same remaining-time string.
        /// </summary>
        void UpdateTimeToNextQuests()
        {
            string timeLeft = QuestManager.Instance.GetTimeToNewQuests();
            questSlot1.SetTimeLeft(timeLeft);
            questSlot2.SetTimeLeft(timeLeft);
            questSlot3.SetTimeLeft(timeLeft);
        }

        /// <summary>
        /// Called after a Facebook connect; it re-parents the leaderboard, then refreshes with
        /// false.
        /// </summary>
        public void ConnectedWithFacebookRefreshFriends()
        {
            levelLeaderboard.SetParentResetPositionAndRefreshFriends(levelLeaderboardParent);
            levelLeaderboard.RefreshFriends(false);
        }

    /// <summary>
    /// Dispatches on the payload type: DialogAction_LevelWin values come from the two buttons,
    /// FacebookMatchLevelLeaderboard.UiAction values from the leaderboard, and any other payload is
    /// ignored.
    /// </summary>
    public override void HandleUiEvent(object data)
    {
        if (data is DialogAction_LevelWin)
        {
            DialogAction_LevelWin buttonAction = (DialogAction_LevelWin)data;

            if (buttonAction == DialogAction_LevelWin.GoToHomeScreen)
            {
                OnCloseDialog();
            }
            else if (buttonAction == DialogAction_LevelWin.Replay)
            {
                ((UiButton_GraphicOffset)btn_action).ReleasePressedState();

                // Replay never enters the home state: the dialog closes, all levels are unloaded,
                // and then the breakout collection is loaded again, in that order.
                GameManager.Instance.CloseCurrentDialog();
                LevelManager.Instance.UnloadAllLevels();
                LevelManager.Instance.LoadBreakoutLevelCollection(true);
            }
        }
        else if (data is FacebookMatchLevelLeaderboard.UiAction)
        {
            FacebookMatchLevelLeaderboard.UiAction action = (FacebookMatchLevelLeaderboard.UiAction)data;

            if (action == FacebookMatchLevelLeaderboard.UiAction.Invite)
            {
                FacebookManager.Instance.OpenInviteFriendsWindow();
            }
            else if (action == FacebookMatchLevelLeaderboard.UiAction.Connect)
            {
                FacebookManager.Instance.Login();
            }
        }
    }

        /// <summary>
        /// Closing before the switch means no dialog is still open when the Home state begins.
        /// </summary>
        void OnCloseDialog()
        {
            GameManager.Instance.CloseCurrentDialog();

            GameManager.Instance.SwitchGameState(GameStateEnum.Home);
        }

        /// <summary>
        /// Escape behaves exactly like the home button.
        /// </summary>
        protected override void OnEscape()
        {
            OnCloseDialog();
        }


    }
}
