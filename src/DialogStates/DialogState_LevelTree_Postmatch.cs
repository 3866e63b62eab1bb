/*
 * Shows the end-of-level result for a level-tree match and applies its outcome to the player's
 * saved progress. On entry it reads the current player, level and match stats, and decides win or
 * loss from the match logic controller. On a win it awards currencies, may record a high score,
 * marks the level completed, unlocks the next level, raises the stored star count and reports to
 * achievements, analytics and, when logged in, Facebook. It then saves once and starts the win or
 * loss animation. `win` and `showCrown` are set on entry and read later by button handling and
 * `PlayFlawlessCrownSound`, so those depend on the dialog having been entered first.
 */
namespace Titan.DialogStates
{
  using Audio;
  using Facebook.Unity;
  using GameStates;
  using Localization;
  using Managers;
  using Match;
  using Misc;
  using Ui;
  using UnityEngine;
  using UnityEngine.UI;

  public class DialogState_LevelTree_Postmatch : DialogState
  {
    [Header("Facebook level score leaderboard")]
    [SerializeField]
    private FacebookMatchLevelLeaderboard levelLeaderboardPrefab;
    [SerializeField]
    private Transform levelLeaderboardParent;
    /// <summary>
    /// Filled in `OnEnterDialogState`; both Facebook refresh methods dereference it, so they must
    /// not run before the dialog has been entered.
    /// </summary>
    private FacebookMatchLevelLeaderboard levelLeaderboard;
    #region Audio
    [Header("Audio")]
    [SerializeField]
    private AudioObject flawlessVictoryAudioObject;
    [SerializeField]
    private AudioObject levelLostAudioObject;
    [SerializeField]
    private AudioObject starSoundObject;
    #endregion

    #region Buttons
    [Header("Buttons")]
    [SerializeField]
    private Color highScoreColor = Color.white;
    [SerializeField]
    private Color highScoreAchivedColor = Color.white;
    [SerializeField]
    private UiButton btn_goHome;
    [SerializeField]
    private UiButton btn_action;
    [SerializeField]
    private LocalizationFontType buttonFontType = LocalizationFontType.Font_2;
    #endregion

    #region Others
    [Header("Others")]
    [SerializeField]
    private Text title;
    [SerializeField]
    private Text scoreText;
    [SerializeField]
    private Text scoreTimeAchived;
    [SerializeField]
    private Text rewardValue;
    [SerializeField]
    private Text rewardValueGem;
    [SerializeField]
    private Image rewardCoin;
    [SerializeField]
    private Image rewardGem;
    [SerializeField]
    private Animator postmatchAnimator;
    [SerializeField]
    private GameObject crown;
    [SerializeField]
    private HeartbeatAnimator nextButtonAnimator;
    [SerializeField]
    private LocalizationFontType titleFontType;
    [SerializeField]
    private LocalizationFontType scoreFontType;
    #endregion

    /// <summary>
    /// Result of the last entry; the action button uses it to choose between going home (win) and
    /// replaying the level (loss).
    /// </summary>
    private bool win;
    /// <summary>
    /// True only after a three-star win; it gates both the crown object and the flawless victory
    /// sound.
    /// </summary>
    private bool showCrown;
    /// <summary>
    /// The animator parameter hashes are computed once per instance so that animator calls do not
    /// hash strings each time.
    /// </summary>
    private readonly int gameLost_animId = Animator.StringToHash("GameLost");
    private readonly int play_animId = Animator.StringToHash("Play");
    private readonly int reset_animId = Animator.StringToHash("Reset");
    private readonly int numberOfStars_animId = Animator.StringToHash("NumberOfStars");
    private const string QUALITY_TEXT_TRY_AGAIN = "POSTMATCH_TRY_AGAIN_CAPS";
    private const string QUALITY_TEXT_1_STAR = "POSTMATCH_1_STAR_CAPS";
    private const string QUALITY_TEXT_2_STAR = "POSTMATCH_2_STAR_CAPS";
    private const string QUALITY_TEXT_3_STAR = "POSTMATCH_3_STAR_CAPS";
    private const string ACTION_BUTTON_REPLAY = "GENERIC_REPLAY";
    private const string ACTION_BUTTON_NEXT = "GENERIC_NEXT";
    private const string SCORE = "GENERIC_SCORE_CAPS";
    private const string HISCORE = "GENERIC_HISCORE_CAPS";
    private const string NEW_HISCORE = "GENERIC_NEW_HISCORE_CAPS";

