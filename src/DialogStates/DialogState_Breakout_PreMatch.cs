/*
 * Shows the breakout screen before a run starts. On entry it resets quest animation state,
 * refreshes the daily quests and fills three quest slots. It also clears the booster flags on the
 * match logic controller, shows the stored best round and score, and starts the main menu music if
 * it is not already playing. When the quest tutorial tip shows, the leaderboard is not built and a
 * delayed typewriter reveal is armed instead; EnableTypwriter2 arms a second reveal. Each frame
 * counts down that delay, keeps the quest timers and slots current, and asks the home UI to
 * request a video. Play closes the dialog and swaps in the match music; going home or pressing
 * Escape returns to Home.
 */
using UnityEngine;
using UnityEngine.UI;
using Titan.GameStates;
using Titan.Managers;
using Titan.Ui;
using Titan.Localization;

namespace Titan.DialogStates
{
    public class DialogState_Breakout_PreMatch : DialogState
    {
        [SerializeField] FacebookMatchLevelLeaderboard levelLeaderboardPrefab;
        [SerializeField] Transform levelLeaderboardParent;
        /// <summary>
        /// Stays null while the tutorial tip is showing; both Facebook refresh methods create it on
        /// demand.
        /// </summary>
        FacebookMatchLevelLeaderboard levelLeaderboard;

        [SerializeField] UiButton btn_play;
        [SerializeField] UiButton btn_goToMainMenu;
        [SerializeField] Text txt_maxRoundValue;
        [SerializeField] Text txt_highScoreValue;
        [SerializeField] QuestSlot questSlot1;
        [SerializeField] QuestSlot questSlot2;
        [SerializeField] QuestSlot questSlot3;

        [SerializeField] LocalizationFontType levelFontType;

        [SerializeField] TutorialTip_BreakoutQuests tutorialTip_breakoutQuests;

        [Header("Typewriter Effects")]
        [SerializeField] GameObject typewriterFinisher_1;
        [SerializeField] TextTypewriterEffect typewriter_1;
        [SerializeField] float typewriter_delay_1 = .5f;
        [SerializeField] GameObject typewriterFinisher_2;
        [SerializeField] TextTypewriterEffect typewriter_2;
        [SerializeField] float typewriter_delay_2 = .01f;
        /// <summary>
        /// Seconds left before currentTypewriter starts. A value above 0 means a reveal is pending,
        /// and it counts down in unscaled time, so a zero time scale does not hold it back.
        /// </summary>
        float typewriter_delay_timer;

        /// <summary>
        /// Target of the pending reveal: set to the first typewriter by OnEnterDialogState and to
        /// the second by EnableTypwriter2.
        /// </summary>
        GameObject currentTypewriterFinisher;
        TextTypewriterEffect currentTypewriter;


        enum DialogAction_PreMatch
        {
            Booster1,
            Booster2,
            Booster3,
            Play,
            GoToMainMenu
        }

        MatchLogicController mlc;
        Player player;

        static bool needToRefreshFriends;