    public AudioObject StarSoundObject
    {
      get { return this.starSoundObject; }
    }

    /// <summary>
    /// Static, so the count is shared by all instances and kept across dialog openings; it only
    /// goes up when a lost level is replayed.
    /// </summary>
    private static int levelFailReplays = 0;

    public static int LevelFailReplays
    {
      get { return levelFailReplays; }

      set { levelFailReplays = value; }
    }

    /// <summary>
    /// Does nothing unless the last entered result was a three-star win.
    /// </summary>
    public void PlayFlawlessCrownSound()
    {
      if (this.showCrown)
      {
        this.flawlessVictoryAudioObject.Play();
      }
    }

    protected override void Awake()
    {
      base.Awake();
      // Each button sends an enum value as its payload, which `HandleUiEvent` switches on.
      this.btn_goHome.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_LevelWin.GoToHomeScreen);
      this.btn_action.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_LevelWin.Action);
    }

    public override void OnEnterDialogState()
    {
      AdsManager.Instance.TryToSmartlyShowInterstitial();

      base.OnEnterDialogState();

      // Fonts are reapplied on every entry from the localization font types configured on this
      // component.
      this.btn_action.Text.font = LocalizationManager.Get(buttonFontType);
      this.title.font = LocalizationManager.Get(this.titleFontType);
      this.scoreText.font = LocalizationManager.Get(this.scoreFontType);

      DialogState_SaveMe.AllowToShowVideoAd();

      var player = PlayerManager.Instance.CurrentPlayer;
      var levelManager = LevelManager.Instance;
      var level = levelManager.CurrentLevel;
      var levelId = levelManager. CurrentLevelId;
      // SAVE LEVEL DATA
      var levelData = player.GetLevelData(levelId);
      // Runs before this match's changes are applied; those changes are persisted later by the
      // single `SaveGame` call near the end.
      levelData.TrySaveLevelData();


      var matchStatTracker = levelManager.MatchStatTracker;
      StatsManager.Instance.ReportBrickDestroyed(matchStatTracker.bricksDestroyed);

      // Stars come from the match stats and are forced to 0 on a loss for each of the three level
      // types below.
      int numberOfStars = matchStatTracker.GetNumberOfStars();
      var logicContrller = MatchGameState.Instance.LogicController as MatchLogicController;

      switch (level.LevelType)
      {
        case LevelType.Regular:
          this.win = logicContrller.WinCondition;
          if (this.win == false)
          {
            numberOfStars = 0;
          }
          break;
        case LevelType.TimeLimit:
          this.win = logicContrller.WinCondition;
          if (this.win == false)
          {
            numberOfStars = 0;
          }
          break;
        case LevelType.StarHunt:
          this.win = logicContrller.WinCondition;
          if (this.win == false)
          {
            numberOfStars = 0;
          }
          break;
      }



      if (this.win == true)
      {
        DialogState_RateThisApp.SetVariables(LevelManager.Instance.CurrentLevelId);
      }

      string scoreString = null;
      // Time-limit levels show the remaining time instead of the score, and they are excluded from
      // the high-score update further down.
      bool isTimeLimit = level.LevelType == LevelType.TimeLimit;

      if (isTimeLimit == true)
      {
        scoreString = Utility.GetTimeString(matchStatTracker.TimeLeft);
      }
      else
      {
        scoreString = matchStatTracker.Score.ToString();
      }

      this.scoreTimeAchived.text = Utility.SpacingForNumbers(scoreString);


      int primaryCurrencyRewardTotal = 0;
      int secondaryCurrencyRewardTotal = 0;
      int coinsCollected = 0;
      int gemsCollected = 0;
      bool firstTimeBeatingLevel = false;

      // The next button only pulses after winning level 1.
      this.nextButtonAnimator.enabled = this.win == true && LevelManager.Instance.CurrentLevelId == 1;

      if (this.win == true)
      {
        // Coins and gems picked up during the match count toward the rewards; the star reward is
        // added on top. For example, 12 collected coins plus a star reward of 50 give 62 coins
        // added to the player.
        coinsCollected = (int)matchStatTracker.coinsCollected;
        primaryCurrencyRewardTotal = coinsCollected;
        gemsCollected = (int)matchStatTracker.gemsCollected;
        secondaryCurrencyRewardTotal = gemsCollected;

        // Reset on every win, so only the three-star branch can turn the crown on.
        this.showCrown = false;

        if (numberOfStars == 1)
        {
          this.title.text = LocalizationManager.Get(QUALITY_TEXT_1_STAR);
        }
        else if (numberOfStars == 2)
        {
          this.title.text = LocalizationManager.Get(QUALITY_TEXT_2_STAR);
        }
        else if (numberOfStars == 3)
        {
          this.title.text = LocalizationManager.Get(QUALITY_TEXT_3_STAR);
          this.showCrown = true;
        }

        this.crown.SetActive(this.showCrown);

        this.btn_action.Text.text = LocalizationManager.Get(ACTION_BUTTON_NEXT);

        var newGemBricks = logicContrller.GemsCollectedThisMatch;
        // Appends this match's gem bricks to the level data, walking from the last entry to the
        // first.
        for (int i = newGemBricks.Count - 1; i >= 0; i--)
        {
          levelData.gemBricksCollected.Add(newGemBricks[i]);
        }

        // Give player his rewards

        var rewardAmount = matchStatTracker.GetPrimaryCurrencyReward(numberOfStars);
        primaryCurrencyRewardTotal += rewardAmount;

        player.AddPrimaryCurrency(primaryCurrencyRewardTotal);
        player.AddSecondaryCurrency(secondaryCurrencyRewardTotal);

        var oldHighScore = levelData.highScore;
        var currentScore = matchStatTracker.Score;

        // The comparison is strict: a score of 1000 against a stored 1000 shows the plain score
        // label and leaves the high score unchanged.
        if (isTimeLimit == false && oldHighScore < currentScore)
        {
          this.scoreText.text = LocalizationManager.Get(NEW_HISCORE);
          levelData.highScore = currentScore;
          this.scoreTimeAchived.color = this.highScoreAchivedColor;

          // SCORE
          if (FB.IsLoggedIn == true)
          {
            FacebookManager.Instance.CurrentUser.SetLevelScore(levelId, currentScore);
          }
        }
        else
        {
          this.scoreText.text = LocalizationManager.Get(SCORE);
          this.scoreTimeAchived.color = this.highScoreColor;
        }

        // ADVANCE TO NEXT LEVEL

        firstTimeBeatingLevel = levelData.levelCompleted == false;
        levelData.levelCompleted = true;

        // Level ids are 1-based here; the last level unlocks nothing. The next level is unlocked
        // even if its resource is missing, but then its colour scheme index is not copied.
        if (levelId < LevelManager.Instance.NumberOfLevels)
        {
          var nextLevelData = player.GetLevelData(levelId + 1);
          nextLevelData.locked = false;
          var nextLevel = Resources.Load<Level>("Levels/LevelTree/Level-" + (levelId + 1));

          if (nextLevel != null)
          {
            nextLevelData.brickColorSchemeIndex = nextLevel.BrickColorSchemeIndex;
          }
        }



        // `MaxLevelCompleted` only ever increases, so replaying an earlier level leaves it
        // untouched.
        var currentLevelUnlocked = player.MaxLevelCompleted;
        if (levelId > currentLevelUnlocked)
        {
          player.MaxLevelCompleted = levelId;

          if (FB.IsLoggedIn == true)
          {
            FacebookManager.Instance.CurrentUser.SetMaxLevel(levelId);
          }
        }

        // Stored stars only go up; for example, a 2-star replay of a 3-star level keeps 3.
        if (numberOfStars > levelData.starsCount)
        {
          levelData.starsCount = (byte)numberOfStars;
          if (FB.IsLoggedIn == true)
          {
            FacebookManager.Instance.CurrentUser.SetStars();
          }
        }

        bool completedInRegularMode = LevelManager.Instance.CurrentLevel.LevelType == LevelType.Regular;
        // Regular levels pass -1 instead of the remaining time.
        AchievementManager.Instance.OnLevelCompleted(LevelManager.Instance.CurrentLevelId, completedInRegularMode ? -1 : LevelManager.Instance.MatchStatTracker.TimeLeft);
      }
      else
      {
        this.levelLostAudioObject.Play();
        this.crown.SetActive(false);

        bool deathLineReached = logicContrller.DeathlineReached;

        // Remaining destroyable bricks are the level's total minus those destroyed in this match.
        AnalyticsManager.Instance.Log_level_lost(
          levelId,
          matchStatTracker.Score,
          (MatchGameState.Instance.LogicController as MatchLogicController).LatestBoosterUsed.ToString(),
          DialogState_SaveMe.SaveMeCount,
          levelData.levelCompleted,
          deathLineReached,
          matchStatTracker.TimeLeft,
          level.NumberOfDestroyableBricks - matchStatTracker.destroyableBricksDestroyed
        );

        this.title.text = LocalizationManager.Get(QUALITY_TEXT_TRY_AGAIN);
        this.btn_action.Text.text = LocalizationManager.Get(ACTION_BUTTON_REPLAY);

        this.scoreText.text = LocalizationManager.Get(SCORE);
        this.scoreTimeAchived.color = this.highScoreColor;
      }

      // The tracker's pickup counters are cleared after use on both a win and a loss, so later
      // readers start from zero.
      matchStatTracker.coinsCollected = 0;
      matchStatTracker.gemsCollected = 0;

      // On a loss both totals stay at 0, so both reward rows are hidden.
      if (primaryCurrencyRewardTotal > 0)
      {
        this.rewardCoin.gameObject.SetActive(true);
        this.rewardValue.gameObject.SetActive(true);

        // For example, a total of 62 displays as "x 62".
        this.rewardValue.text = "x " + primaryCurrencyRewardTotal;
      }
      else
      {
        this.rewardValue.gameObject.SetActive(false);
        this.rewardCoin.gameObject.SetActive(false);
      }


      if (secondaryCurrencyRewardTotal > 0)
      {
        this.rewardGem.gameObject.SetActive(true);
        this.rewardValueGem.gameObject.SetActive(true);

        this.rewardValueGem.text = "x " + secondaryCurrencyRewardTotal;
      }
      else
      {
        this.rewardValueGem.gameObject.SetActive(false);
        this.rewardGem.gameObject.SetActive(false);
      }


      if (this.win == true)
      {
        AnalyticsManager.Instance.Log_level_won(
          levelId,
          numberOfStars,
          coinsCollected,
          matchStatTracker.Score,
          player.PrimaryCurrency,
          player.SecondaryCurrency,
          matchStatTracker.TimeLeft,
          logicContrller.LatestBoosterUsed.ToString(),
          DialogState_SaveMe.SaveMeCount,
          firstTimeBeatingLevel
        );

        if (firstTimeBeatingLevel == true)
        {
          // Moves focus to the level after the highest completed one, which reflects the update
          // made above.
          player.FocusedLevelId = player.MaxLevelCompleted + 1;
          AnalyticsManager.Instance.Log_level_replays_until_first_victory(
          levelId,
            levelData.Analytics_replaysUntilFirstVictory
            );
        }
      }

      // Reset only after the save-me count has been logged by both analytics calls.
      DialogState_SaveMe.ResetSaveMeCount();
      // This single save persists the level data, currencies, unlocks and focus changes made
      // above.
      GameManager.Instance.SaveGame();

      if (this.win == true)
      {
        postmatchAnimator.SetTrigger(this.play_animId);
        // The star count is set alongside the play trigger so the animation can show the right
        // number of stars.
        postmatchAnimator.SetInteger(this.numberOfStars_animId, numberOfStars);
      }
      else
      {
        postmatchAnimator.SetTrigger(this.gameLost_animId);
      }

      // The leaderboard instance comes from the prefab and is reparented and refreshed on every
      // entry.
      this.levelLeaderboard = FacebookMatchLevelLeaderboard.GetInstance(this.levelLeaderboardPrefab);
      this.levelLeaderboard.SetParentResetPositionAndRefreshFriends(this.levelLeaderboardParent);
    }

    public override void UpdateDialogState()
    {
      // Each update also asks the home UI controller to try requesting a video.
      base.UpdateDialogState();
      (HomeGameState.Instance.UiController as HomeUiController).TryToRequestVideo();
    }

    public void RefreshFacebookFriends(bool friendsRemoved)
    {
      this.levelLeaderboard.RefreshFriends(friendsRemoved);
    }

    public void ConnectedWithFacebookRefreshFriends()
    {
      this.levelLeaderboard.SetParentResetPositionAndRefreshFriends(this.levelLeaderboardParent);
      // Called after a Facebook connect, so the leaderboard is reparented and then refreshed with
      // `false` for removed friends.
      this.levelLeaderboard.RefreshFriends(false);
    }

    /// <summary>
    /// The values bound to the two buttons in `Awake`.
    /// </summary>
    private enum DialogAction_LevelWin { GoToHomeScreen, Action }

    public override void HandleUiEvent(object data)
    {
      // Payloads of any other type are ignored.
      if (data is DialogAction_LevelWin)
      {
        var dialogAction = (DialogAction_LevelWin)data;
        switch (dialogAction)
        {
          case DialogAction_LevelWin.GoToHomeScreen:
            this.ResetAnimator();
            this.OnCloseDialog();
            break;
          case DialogAction_LevelWin.Action:
            this.ResetAnimator();
            // After a win the action button goes home; after a loss it replays the current level.
            if (this.win == true)
            {
              GameManager.Instance.CloseCurrentDialog();
              GameManager.Instance.SwitchGameState(GameStateEnum.Home);
            }
            else
            {
              //Replay level.
							DialogState_LevelTree_Postmatch.LevelFailReplays++;
              // The static replay counter has already been incremented before the dialog closes
              // and the level reloads.
              GameManager.Instance.CloseCurrentDialog();
              LevelManager.Instance.LoadLevel(LevelManager.Instance.CurrentLevelId);
            }
            break;
        }
      }
      else if (data is FacebookMatchLevelLeaderboard.UiAction)
      {
        // Actions raised by the leaderboard's own buttons are routed through this dialog.
        var action = (FacebookMatchLevelLeaderboard.UiAction)data;
        switch (action)
        {
          case FacebookMatchLevelLeaderboard.UiAction.Invite:
            FacebookManager.Instance.OpenInviteFriendsWindow();

            break;
          case FacebookMatchLevelLeaderboard.UiAction.Connect:
            FacebookManager.Instance.Login();
            break;
        }
      }
    }

    private void OnCloseDialog()
    {
      GameManager.Instance.CloseCurrentDialog();
      GameManager.Instance.SwitchGameState(GameStateEnum.Home);
    }

    /// <summary>
    /// Clears the trigger state and the star count so the next showing starts from a neutral
    /// animation.
    /// </summary>
    private void ResetAnimator()
    {
      postmatchAnimator.SetTrigger(this.reset_animId);
      postmatchAnimator.SetInteger(this.numberOfStars_animId, 0);
    }

    /// <summary>
    /// The escape key behaves like the home button.
    /// </summary>
    protected override void OnEscape()
    {
      this.ResetAnimator();
      this.OnCloseDialog();
    }
  }
}