        protected override void Awake()
        {
            base.Awake();

            btn_play.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_PreMatch.Play);
            btn_goToMainMenu.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_PreMatch.GoToMainMenu);
        }

        public override void OnEnterDialogState()
        {
            base.OnEnterDialogState();

            DialogState_SaveMe.AllowToShowVideoAd();

            // Quest state is reset and refreshed before RefreshQuestSlots reads Quests[0] to
            // Quests[2], so the slots show the current daily set.
            QuestManager.Instance.ResetAnimation();
            QuestManager.Instance.ShowCompleteQuestSign = 0;
            QuestManager.Instance.RefreshQuests_Daily();

            RefreshQuestSlots();

            mlc = (MatchLogicController)MatchGameState.Instance.LogicController;
            // Both booster flags start false on every visit to this screen.
            mlc.ConsumeBooster = false;
            mlc.BoosterActive = false;

            player = PlayerManager.Instance.CurrentPlayer;

            txt_maxRoundValue.text = StatsManager.Instance.MaxBreakoutLevels.ToString().SpacingForNumbers();
            txt_highScoreValue.text = StatsManager.Instance.MaxBreakoutScore.ToString().SpacingForNumbers();

            // Plays the music only when it is not already playing, so coming back here does not
            // restart the track.
            if (!AudioManager.Instance.globalAudioObjects.mainMenuMusicAO.IsMusicPlaying())
                AudioManager.Instance.globalAudioObjects.mainMenuMusicAO.Play();

            // A true result means the tip is on screen. The leaderboard is then left unbuilt, and
            // the first typewriter's text is hidden until typewriter_delay_1 (0.5 s by default)
            // runs out.
            if (!tutorialTip_breakoutQuests.TryShow())
            {
                levelLeaderboard = FacebookMatchLevelLeaderboard.GetInstance(levelLeaderboardPrefab);
                levelLeaderboard.SetParentResetPositionAndRefreshFriends(levelLeaderboardParent);
            }
            else
            {
                typewriter_delay_timer = typewriter_delay_1;
                typewriterFinisher_1.gameObject.SetActive(true);
                typewriter_1.Text.enabled = false;
                currentTypewriter = typewriter_1;
                currentTypewriterFinisher = typewriterFinisher_1;
            }
        }

        /// <summary>
        /// Builds the leaderboard on first use when the tip kept OnEnterDialogState from doing so.
        /// A freshly built one gets the initial re-parent and refresh instead of RefreshFriends.
        /// </summary>
        public void RefreshFacebookFriends(bool friendsRemoved)
        {
            if (levelLeaderboard == null)
            {
                levelLeaderboard = FacebookMatchLevelLeaderboard.GetInstance(levelLeaderboardPrefab);
                levelLeaderboard.SetParentResetPositionAndRefreshFriends(levelLeaderboardParent);
            }
            else
            {
                levelLeaderboard.RefreshFriends(friendsRemoved);
            }
        }

        /// <summary>
        /// Same rule as the post-match screen: allComplete needs all three quests completed with no
        /// pending completion animation, and it starts the countdown in QuestManager.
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
        void UpdateTimeToNextQuests()
        {
            string timeLeft = QuestManager.Instance.GetTimeToNewQuests();
            questSlot1.SetTimeLeft(timeLeft);
            questSlot2.SetTimeLeft(timeLeft);
            questSlot3.SetTimeLeft(timeLeft);
        }

        /// <summary>
        /// Creates the leaderboard if missing, then re-parents it and refreshes with false in every
        /// case.
        /// </summary>
        public void ConnectedWithFacebookRefreshFriends()
        {
            if (levelLeaderboard == null)
            {
                levelLeaderboard = FacebookMatchLevelLeaderboard.GetInstance(levelLeaderboardPrefab);
            }
            levelLeaderboard.SetParentResetPositionAndRefreshFriends(levelLeaderboardParent);
            levelLeaderboard.RefreshFriends(false);
        }

        /// <summary>
        /// Arms the second reveal the same way as the first: it hides the text, restarts the
        /// countdown with typewriter_delay_2 (0.01 s by default), and points the frame update at
        /// the second typewriter.
        /// </summary>
        public void EnableTypwriter2()
        {
            typewriter_delay_timer = typewriter_delay_2;
            typewriterFinisher_2.gameObject.SetActive(true);
            typewriter_2.Text.enabled = false;
            currentTypewriter = typewriter_2;
            currentTypewriterFinisher = typewriterFinisher_2;
        }


        public override void UpdateDialogState()
        {
            base.UpdateDialogState();
            ((HomeUiController)HomeGameState.Instance.UiController).TryToRequestVideo();

            // The text is enabled and animated once, on the frame the timer reaches 0. A 0.5 s
            // delay at 60 fps starts on about frame 30; the timer then stays at or below 0, so
            // this block is skipped until a reveal is armed again.
            if (typewriter_delay_timer > 0)
            {
                typewriter_delay_timer -= Time.unscaledDeltaTime;
                if (typewriter_delay_timer <= 0)
                {
                    currentTypewriter.Text.enabled = true;
                    currentTypewriter.StartAnimating(currentTypewriter.Text.text);
                }
            }

            // Unlike the post-match screen, with no countdown active it calls RefreshQuests_Daily
            // every frame and rebuilds the slots only when that call returns true.
            if (QuestManager.Instance.UpdateTimeToNextQuests)
            {
                UpdateTimeToNextQuests();

                if (!QuestManager.Instance.UpdateTimeToNextQuests)
                {
                    QuestManager.Instance.RefreshQuests_Daily();
                    RefreshQuestSlots();
                }
            }
            else if (QuestManager.Instance.RefreshQuests_Daily())
                RefreshQuestSlots();
        }

        /// <summary>
        /// Static and free of instance state: it closes the current dialog, then stops the main
        /// menu music and plays the match music.
        /// </summary>
        public static void OnPlayLogic()
        {
                    GameManager.Instance.CloseCurrentDialog();
           
            AudioManager.Instance.globalAudioObjects.mainMenuMusicAO.Stop();
            AudioManager.Instance.globalAudioObjects.matchMusicAO.Play();
        }

        /// <summary>
        /// DialogAction_PreMatch values come from the two buttons bound in Awake, UiAction values
        /// from the leaderboard; other payloads and the booster values do nothing here.
        /// </summary>
        public override void HandleUiEvent(object data)
        {
            if (data is DialogAction_PreMatch)
            {
                DialogAction_PreMatch action = (DialogAction_PreMatch)data;

                if (action == DialogAction_PreMatch.Play)
                {
                    OnPlayLogic();
                }
                else if (action == DialogAction_PreMatch.GoToMainMenu)
                {
                    GoHome();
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

        protected override void OnEscape()
        {
            GoHome();
        }

        /// <summary>
        /// Closes the dialog before switching, so no dialog is still open when Home begins.
        /// </summary>
        void GoHome()
        {
            GameManager.Instance.CloseCurrentDialog();

            GameManager.Instance.SwitchGameState(GameStateEnum.Home);
        }
    }
}
