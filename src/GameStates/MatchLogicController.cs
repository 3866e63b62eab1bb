/*
 * Runs one match of the brick-breaking game. On entering the state it picks either the current
 * level or the first breakout level, lays out the bricks and the pad, and places a ball waiting on
 * the pad. Each frame it then reads touch input, moves the pad and swings the launch aim until the
 * steering finger lifts; after launch it steps balls, bricks and power-ups in a fixed order and
 * checks for a win, a loss or a time-out. Those outcome flags are set from outside through public
 * setters and acted on in UpdateGameState, which starts an ending sequence: a win plays the
 * level-completed animation, and a loss slows time to zero and opens the save-me dialog.
 * Time.timeScale is shared state, driven by the slow-down and speed-up ramps and the ending curve,
 * and reset to 1 in several places. Awake must run before OnEnterGameState, because the screen
 * borders it computes are passed to level and brick pool setup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using Titan.Audio;
using Titan.Managers;
using Titan.Levels;
using Titan.Localization;
using Titan.Match;
using static Titan.Match.PowerUp;
using Titan.Match.VisualEffects;
using Titan.Misc;
using Titan.Ui;

namespace Titan.GameStates
{
    /// <summary>
    /// Registers itself with MatchGameState through RegisterToGameState. The OnEnterGameState,
    /// UpdateGameState and OnExitGameState overrides hold the match lifecycle, and other match
    /// objects reach its flags and sub-controllers through the public properties below.
    /// </summary>
    public class MatchLogicController : LogicController
    {
        #region Feature variables
        /// <summary>
        /// Level background is needed for infinite background.
        /// But it's not coming with the current level graphics design. 
        /// I'm making this as a toggle feature for future use.
        /// If you read this in the future then probably it's time to re-eevaluate
        /// </summary>
        private const bool LEVEL_GRAPHICS_INSTEAD_OF_INFINITE_BACKGROUND_WITH_GRADIENT = true;

        private const bool BREAKOUT_LEVEL_GRAPHICS_BACKGROUND = true;
        #endregion

        [SerializeField]
        private MeshRenderer levelBackground;
        [SerializeField]
        private InfiniteBackgroundController infiniteBackgroundController;
        [SerializeField]
        private CameraShakeController cameraShakeController;
        [SerializeField]
        private BreakoutModeLevelCleaner breakoutModeLevelCleaner;
        [SerializeField]
        private BreakoutModeAnimatedLevelNumberController breakoutModeAnimatedLevelNumberController;
        [SerializeField]
        private LevelTypeIntroController levelTypeIntroController;
        [SerializeField]
        private LevelCompletedController levelCompletedController;
        [SerializeField]
        private AudioObject levelStartAO;
        [SerializeField]
        private TutorialTip_PadControls tutorialTipPadControls;
        [SerializeField]
        private TutorialTip_LevelTypeTimeLimit tutorialTipLevelTypeTimeLimit;
        [SerializeField]
        private TutorialTip_LevelTypeStarHunt tutorialTipLevelTypeStarHunt;
        [SerializeField]
        private TutorialTip_MatchIntroStory tutorialTipMatchIntroStory;
        [SerializeField]
        private TutorialTip_NewBrickType_Moving tutorialTipNewBrickType_Moving;
        [SerializeField]
        private TutorialTip_NewBrickType_Fading tutorialTipNewBrickType_Fading;
        [SerializeField]
        private TutorialTip_NewBrickType_Spawning tutorialTipNewBrickType_Spawning;
        [SerializeField]
        private TutorialTip_NewBrickType_Unbreakable tutorialTipNewBrickType_Unbreakable;
        [SerializeField]
        private TutorialTip_NewBrickType_BorderPortal tutorialTipNewBrickType_BorderPortal;
        [SerializeField]
        private ScoreProgressBar scoreProgressBar;
        [SerializeField]
        private ComboController comboController;

        [SerializeField]
        private RawImage ballLostOverlay;

        [SerializeField]
        private MeshRenderer deathLineRenderer;
        [SerializeField]
        private Color deathLineNormalColor;
        [SerializeField]
        private Color deathLineReachedColor;

        [SerializeField]
        private ScoreController scoreController;

        [SerializeField]
        private CanvasScaler matchUiCanvasScaler;
        [SerializeField]
        private RectTransform matchUiAspectRatioPanel;

        [SerializeField]
        private Text breakoutRoundText;

        /// <summary>
        /// Degrees per second the launch-direction indicator swings. SetStartingDirection flips the
        /// sign of this field at each end of the allowed arc, so the swing direction carries over
        /// to the next ball.
        /// </summary>
        [Header("Ball direction indicator"), SerializeField]
        private float angleShiftPerSecond = 125f;
        /// <summary>
        /// Set by ActivateBooster only when the booster was consumed, and reset to Undefined on
        /// each OnEnterGameState.
        /// </summary>
        private PowerUpType latestBoosterUsed = PowerUpType.Undefined;

        [Header("Ball Vanish Effect"), SerializeField]
        private VisualEffect ballVanishEffect;

        #region Initialization variables

        /// <summary>
        /// Guards the one-time material copies and the animator and typewriter array setup in
        /// OnEnterGameState. It is separate from InitializeFirstTime, which Awake runs.
        /// </summary>
        private bool firstTimeInitialize = false;

        private Material levelBackgoundMaterialInstance;

        /// <summary>
        /// Cached shader property ids, filled in InitializeFirstTime: one for the death-line color
        /// and one for the ball-lost overlay progress.
        /// </summary>
        private int deathLineColor_propId, ballLostProgress_propId;

        /// <summary>
        /// Passed by ref into level and brick pool initialization, so those calls can assign it;
        /// pad is copied from it afterwards.
        /// </summary>
        private Pad padInstance;

        /// <summary>
        /// False while the first ball waits on the pad; set true at launch.
        /// </summary>
        private bool isFirstBallActive;

        //general attributes
        private LinkedList<Ball> balls;
        /// <summary>
        /// Static cursor pair for walking the ball list. The next node is read before each ball is
        /// updated, so the walk can continue even if that update removes the current node. The pair
        /// is shared by every instance of this class.
        /// </summary>
        private static LinkedListNode<Ball> ballsIterationNode = null, ballsIterationNodeNext = null;

        //screen
        private Vector4 screenBorders;
        /// <summary>
        /// Screen.width, captured once in InitializeFirstTime and passed to Pad.UpdatePad.
        /// screenBorders holds (minX, maxX, minY, maxY) in world units, centred on zero.
        /// </summary>
        private float screenWidth;
        private Level level;

        //pad (player input)
        private Pad pad;
        /// <summary>
        /// fingerId of the touch that steers the pad. HandleInput replaces it when that finger is
        /// no longer among the current touches.
        /// </summary>
        private int touchFingerIdControllingPad;
        /// <summary>
        /// Per-frame results of HandleInput: the steering touch's x in screen pixels, whether it
        /// began or ended this frame, and whether any touch is down. An Ended touch launches the
        /// ball waiting on the pad.
        /// </summary>
        float inputPosX;
        bool isInputPosXStarted;
        bool isInputPosXEnded;
        bool isPadInputActive;
        float resolvedPadOffset;
        /// <summary>
        /// Flag to allow pad control when all the BLOCKING UI is closed
        /// </summary>
        public static bool isTouchInteractingWithUi;

        //ball rolling on pad in beginning of the level
        private Ball ballOnPad;
        /// <summary>
        /// Launch aim in degrees from the +x axis, kept between minAngleOfStartingDirection and 180
        /// minus that value. startingDirectionFromPad is the matching unit vector, given to the
        /// ball at launch.
        /// </summary>
        private float angleOfStartingDirection;
        private float minAngleOfStartingDirection;
        private Vector3 startingDirectionFromPad;
        /// <summary>
        /// Booster applied when the ball leaves the pad. consumeBooster decides whether the
        /// player's stock is decremented and whether the booster counts as the latest one used.
        /// </summary>
        private bool boosterActive, consumeBooster;
        private PowerUpType boosterOnPad;

        //time controls
        /// <summary>
        /// Time (in seconds) it takes for Time.timeScale to go from 1f to 0f
        /// </summary>
        [Header("Time Controls"), SerializeField]
        private float slowDownDuration = 1f;
        /// <summary>
        /// Time (in seconds) it takes for Time.timeScale to go from 0f to 1f
        /// </summary>
        [SerializeField]
        private float speedUpDuration = 1f;
        /// <summary>
        /// Set once a StarHunt level's remaining time drops under slowDownDuration. It makes the
        /// ending sequence wait for the slow-down ramp already running instead of applying its own
        /// curve. Cleared by GiveExtraBall.
        /// </summary>
        private bool slowDownOnTimeRunningLow;

        //end levels
        private bool levelStarted;
        /// <summary>
        /// Outcome flags. They are set through SetWinCondition, SetLostCondition,
        /// SetTimeRunOutCondition and SetDeathLineReachedCondition, and cleared on entry and for
        /// each extra ball.
        /// </summary>
        private bool winCondition, loseCondition, timeRunOut, deathlineReached;
        /// <summary>
        /// Cleared at the end of every UpdateGameState call that gets past the save-me check, so a
        /// value written from outside only holds for the rest of that frame.
        /// </summary>
        private bool waitingForCurrencyCollectAnimationOnWin;

        #endregion Initialization variables

        /// <summary>
        /// Seconds over which the ending curve is sampled, and the delay handed to
        /// levelCompletedController.Play on a win.
        /// </summary>
        private const float ENDING_SEQUENCE_DURATION = 0.5f, ENDING_SEQUENCE_END_DELAY = 0.5f;

        //end sequence (slow down)
        private bool endingSequence;
        /// <summary>
        /// Unscaled seconds since BeginEndingSequence.
        /// </summary>
        private float endingSequenceTimer;
        [Header("Ending sequence"), SerializeField]
        private AnimationCurve endingSequenceAC;
        /// <summary>
        /// At most one of these is true: SlowDown and SpeedUp each clear the other.
        /// </summary>
        private bool isSlowingDown, isSpeedingUp;

        //gems
        private List<int> gemsCollectedThisMatch;

        //infinite background
        private Level[] breakoutLevels;
        /// <summary>
        /// Exposed through BreakoutHitDetected; OnEnterGameState clears it in breakout mode.
        /// </summary>
        private bool breakoutHitDetected;
        private bool breakoutLevelChangeInProgress;

        /// <summary>
        /// While true, UpdateGameState returns at once and ShowGamePausedDialog does nothing.
        /// </summary>
        private bool isSaveMeVideoActive;

        //others
        private BrickPool brickPool;
        /// <summary>
        /// Counts down in scaled seconds to the next ball speed step. It is refilled to
        /// Ball.BALL_ACCELERATION_INTERVAL for each new ball and after each step.
        /// </summary>
        private float ballAccelerationIntervalTimer;

        #region Character controller text action
        [Header("Character controller")]
        [SerializeField]
        private Animator characterAnimator;
        [SerializeField]
        private TextTypewriterEffect[] characterControllerTypewriters;
        [SerializeField]
        private float[] typewriterDelays;
        /// <summary>
        /// Per-typewriter countdown and wait flag, indexed by action value minus 2:
        /// Tutorial_DeathLine is 0, Tutorial_LevelTypeStarHunt 1 and Tutorial_NewBrickType 2.
        /// OnEnterGameState creates these with Count minus 2 (three) entries. The serialized
        /// typewriter, delay and finisher arrays need at least that many.
        /// </summary>
        private float[] typewriterDelayTimers;
        private bool[] typewritersAnimating;
        /// <summary>
        /// True while a typewriter is waiting out its delay; it lets UpdateCharacterTypewriter skip
        /// its loop.
        /// </summary>
        private bool typewriterIsAnimating = false;
        [SerializeField]
        private GameObject[] typewriterFinishers;

        /// <summary>
        /// Each member's name is hashed with Animator.StringToHash and played as an animator state
        /// name, so animator states must be named exactly like these members. Order matters:
        /// members from Tutorial_DeathLine onward map to typewriter slots by value minus 2, and
        /// Count sizes the arrays.
        /// </summary>
        public enum CharacterControllerMatchAction
        {
            HideAllStates, // This takes care of the Idle state too
            // Game state right after ball lost and after level completed
            LevelCompleted,
            // Tutorial textforeach state
            Tutorial_DeathLine,
            Tutorial_LevelTypeStarHunt,
            Tutorial_NewBrickType,
            Count
        }
        /// <summary>
        /// State-name hashes indexed by enum value, filled on the first OnEnterGameState.
        /// PlayCharacterAnimation depends on them, so it cannot run before that call.
        /// </summary>
        private int[] characterAnimationParameterIds;

        /// <summary>
        /// Clears both the slot's flag and the shared flag. Clearing the shared flag stops
        /// UpdateCharacterTypewriter from counting down any slot.
        /// </summary>
        public void StopAnimatingTypeWriter(int typewriterIndex)
        {
            typewritersAnimating[typewriterIndex] = false;
            typewriterIsAnimating = false;
        }

        /// <summary>
        /// Tries to animate the type writer effect, if any exists for the animation 
        /// played (<paramref name="action"/>)
        /// </summary>
        /// <param name="action"></param>
        private void TryTypeText(CharacterControllerMatchAction action)
        {
            // Shut down all the type writers
            for (int i = 0; i < typewritersAnimating.Length; i++)
            {
                // Every slot is reset first, with its finisher hidden and its delay reloaded,
                // before at most one slot is armed below.
                typewriterFinishers[i].SetActive(false);
                typewriterDelayTimers[i] = typewriterDelays[i];
                typewritersAnimating[i] = false;
                typewriterIsAnimating = false;
            }

            // HideAllStates (0) and LevelCompleted (1) have no typewriter. For example,
            // Tutorial_LevelTypeStarHunt (3) arms slot 1 and Tutorial_NewBrickType (4) arms slot
            // 2.
            int actionParamAsInt = (int)action;
            // Anything lower is excluded from typewritng states 
            if (actionParamAsInt > (int)CharacterControllerMatchAction.LevelCompleted)
            {
                // Typewriting index is lower by 2
                int typewriterIndex = actionParamAsInt - 2;
                typewritersAnimating[typewriterIndex] = true;
                typewriterDelayTimers[typewriterIndex] = typewriterDelays[typewriterIndex];
                typewriterFinishers[typewriterIndex].SetActive(true);
                typewriterIsAnimating = true;

                var currentTypeWriter = characterControllerTypewriters[typewriterIndex];
                // The text object stays hidden through the delay. UpdateCharacterTypewriter then
                // starts the typewriter with whatever string the Text already holds.
                currentTypeWriter.Text.gameObject.SetActive(false);
                // No need to animate, the logic controller will do it
            }
        }
        
        /// <summary>
        /// Plays the character animation based on the <paramref name="action"/>
        /// </summary>
        /// <param name="action"></param>
        public void PlayCharacterAnimation(CharacterControllerMatchAction action)
        {
            // Restarts the state from its beginning on layer 0 by its hashed name, then sets up
            // any typewriter that belongs to it.
            characterAnimator.Play(characterAnimationParameterIds[(int)action], 0, 0f);
            TryTypeText(action);
        }

        public void TriggerCharacterAnimationOutro()
        {
            // Fires the animator trigger named Outro; typewriter slots are left untouched.
            characterAnimator.SetTrigger("Outro");
        }

        /// <summary>
        /// Counts down armed slots in unscaled time, so text still appears while Time.timeScale is
        /// 0. When a delay runs out, the typewriter starts with its Text's current string, both
        /// flags are cleared and the loop stops. TryTypeText never arms more than one slot.
        /// </summary>
        private void UpdateCharacterTypewriter()
        {
            if (typewriterIsAnimating)
            {
                for (int i = 0; i < typewritersAnimating.Length; i++)
                {
                    if (typewritersAnimating[i] && typewriterDelayTimers[i] > 0)
                    {
                        typewriterDelayTimers[i] -= Time.unscaledDeltaTime;
                        if (typewriterDelayTimers[i] <= 0)
                        {
                            // Typewriter delay is over, start typing the message
                            var actualTypeWriter = characterControllerTypewriters[i];
                            var textValue = actualTypeWriter.Text.text;
                            actualTypeWriter.StartAnimating(textValue);
                            typewritersAnimating[i] = false;
                            typewriterIsAnimating = false;
                            break;
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns the per-instance copy made on the first OnEnterGameState; null before that.
        /// </summary>
        public Material LevelBackgroundMaterial
        {
            get
            {
                return levelBackgoundMaterialInstance;
            }
        }
        public ScoreController ScoreController
        {
            get
            {
                return scoreController;
            }
        }
        public Vector4 ScreenBorders
        {
            get
            {
                return screenBorders;
            }
        }
        public InfiniteBackgroundController InfiniteBackgroundController
        {
            get
            {
                return infiniteBackgroundController;
            }
        }
        public bool BreakoutHitDetected
        {
            get
            {
                return breakoutHitDetected;
            }
            set
            {
                breakoutHitDetected = value;
            }
        }
        public bool BreakoutLevelChangeInProgress
        {
            get
            {
                return breakoutLevelChangeInProgress;
            }
            set
            {
                breakoutLevelChangeInProgress = value;
            }
        }
        public CameraShakeController CameraShakeController
        {
            get
            {
                return cameraShakeController;
            }
        }
        public BreakoutModeLevelCleaner BreakoutModeLevelCleaner
        {
            get
            {
                return breakoutModeLevelCleaner;
            }
        }
        public bool IsFirstBallActive
        {
            get
            {
                return isFirstBallActive;
            }
            set
            {
                isFirstBallActive = value;
            }
        }
        public bool LevelStarted
        {
            get
            {
                return levelStarted;
            }
        }
        public bool WinCondition
        {
            get
            {
                return winCondition;
            }
        }
        public bool LoseCondition
        {
            get
            {
                return loseCondition;
            }
        }
        /// <summary>
        /// A value written from outside only lasts until the end of the current UpdateGameState
        /// call, which clears the field.
        /// </summary>
        public bool WaitingForCurrencyCollectAnimationOnWin
        {
            get
            {
                return waitingForCurrencyCollectAnimationOnWin;
            }
            set
            {
                waitingForCurrencyCollectAnimationOnWin = value;
            }
        }
        public bool TimeRunOut
        {
            get
            {
                return timeRunOut;
            }
        }
        public bool DeathlineReached
        {
            get
            {
                return deathlineReached;
            }
        }
        public ComboController ComboController
        {
            get
            {
                return comboController;
            }
        }
        public bool BoosterActive
        {
            get
            {
                return boosterActive;
            }
            set
            {
                boosterActive = value;
            }
        }
        public bool ConsumeBooster
        {
            get
            {
                return consumeBooster;
            }
            set
            {
                consumeBooster = value;
            }
        }
        public PowerUpType BoosterOnPad
        {
            get
            {
                return boosterOnPad;
            }
            set
            {
                boosterOnPad = value;
            }
        }
        public ScoreProgressBar ScoreProgressBar
        {
            get
            {
                return scoreProgressBar;
            }
        }
        public PowerUpType LatestBoosterUsed
        {
            get
            {
                return latestBoosterUsed;
            }
        }
        /// <summary>
        /// The tutorial tips are exposed as the TutorialTip base type.
        /// </summary>
        public TutorialTip TutorialTip_LevelTypeTimeLimit
        {
            get
            {
                return tutorialTipLevelTypeTimeLimit;
            }
        }
        public TutorialTip TutorialTip_LevelTypeStarHunt
        {
            get
            {
                return tutorialTipLevelTypeStarHunt;
            }
        }
        public TutorialTip TutorialTip_NewBrickType_Moving
        {
            get
            {
                return tutorialTipNewBrickType_Moving;
            }
        }
        public TutorialTip TutorialTip_NewBrickType_Fading
        {
            get
            {
                return tutorialTipNewBrickType_Fading;
            }
        }
        public TutorialTip TutorialTip_NewBrickType_Spawning
        {
            get
            {
                return tutorialTipNewBrickType_Spawning;
            }
        }
        public TutorialTip TutorialTip_NewBrickType_Unbreakable
        {
            get
            {
                return tutorialTipNewBrickType_Unbreakable;
            }
        }
        public TutorialTip TutorialTip_NewBrickType_BorderPortal
        {
            get
            {
                return tutorialTipNewBrickType_BorderPortal;
            }
        }
        public List<int> GemsCollectedThisMatch
        {
            get
            {
                return gemsCollectedThisMatch;
            }
        }
        /// <summary>
        /// Setting this true freezes UpdateGameState entirely, including the time ramps and the
        /// typewriters.
        /// </summary>
        public bool IsSaveMeVideoActive
        {
            get
            {
                return isSaveMeVideoActive;
            }
            set
            {
                isSaveMeVideoActive = value;
            }
        }

        [Header("BreakoutQuestPanel")]
        [SerializeField]
        private RectTransform questPanel; // Includes checkmark
        [SerializeField]
        private RectTransform questPanelCheckmark;
        [SerializeField]
        private AnimationCurve questPanelIntro_curve, questPanelCheckmarkPop;
        [SerializeField]
        private Text txt_questPanelTextDescription;
        /// <summary>
        /// Panel y positions in anchored units: hidden at questPanelStartingPosY and fully shown at
        /// questPanelFinalPosY.
        /// </summary>
        [SerializeField]
        private int questPanelStartingPosY, questPanelFinalPosY;
        /// <summary>
        /// Queue of quest descriptions. UpdateQuestCompletePanel removes the first entry after each
        /// panel run and shows the next one. Recreated empty on each OnEnterGameState.
        /// </summary>
        private List<string> questPanelDescriptionTexts;
        public List<string> QuestPanelDescriptionTexts
        {
            get
            {
                return questPanelDescriptionTexts;
            }
            set
            {
                questPanelDescriptionTexts = value;
            }
        }
        /// <summary>
        /// Panel timeline in scaled seconds: slide in for 0.5, stay for 2, slide out for 0.5, so
        /// three seconds per quest. The checkmark pops during the first 0.25 of the stay.
        /// </summary>
        private float questPanelSlidingDuration = 0.5f,
                      questPanelShownDuration = 2f;
        private float questPanelCheckmarkPopDuration = 0.25f;
        private float questPanelTimer;
        /// <summary>
        /// questPanelStartingPosY minus questPanelFinalPosY, recomputed on entry.
        /// </summary>
        private float questPanelHeightDiff;
        [SerializeField]
        private LocalizationFontType questPanelDescriptionFontType;

        /// <summary>
        /// Limits PreWarmup to the first OnEnterGameState.
        /// </summary>
        private bool hasPrewarmupBeenRun = false;

        /// <summary>
        /// Writes the number as-is into the round label.
        /// </summary>
        public void SetBreakoutRound(int round)
        {
            breakoutRoundText.text = round.ToString();
        }

        /// <summary>
        /// InitializeFirstTime runs here, before any OnEnterGameState, so screenBorders and the
        /// shader ids already exist when the match starts.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            InitializeFirstTime();
        }

        #region State Handling
        /// <summary>
        /// Replaces the level used by the updates; OnEnterGameState overwrites it again on entry.
        /// </summary>
        public void SetCurrentBreakoutLevel(Level level)
        {
            this.level = level;
        }

        /// <summary>
        /// Resets all per-match state and rebuilds the scene for the chosen level. The order
        /// matters. The level is initialized before the brick pool and before the velocity reset
        /// that takes it. The pad must exist before CreateDefaultBall places the ball on it and
        /// before the pad's reflection slope is read.
        /// </summary>
        public override void OnEnterGameState()
        {
            bool isBreakoutLevel = LevelManager.Instance.IsBreakoutMode;

            if (!firstTimeInitialize)
            {
                firstTimeInitialize = true;
                // The copies are made once so runtime changes to the overlay and background
                // materials leave the shared material assets alone. The background renderer is
                // pointed at its copy.
                ballLostOverlay.material = Instantiate(ballLostOverlay.material);
                levelBackgoundMaterialInstance = Instantiate(levelBackground.sharedMaterial);
                levelBackground.sharedMaterial = levelBackgoundMaterialInstance;


                // Setup character action animation info. One parameter for each 
                int actionCount = (int)CharacterControllerMatchAction.Count;
                // One hash per enum member, Count included.
                characterAnimationParameterIds = new int[actionCount];
                for (int i = 0; i < characterAnimationParameterIds.Length; i++)
                {
                    characterAnimationParameterIds[i] = Animator.StringToHash(((CharacterControllerMatchAction)i).ToString());
                }
                // Only the members after LevelCompleted and before Count get typewriter slots: 5 -
                // 2 = 3.
                typewriterDelayTimers = new float[actionCount - 2];
                typewritersAnimating = new bool[actionCount - 2];
            }

            // Hides every character state and resets any typewriter before the level appears.
            PlayCharacterAnimation(CharacterControllerMatchAction.HideAllStates);
            comboController.Reset();
            this.levelStarted = false;

            //ball
            isFirstBallActive = false;

            isSlowingDown = false;
            isSpeedingUp = false;
            slowDownOnTimeRunningLow = false;
            // Time may still be slowed from a previous ending sequence or ramp.
            Time.timeScale = 1f;
            ResetMatchCameraPosition();

            cameraShakeController.Initialize();

            LevelManager levelManager = LevelManager.Instance;

            //breakout initialization
            this.brickPool = BrickPool.Instance;
            if (isBreakoutLevel)
            {
                // Breakout mode always starts from the first entry of the level manager's breakout
                // list, so that list needs at least one level.
                this.breakoutLevels = levelManager.BreakoutLevels;
                this.level = this.breakoutLevels[0];
                this.breakoutHitDetected = false;
                this.breakoutModeLevelCleaner.Initialize();
                levelStartAO.Play();

                LevelGoal_Breakout.skipBreakoutAnimation = true;
            }
            else
            {
                this.level = LevelManager.Instance.CurrentLevel;
            }

            //level initialization
            this.level.InitializeLevel(ref padInstance, screenBorders.x, screenBorders.y, true);

            // The infinite background is hidden on entry, although in breakout mode
            // UpdateGameState still calls its UpdateBackgroundLogic each frame.
            infiniteBackgroundController.gameObject.SetActive(false);
            levelBackground.gameObject.SetActive(true);

            // The global ball velocity is reset for the chosen level before any ball exists.
            Ball.ResetGlobalVelocity(level);

            //brick pool initialization
            this.brickPool.Initialize(breakoutModeLevelCleaner, ref padInstance, screenBorders.x, screenBorders.y);

            // Clears input and outcome flags, turns brick time pressure off and teleports the
            // brick pool to the origin, as for a fresh ball.
            InitializeOnGiveExtraBall(true);

            //ui
            scoreProgressBar.Initialize();

            //quest panel
            questPanel.anchoredPosition = new Vector2(questPanel.anchoredPosition.x, questPanelStartingPosY);
            // Puts the quest panel back at its hidden position with an empty description queue.
            questPanelTimer = 0;
            questPanelHeightDiff = questPanelStartingPosY - questPanelFinalPosY;
            questPanelDescriptionTexts = new List<string>();
            txt_questPanelTextDescription.font = LocalizationManager.Get(questPanelDescriptionFontType);

            if (isBreakoutLevel)
            {
                // Breakout entry shows round 1 and hides the level-type intro, so UpdateGameState
                // goes straight to play.
                level.DisplayBreakoutLevel();
                breakoutModeAnimatedLevelNumberController.Show();

                levelTypeIntroController.Hide();

                //have to replay it for all the other rounds
                breakoutModeAnimatedLevelNumberController.ResetAndRunAnimation(1);
                levelCompletedController.ResetController();

                breakoutModeAnimatedLevelNumberController.Show();

            }
            else
            {
                level.DisplayLevel();
                breakoutModeAnimatedLevelNumberController.Hide();

                levelCompletedController.ResetController();

                // When TryShow returns false, the level-type intro animation runs instead; both
                // calls receive the pad-controls tip.
                if (!tutorialTipMatchIntroStory.TryShow(tutorialTipPadControls))
                    levelTypeIntroController.ResetAndRunAnimation(LevelManager.Instance.GetLevelTypeDescription(), tutorialTipPadControls);

                brickPool.DisableBrickShields();

                //set background manually after all the other stuff that may have affected the background color
                brickPool.CurrentBrickTheme.ApplyBackgroundColor(brickPool.CurrentBrickTheme.BrickColorSchemes[level.BrickColorSchemeIndex].BackgroundColor, padInstance);
            }

            //pad initialization
            this.pad = padInstance;
            // The pad is parented under this controller and shown.
            this.pad.transform.parent = transform;
            this.pad.gameObject.SetActive(true);

            //pad control initialization
            this.inputPosX = Screen.width / 2f;

            //balls initialization
            this.balls = BallPool.Instance.ActiveBalls;
            // balls is the pool's active list. CreateDefaultBall pulls the waiting ball and resets
            // the global velocity. inputPosX starts at the screen centre, for example 540 on a
            // 1080-pixel-wide screen.
            CreateDefaultBall(true);

            // Lowest launch angle in degrees, from the pad's reflection slope. A slope of 0.5
            // gives asin(0.5) = 30, so the aim swings between 30 and 150. A slope outside -1..1
            // makes Mathf.Asin return NaN.
            minAngleOfStartingDirection = Mathf.Asin(pad.ReflectionSlope) * Mathf.Rad2Deg;

            //ui
            MatchUiController matchUiController = (MatchUiController)MatchGameState.Instance.UiController;
            // Refills the life display for the new match.
            matchUiController.ResetLifeBar();

            winCondition = false;
            loseCondition = false;
            timeRunOut = false;
            deathlineReached = false;
            this.latestBoosterUsed = PowerUpType.Undefined;

            // The death line is repositioned and gets its normal thin look and color on entry.
            brickPool.DeathLinePosition();
            ResetDeathLineColor();

            // The gem list is created on first entry and emptied on later entries, so the same
            // list object lasts across matches.
            if (gemsCollectedThisMatch == null)
                gemsCollectedThisMatch = new List<int>();
            else
                gemsCollectedThisMatch.Clear();

            // PreWarmup uses the ball, pad and level set up above, so it has to come last.
            if (!hasPrewarmupBeenRun)
            {
                PreWarmup();
                hasPrewarmupBeenRun = true;
            }

        }
        /// <summary>
        /// Method to warmup everything if needed at startup to make sure animations run smoothly
        /// </summary>
        private void PreWarmup()
        {
            // Calls each collision solver and each per-frame update once on the ball waiting on
            // the pad. Outputs are thrown away and an empty PowerUpEventData is passed, so the
            // first real use in play is not the first call.
            Vector2 resultingPosition, resultingDirection;
            float leftoverOffset;
            bool compensateForPortals;

            // Empty PowerUp event data for prewarm
            PowerUpEventData powerUpEventData = new PowerUpEventData();

            // Ball
            ballOnPad.Direction = Vector2.up;
            // The direction is set to up for the brick test and to down for the pad and border
            // tests. The ball is still on the pad and only gets its real direction at launch.
            CircleCollisionSolver.ResolveCollision_Bricks_StandardGrid(level, ballOnPad, 1920f, out resultingPosition, out leftoverOffset, powerUpEventData, out compensateForPortals);
            ballOnPad.Direction = Vector2.down;
            CircleCollisionSolver.ResolveCollision_Pad(screenBorders, ballOnPad, 1920f, pad, out resultingPosition, out leftoverOffset, out resultingDirection, powerUpEventData);
            CircleCollisionSolver.ResolveCollision_Borders(screenBorders, ballOnPad, 1920f, 1920f, out resultingPosition, out leftoverOffset, powerUpEventData);
            CircleCollisionSolver.ResolvePadReflectionWithClamp(Vector2.right, Vector2.one);
            CircleCollisionSolver.ResolveReflectionWithClamp(Vector2.right, Vector2.one);
            CircleCollisionSolver.ClampBrickCornerReflection(new Vector4(0f, 1f, 0f, 1f), Vector2.one);
            
            //updating balls (meanning first frame)
            ballsIterationNode = balls.First;
            // The same three ball passes and life-lost check as the gameplay branch of
            // UpdateGameState.
            while (ballsIterationNode != null)
            {
                ballsIterationNodeNext = ballsIterationNode.Next;
                ballsIterationNode.Value.UpdateBall_ResolveCollisionsInPlace(level, pad, screenBorders);
                ballsIterationNode = ballsIterationNodeNext;
            }

            Ball.ResetCurrentMaxYBallPosition();
            ballsIterationNode = balls.First;
            while (ballsIterationNode != null)
            {
                ballsIterationNodeNext = ballsIterationNode.Next;
                ballsIterationNode.Value.UpdateCurrentMaxYBallPosition();
                ballsIterationNode = ballsIterationNodeNext;
            }

            Ball.TryTriggerLifeLost();

            PowerUpPool.Instance.UpdatePowerUps();

            pad.UpdatePadModules();
            scoreProgressBar.UpdateScoreProgress();

            // Hits the first brick that is neither Gem nor Unstable with zero damage, initializes
            // its hit effect and stops. If the level holds no such brick, nothing is hit.
            foreach(Brick brick in level.Bricks)
            {
                if(brick != null)
                {
                    var type = brick.Type;
                    if (type != BrickType.Gem &&
                        type != BrickType.Unstable)
                    {
                        brick.TakeDamage(0, level);
                        brick.OnHitEffectInitialize();
                        break;
                    }
                }
            }

            brickPool.PrewarmAnimatorUpdateUntilEmpty();

            // Reset the initial stuff
            comboController.Reset();
            // Combo and score bar are reset again because the calls above may have changed them.
            scoreProgressBar.Initialize();
        }

        /// <summary>
        /// Hides the pad tip, stops the music, strips the pad's power-ups and returns balls,
        /// power-ups and level bricks to their pools. ResetEndingSequence sets Time.timeScale back
        /// to 1 so the next state is not left slowed or frozen.
        /// </summary>
        public override void OnExitGameState()
        {
            tutorialTipPadControls.Hide();
            ResetEndingSequence();
            AudioManager.Instance.globalAudioObjects.matchMusicAO.Stop();
            pad.ForceDeactivatePowerUps();
            pad.gameObject.SetActive(false);
            BallPool.Instance.ClearActiveBalls();
            PowerUpPool.Instance.DeactivateAllPowerUps();
            BrickPool.Instance.ClearLevelBricks(level);
            Ball.ResetGlobalVelocity(level);

            // Breakout mode also clears its level cleaner.
            if (LevelManager.Instance.IsBreakoutMode)
            {
                OnExitGameState_BreakoutMode();
            }
        }
        private void OnExitGameState_BreakoutMode()
        {
            breakoutModeLevelCleaner.ClearBreakoutModeLevelCleaner();
        }

        protected override void RegisterToGameState()
        {
            MatchGameState.Instance.RegisterLogicController(this);
        }
        #endregion State Handling

        #region Required FatMatchGameState game event calls

        /// <summary>
        /// Marks the win. If the level has never been completed, the replay counter that launch
        /// increments is decremented here, so a first launch that ends in a win leaves it where it
        /// was: 0 to 1 and back to 0.
        /// </summary>
        public void SetWinCondition()
        {
            winCondition = true;
            LevelData levelData = PlayerManager.Instance.CurrentPlayer.GetLevelData(LevelManager.Instance.CurrentLevelId);
            if (!levelData.levelCompleted)
                levelData.Analytics_replaysUntilFirstVictory--;
        }

        public void SetLostCondition()
        {
            loseCondition = true;
        }

        public void SetTimeRunOutCondition()
        {
            timeRunOut = true;
        }

        /// <summary>
        /// If a win is already set, the death line keeps its normal look and fading bricks are left
        /// alone.
        /// </summary>
        public void SetDeathLineReachedCondition()
        {
            deathlineReached = true;

            if (!this.winCondition)
            {
                SetDeathLineReachedColor();
                Brick.ResetFadingBrickState(false);
            }
        }

        public void RunBreakoutModeAnimatedLevelNumberAnimation(int levelNumber)
        {
            breakoutModeAnimatedLevelNumberController.ResetAndRunAnimation(levelNumber);
        }

        /// <summary>
        /// Applies only outside Breakout levels and only with a positive BallAcceleration. The
        /// timer counts scaled seconds. Each time it runs out, the global velocity grows by
        /// BallAcceleration and every ball whose IsBall is true takes the new speed; for example,
        /// an acceleration of 0.5 raises a velocity of 8 to 8.5.
        /// </summary>
        public void TryIncreaseGlobalBallSpeed()
        {
            if (level.LevelType != LevelType.Breakout && level.BallAcceleration > 0f)
            {
                this.ballAccelerationIntervalTimer -= Time.deltaTime;

                if (this.ballAccelerationIntervalTimer <= 0f)
                {
                    this.ballAccelerationIntervalTimer = Ball.BALL_ACCELERATION_INTERVAL;

                    Ball ball;
                    LinkedListNode<Ball> node = balls.First;

                    Ball.GlobalBallVelocity += level.BallAcceleration;
                    float globalVelocity = Ball.GlobalBallVelocity;

                    while (node != null)
                    {
                        ball = node.Value;
                        if (ball.IsBall)
                            ball.Velocity = globalVelocity;

                        node = node.Next;
                    }
                }
            }
        }

        /// <summary>
        /// Starts the ramp from full speed. UpdateGameState then lowers Time.timeScale by unscaled
        /// delta divided by slowDownDuration each frame until it reaches 0. A second call during
        /// the ramp is ignored.
        /// </summary>
        public void SlowDown()
        {
            if (!isSlowingDown)
            {
                Time.timeScale = 1f;
                isSlowingDown = true;
                isSpeedingUp = false;
            }
        }

        /// <summary>
        /// Starts from a stop. UpdateGameState raises Time.timeScale to 1 over speedUpDuration real
        /// seconds, for example by 1/60 per frame at 60 fps with a duration of 1.
        /// </summary>
        public void SpeedUp()
        {
            if (!isSpeedingUp)
            {
                Time.timeScale = 0f;
                isSlowingDown = false;
                isSpeedingUp = true;
            }
        }

        public void ShowGamePausedDialog()
        {
            if (!isSaveMeVideoActive)
                GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_ConfirmMatchExit);
        }

        /// <summary>
        /// Don't speed up if we are in the end of level retry and made the game go in the background
        /// </summary>
        public void TrySpeedUpOnApplicationUnpaused()
        {
            // ballOnPad is non-null while a ball waits for launch.
            if (!endingSequence && ballOnPad == null)
                SpeedUp();
        }

        /// <summary>
        /// Per-frame match update. Nothing runs while the save-me video plays. Otherwise the time
        /// ramps and typewriters always advance, then exactly one of three things runs: the
        /// level-type intro step, nothing during the intro story, or the full gameplay step.
        /// </summary>
        public override void UpdateGameState()
        {
            if (isSaveMeVideoActive)
                return;

            #region Time controls
            if (isSpeedingUp)
            {
                // Unscaled time is used because scaled delta is zero at timeScale 0. Clamp01 lets
                // the exact comparisons with 1 and 0 hit their end values.
                Time.timeScale = Mathf.Clamp01(Time.timeScale + Time.unscaledDeltaTime / speedUpDuration);
                if (Time.timeScale == 1f)
                    isSpeedingUp = false;
            }
            else if (isSlowingDown)
            {
                Time.timeScale = Mathf.Clamp01(Time.timeScale - Time.unscaledDeltaTime / slowDownDuration);
                if (Time.timeScale == 0f)
                    isSlowingDown = false;
            }
            #endregion

            UpdateCharacterTypewriter();

            LevelManager levelManager = LevelManager.Instance;

            if (levelTypeIntroController.IsAnimating == true)
            {
                //level type intro animation
                levelTypeIntroController.UpdateAnimationStep();
            }
            else if (TutorialTip_MatchIntroStory.IsTutorialInProgress)
            {
                // Dont do anything when tip is in progress
            }
            else
            {
                // Gameplay step: breakout extras, input and the pad, then either the launch aim or
                // the simulation.
                breakoutModeAnimatedLevelNumberController.UpdateAnimationStep();

                if (levelManager.IsBreakoutMode)
                {
                    infiniteBackgroundController.UpdateBackgroundLogic();

                    // ShowCompleteQuestSign counts quests whose panel has yet to be shown; each
                    // full panel run lowers it by one.
                    if (QuestManager.Instance.ShowCompleteQuestSign > 0)
                        UpdateQuestCompletePanel();
                }

                HandleInput();

                //update level
                Vector2 previousPosition;

                //update pad module and position
                previousPosition = pad.transform.position;
                // The pad follows the finger only while a touch is down or on the frame the
                // steering touch ended. Its previous position is handed to OnUpdatePadPosition.
                pad.UpdatePadSize();
                if (isPadInputActive || isInputPosXEnded)
                    pad.UpdatePad(inputPosX, isInputPosXStarted, screenWidth);
                pad.OnUpdatePadPosition(previousPosition, pad.transform.position);

                //this part is meant for showing starting direction for the ball on the pad when the level starts
                //we need to put the ball on top of the pad (after it is moved) and
                //set starting direction on the pad (which will be moved together with the ball then)
                if (ballOnPad != null)
                {
                    // The waiting ball sits one radius above the pad centre and the aim swings.
                    // Its trail is cleared every frame so the pad's movement leaves none.
                    ballOnPad.transform.position = pad.transform.position + new Vector3(0f, ballOnPad.Radius);
                    SetStartingDirection();
                    ballOnPad.TrailRenderer.Clear();

                    // Lifting the steering finger launches the ball. It takes the aimed direction
                    // and the global speed, the booster is applied while ballOnPad still points at
                    // it, and time pressure on the bricks starts.
                    if (isInputPosXEnded)
                    {
                        ballOnPad.Direction = startingDirectionFromPad;
                        ballOnPad.Velocity = Ball.GlobalBallVelocity;

                        ballOnPad.TrailRenderer.enabled = true;

                        ActivateBooster();
                        ballOnPad = null;
                        Pad.Instance.HideStartingDirection();

                        BrickPool.Instance.TimePressureON();
                        isFirstBallActive = true;

                        int currentLevelId = LevelManager.Instance.CurrentLevelId;
                        Player currentPlayer = PlayerManager.Instance.CurrentPlayer;
                        // Energy is charged only on the first launch after entering a non-breakout
                        // level other than level 1; later balls in the same entry find
                        // levelStarted set. If energy was full, the refill time is stamped before
                        // the deduction.
                        if (!LevelManager.Instance.IsBreakoutMode)
                        {
                            LevelData currentLevelData = currentPlayer.GetLevelData(currentLevelId);
                            if (!levelStarted && currentLevelId != 1)
                            {
                                if (currentPlayer.Energy == EnergyController.MaxEnergy)
                                    currentPlayer.LastEnergyRefillDateTime = DateTime.Now.ToBinary();

                                // Remove energy
                                if (!EnergyController.UnlimitedLives())
                                    currentPlayer.Energy -= 1;

                                if (!currentLevelData.levelCompleted)
                                    currentLevelData.Analytics_replaysUntilFirstVictory++;
                            }
                            // Custom logic for the first one just so players have bare minimum times to get to the Mission Complete dialog
                            else if (currentLevelId == 1 && !currentLevelData.levelCompleted)
                            {
                                currentLevelData.Analytics_replaysUntilFirstVictory++;
                            }
                        }

                        // Energy is not charged again until OnEnterGameState clears levelStarted.
                        levelStarted = true;
                        tutorialTipPadControls.Hide();
                    }
                }
                else
                {

                    LevelManager levelMngr = LevelManager.Instance;
                    MatchStatTracker levelStats = levelMngr.MatchStatTracker;
                    // In StarHunt, once fewer seconds remain than slowDownDuration, time starts
                    // ramping to a stop. This happens once until an extra ball is given; with a
                    // duration of 1 it starts on the first frame with under a second left.
                    if (levelMngr.CurrentLevel.LevelType == LevelType.StarHunt && !slowDownOnTimeRunningLow && !endingSequence && levelStats.TimeLeft < slowDownDuration)
                    {
                        SlowDown();
                        slowDownOnTimeRunningLow = true;
                    }

                    TryIncreaseGlobalBallSpeed();

                    // Simulation order: bricks' early update, ball moves, brick pool movement,
                    // moving-brick offsets, collision resolution, highest-ball tracking, life
                    // loss, power-ups, goals, pad modules and score.
                    brickPool.UpdateBricks_EarlyUpdate();
                    ballsIterationNode = balls.First;
                    while (ballsIterationNode != null)
                    {
                        ballsIterationNodeNext = ballsIterationNode.Next;
                        //update all possible collisions
                        ballsIterationNode.Value.UpdateBall(level, screenBorders, pad);
                        ballsIterationNode = ballsIterationNodeNext;
                    }

                    // The brick pool stops advancing once the death line is reached, the level is
                    // won or time has run out.
                    brickPool.UpdateBrickPoolPosition(padInstance, !deathlineReached && !winCondition && !timeRunOut);

                    //set moving bricks offset before resolving the collisions
                    Ball.SetMovingBricksOffset();

                    ballsIterationNode = balls.First;
                    while (ballsIterationNode != null)
                    {
                        ballsIterationNodeNext = ballsIterationNode.Next;
                        //resolve possible collisions
                        ballsIterationNode.Value.UpdateBall_ResolveCollisionsInPlace(level, pad, screenBorders);
                        ballsIterationNode = ballsIterationNodeNext;
                    }

                    // The highest ball y is rebuilt from scratch each frame before
                    // TryTriggerLifeLost runs.
                    Ball.ResetCurrentMaxYBallPosition();
                    ballsIterationNode = balls.First;
                    while (ballsIterationNode != null)
                    {
                        ballsIterationNodeNext = ballsIterationNode.Next;
                        ballsIterationNode.Value.UpdateCurrentMaxYBallPosition();
                        ballsIterationNode = ballsIterationNodeNext;
                    }

                    Ball.TryTriggerLifeLost();

                    PowerUpPool.Instance.UpdatePowerUps();

                    //  Track goals before conditions and ending sequence happens 

                    if (!endingSequence)
                        level.UpdateLevelGoals();

                    pad.UpdatePadModules();
                    scoreProgressBar.UpdateScoreProgress();

                    if (levelMngr.IsBreakoutMode)
                    {
                        // In breakout mode any outcome hides the death-line tutorial and starts
                        // the ending sequence. This is skipped if the sequence is already running
                        // or the lightning flag is set this frame. On a win the music stops and
                        // any time-running-low slow-down is cancelled.
                        if (winCondition || loseCondition || timeRunOut)
                        {
                            brickPool.HideDeathLineTutorial();
                            if (!endingSequence && !LightningController.IsLightningControllerPlaying)
                            {
                                if (winCondition)
                                {
                                    AudioManager.Instance.globalAudioObjects.matchMusicAO.Stop();
                                    slowDownOnTimeRunningLow = false;
                                    isSlowingDown = false;
                                }

                                BeginEndingSequence();
                            }
                        }
                    }
                    else
                    {
                        if (winCondition || loseCondition || timeRunOut)
                        {
                            brickPool.HideDeathLineTutorial();
                            // Level 1 before it was ever completed: a loss or time-out without the
                            // death line clears the balls and hands out a new one in place, with
                            // no ending sequence.
                            if (levelMngr.CurrentLevelId == 1 && !levelMngr.StartingLevelCompleted && !winCondition && !deathlineReached)
                            {
                                // Just give another chance to the player to complete this level if he hasn't won already
                                // or if the deathline hasn't been reached in level 1.
                                BallPool.Instance.ClearActiveBalls();
                                // No brick pool teleport and no velocity reset, so the level
                                // carries on as it is.
                                GiveExtraBall(false, false);
                            }
                            else
                            {
                                if (!endingSequence && !LightningController.IsLightningControllerPlaying)
                                {
                                    if (winCondition)
                                    {
                                        // A won level other than level 1 gives back one energy if
                                        // the player is below the maximum.
                                        if (PlayerManager.Instance.CurrentPlayer.Energy < EnergyController.MaxEnergy && levelMngr.CurrentLevelId != 1)
                                            PlayerManager.Instance.CurrentPlayer.Energy++;

                                        AudioManager.Instance.globalAudioObjects.matchMusicAO.Stop();
                                        slowDownOnTimeRunningLow = false;
                                        isSlowingDown = false;
                                    }
                                    BeginEndingSequence();
                                }
                            }
                        }
                    }

                    comboController.UpdateComboController();
                    // Runs after the outcome checks so a sequence begun this frame gets its first
                    // step at once.
                    UpdateEndingSequence();
                }
            }
            // Both are one-frame flags, and whoever sets them must set them again each frame for
            // them to hold. A set lightning flag only holds back BeginEndingSequence in the update
            // that sees it.
            waitingForCurrencyCollectAnimationOnWin = false;
            LightningController.IsLightningControllerPlaying = false;
        }

        private void ResetEndingSequence()
        {
            endingSequence = false;
            Time.timeScale = 1f;
        }

        /// <summary>
        /// Runs once per ending: the combo is reset and the timer zeroed. On a win, currency
        /// power-ups still in play are collected, the balls vanish with ballVanishEffect, all
        /// power-ups are removed and the level-completed animation starts after
        /// ENDING_SEQUENCE_END_DELAY. Losses are animated by UpdateEndingSequence.
        /// </summary>
        private void BeginEndingSequence()
        {
            if (!endingSequence)
            {
                comboController.Reset();

                endingSequence = true;
                endingSequenceTimer = 0f;

                if (winCondition)
                {
                    EndingSequenceCollectRemainingCurrencyPowerups();
                    EndingSequenceBallEffect();
                    PowerUpPool.Instance.DeactivateAllPowerUps();
                    levelCompletedController.Play(ENDING_SEQUENCE_END_DELAY);
                }
            }
        }

        private void EndingSequenceCollectRemainingCurrencyPowerups()
        {
            PowerUpPool powerUpPool = PowerUpPool.Instance;
            // If not in the remaining gems mode, give the player all the xp/gems it is due
            if (powerUpPool.NumberOfCurrencyPowerupsActive > 0)
            {
                // Walks backwards so that entries activation may drop from the list do not shift
                // the ones still to visit.
                for (int i = powerUpPool.ActiveCurrencyPowerups.Count - 1; i >= 0; i--)
                {
                    var currentPowerup = powerUpPool.ActiveCurrencyPowerups[i];

                    currentPowerup.PowerUp_Activate();
                }
            }
        }

        /// <summary>
        /// Loss path. Without a running slow-down, Time.timeScale follows endingSequenceAC over
        /// ENDING_SEQUENCE_DURATION (0.5 real seconds); for example, 0.25 s in evaluates the curve
        /// at 0.5. The save-me dialog opens once a full unscaled second has passed. If the StarHunt
        /// slow-down is already running, the dialog opens when time reaches 0.
        /// </summary>
        private void EndingSequenceSlowDownUpdateStep()
        {
            if (!slowDownOnTimeRunningLow)
            {
                if (endingSequenceTimer >= 1f)
                {
                    endingSequence = false;

                    GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_SaveMe);
                }

                // The scale is still written on the closing frame; UpdateEndingSequence then sets
                // it back to 1.
                Time.timeScale = endingSequenceAC.Evaluate(endingSequenceTimer / ENDING_SEQUENCE_DURATION);
                endingSequenceTimer += Time.unscaledDeltaTime;
            }
            else if (Time.timeScale <= 0f)
            {
                endingSequence = false;

                GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_SaveMe);
            }
        }

        private void EndingSequenceBallEffect()
        {
            BallPool.Instance.ClearActiveBalls(ballVanishEffect);
        }

        /// <summary>
        /// While the sequence runs, it flags UI interaction every frame, so the next HandleInput
        /// ignores touches. A win advances the level-completed animation until WasPlayed. A loss
        /// slows time and sets the overlay progress to 1 minus timeScale, so 0.3 gives 0.7. Once
        /// the sequence ends, time goes back to 1.
        /// </summary>
        private void UpdateEndingSequence()
        {
            if (endingSequence)
            {
                isTouchInteractingWithUi = true;

                if (winCondition)
                {
                    levelCompletedController.UpdateAnimationStep();
                    if (levelCompletedController.WasPlayed)
                        endingSequence = false;
                }
                else
                {
                    EndingSequenceSlowDownUpdateStep();
                    ballLostOverlay.material.SetFloat(ballLostProgress_propId, Mathf.Clamp01(1f - Time.timeScale));
                }

                if (endingSequence == false)
                    Time.timeScale = 1f;
            }
        }

        /// <summary>
        /// With lives left, a new ball waits on the pad and keeps the current global speed.
        /// Otherwise the loss is set and the overlay shown, unless an ending is already running.
        /// </summary>
        public void UpdateOnLifeLost()
        {
            MatchUiController matchUiController = (MatchUiController)MatchGameState.Instance.UiController;
            bool hasLivesLeft = matchUiController.ReduceLifeCounter();
            if (hasLivesLeft)
            {
                CreateDefaultBall(false);
            }
            else
            {
                if (!endingSequence)
                {
                    SetLostCondition();
                    ballLostOverlay.gameObject.SetActive(true);
                }
            }
        }
        #endregion Required FatMatchGameState game event calls

        #region Initialization methods
        /// <summary>
        /// Borders are half-extents around the camera centre: with orthographic size 5 and
        /// GAME_ASPECT_RATIO 0.5 they are (-2.5, 2.5, -5, 5). They are computed before
        /// AdjustToNarrowerAspectRatios changes the orthographic size, so they use the size from
        /// the scene.
        /// </summary>
        private void InitializeFirstTime()
        {
            screenWidth = Screen.width;
            float borderX = GameCamera.orthographicSize * GlobalSettings.GAME_ASPECT_RATIO;
            screenBorders = new Vector4(-borderX, borderX, -GameCamera.orthographicSize, GameCamera.orthographicSize);

            deathLineColor_propId = Shader.PropertyToID("_LaserColor");
            ballLostProgress_propId = Shader.PropertyToID("_Progress");

            AdjustToNarrowerAspectRatios();
        }

        private void AdjustToNarrowerAspectRatios()
        {
            // Height divided by width. A 2400 x 1080 screen gives about 2.22, which is above 1.8,
            // so the camera, background scale, UI reference height, tutorial tips and level
            // cleaner switch to the taller layout. Screens at 1.8 or below keep the scene
            // defaults.
            float currentAspectRatio = (float)Screen.height / (float)Screen.width;
            if (currentAspectRatio > 1.8f)
            {
                GameCamera.orthographicSize = 5.85f;
                levelBackground.transform.localScale = Vector3.one * 11.8f;
                Vector3 cameraPosition = GameCamera.transform.position;
                cameraPosition.y = -0.85f;
                GameCamera.transform.position = cameraPosition;

                Vector2 matchUiCanvasScalerRefResolution = matchUiCanvasScaler.referenceResolution;
                matchUiCanvasScalerRefResolution.y = 2220f;
                matchUiCanvasScaler.referenceResolution = matchUiCanvasScalerRefResolution;

                Vector2 matchUiAspectRatioPanelSizeDelta = matchUiAspectRatioPanel.sizeDelta;
                matchUiAspectRatioPanelSizeDelta.y = 2220f;
                matchUiAspectRatioPanel.sizeDelta = matchUiAspectRatioPanelSizeDelta;

                tutorialTipMatchIntroStory.AdjustToNarrowerAspectRatios();
                tutorialTipNewBrickType_BorderPortal.AdjustToNarrowerAspectRatios();
                tutorialTipNewBrickType_Moving.AdjustToNarrowerAspectRatios();
                tutorialTipNewBrickType_Spawning.AdjustToNarrowerAspectRatios();
                tutorialTipNewBrickType_Fading.AdjustToNarrowerAspectRatios();
                tutorialTipNewBrickType_Unbreakable.AdjustToNarrowerAspectRatios();

                breakoutModeLevelCleaner.AdjustToNarrowerAspectRatios();
            }
        }

        #endregion Initialization methods

        /// <summary>
        /// Pulls a still ball at the pad position to wait for launch and picks a random aim; the
        /// integer Random.Range returns 40 to 139. The speed-step timer restarts for every new
        /// ball.
        /// </summary>
        private void CreateDefaultBall(bool resetGlobalVelocity)
        {
            ballAccelerationIntervalTimer = Ball.BALL_ACCELERATION_INTERVAL;

            if (resetGlobalVelocity)
                Ball.ResetGlobalVelocity(level);

            ballOnPad = BallPool.Instance.Pull(pad.transform.position, Vector2.zero, true, true, true);
            angleOfStartingDirection = UnityEngine.Random.Range(40, 140);
            // The trail stays off until launch.
            ballOnPad.TrailRenderer.enabled = false;

            ballLostOverlay.gameObject.SetActive(false);
        }

        /// <summary>
        /// Puts a new ball on the pad and clears outcome, input and time state so play resumes at
        /// full speed. teleportBrickPool moves the brick pool back to the origin.
        /// </summary>
        public void GiveExtraBall(bool teleportBrickPool, bool resetGlobalVelocity)
        {
            CreateDefaultBall(resetGlobalVelocity);

            InitializeOnGiveExtraBall(teleportBrickPool);

            slowDownOnTimeRunningLow = false;
            isSlowingDown = false;
            isSpeedingUp = false;
            Time.timeScale = 1f;
        }

        /// <summary>
        /// Clearing the input flags keeps last frame's Ended touch from launching the new ball at
        /// once. Clearing the outcome flags stops the end checks in UpdateGameState from firing
        /// again.
        /// </summary>
        private void InitializeOnGiveExtraBall(bool teleportBrickPool)
        {
            isInputPosXStarted = false;
            isInputPosXEnded = false;
            isPadInputActive = false;
            winCondition = false;
            loseCondition = false;
            timeRunOut = false;
            deathlineReached = false;

            brickPool.TimePressureOFF();

            if (teleportBrickPool)
                brickPool.TeleportBrickPoolPosition(new Vector2(0f, 0f));
        }

        /// <summary>
        /// Zeroes x and y of the camera's local position and keeps z.
        /// </summary>
        private void ResetMatchCameraPosition()
        {
            Vector3 cameraLocalPosition = GameCamera.transform.localPosition;
            cameraLocalPosition.x = 0;
            cameraLocalPosition.y = 0;
            GameCamera.transform.localPosition = cameraLocalPosition;
        }

        /// <summary>
        /// The reached look is a thicker line (y scale 0.3, against 0.2 in ResetDeathLineColor) and
        /// the reached color on the material's _LaserColor property.
        /// </summary>
        public void SetDeathLineReachedColor()
        {
            Vector3 localScale = deathLineRenderer.transform.localScale;
            localScale.y = 0.3f;
            deathLineRenderer.transform.localScale = localScale;
            deathLineRenderer.material.SetColor(deathLineColor_propId, deathLineReachedColor);
        }
        public void ResetDeathLineColor()
        {
            Vector3 localScale = deathLineRenderer.transform.localScale;
            localScale.y = 0.2f;
            deathLineRenderer.transform.localScale = localScale;
            deathLineRenderer.material.SetColor(deathLineColor_propId, deathLineNormalColor);
        }

        /// <summary>
        /// Changes the starting direction line on level start based on position of the line fetched from the "angleOfStartingDirection" - the angle is calculated in accord to starting position on the pad and the changes in time
        /// </summary>
        private void SetStartingDirection()
        {
            // Swings the aim back and forth. The angle moves by angleShiftPerSecond times scaled
            // delta, and at each end it mirrors the overshoot back inside and reverses the speed
            // sign. With a minimum of 30, an angle of 148 and a step of 4.1, the result 152.1
            // overshoots 150 by 2.1 and becomes 147.9.
            startingDirectionFromPad.x = startingDirectionFromPad.y = 0f;
            float angle = angleShiftPerSecond * Time.deltaTime;

            if (angle != 0f)
            {
                angleOfStartingDirection += angle;
                if (angleOfStartingDirection < minAngleOfStartingDirection)
                {
                    angleOfStartingDirection = minAngleOfStartingDirection + (minAngleOfStartingDirection - angleOfStartingDirection);
                    Mathf.Clamp(angleOfStartingDirection, minAngleOfStartingDirection, 180f - minAngleOfStartingDirection);
                    angleShiftPerSecond *= -1f;
                }
                else if (angleOfStartingDirection > 180f - minAngleOfStartingDirection)
                {
                    angleOfStartingDirection = 180f - minAngleOfStartingDirection - (angleOfStartingDirection - (180f - minAngleOfStartingDirection));
                    Mathf.Clamp(angleOfStartingDirection, minAngleOfStartingDirection, 180f - minAngleOfStartingDirection);
                    angleShiftPerSecond *= -1f;
                }

                // Unit vector from the angle: y is the sine and x is sqrt(1 - y²), made negative
                // past 90 degrees. For example, 147.9 gives about (-0.847, 0.531).
                startingDirectionFromPad.y = Mathf.Sin(angleOfStartingDirection * Mathf.Deg2Rad);
                startingDirectionFromPad.x = Mathf.Sqrt(1f - (startingDirectionFromPad.y * startingDirectionFromPad.y));
                if (angleOfStartingDirection > 90f)
                    startingDirectionFromPad.x *= -1f;

                Pad.Instance.UpdateStartingDirection(startingDirectionFromPad, ballOnPad.Radius);
            }
        }

        /// <summary>
        /// Called at launch while ballOnPad still refers to the ball. FireBall, WreckingBall and
        /// ElectricBall are applied to that ball, and ShootingPad pulls and activates a power-up.
        /// Stock is decremented and reported only when consumeBooster is set and the count is above
        /// 0; ElectricBall changes no stock here. consumeBooster is always cleared.
        /// </summary>
        private void ActivateBooster()
        {
            if (boosterActive)
            {
                if (consumeBooster)
                {
                    this.latestBoosterUsed = boosterOnPad;
                }

                if (boosterOnPad == PowerUpType.FireBall)
                {
                    PowerUpPool.Instance.ActivateCollectedPowerUp(ballOnPad);
                    boosterActive = false;

                    if (consumeBooster && PlayerManager.Instance.CurrentPlayer.BoosterFireBall > 0)
                    {
                        PlayerManager.Instance.CurrentPlayer.BoosterFireBall--;
                        StatsManager.Instance.ReportStartedLevelWithFireball();
                    }
                }
                else if (boosterOnPad == PowerUpType.WreckingBall)
                {
                    PowerUpPool.Instance.ActivateCollectedPowerUp(ballOnPad);
                    boosterActive = false;

                    if (consumeBooster && PlayerManager.Instance.CurrentPlayer.BoosterWreckingBall > 0)
                    {
                        PlayerManager.Instance.CurrentPlayer.BoosterWreckingBall--;
                        StatsManager.Instance.ReportStartedLevelWithWreckingball();
                    }
                }
                else if (boosterOnPad == PowerUpType.ElectricBall)
                {
                    PowerUpPool.Instance.ActivateCollectedPowerUp(ballOnPad);
                    boosterActive = false;
                }
                else if (boosterOnPad == PowerUpType.ShootingPad)
                {
                    PowerUpPool.Instance.Pull(PowerUpType.ShootingPad, Vector2.zero, -1).PowerUp_Activate();
                    boosterActive = false;

                    if (consumeBooster && PlayerManager.Instance.CurrentPlayer.BoosterShootingPad > 0)
                    {
                        PlayerManager.Instance.CurrentPlayer.BoosterShootingPad--;
                        StatsManager.Instance.ReportStartedLevelWithGun();
                    }
                }
            }
            consumeBooster = false;
        }

        /// <summary>
        /// Three phases by questPanelTimer in scaled seconds. The panel slides in from the starting
        /// y to the final y with the checkmark at scale 0, holds at the final y while the checkmark
        /// pops, then slides back along the reversed curve. After that the timer resets, one
        /// pending quest is taken off and the next description is shown.
        /// </summary>
        private void UpdateQuestCompletePanel()
        {
            if (questPanelTimer < questPanelSlidingDuration)
            {
                scoreProgressBar.OnQuestCompleted_Start();

                // y = start - curve × (start - final). With a start of 300 and a final of 100, a
                // curve value of 0.5 gives 200.
                questPanel.anchoredPosition = new Vector2(questPanel.anchoredPosition.x, questPanelStartingPosY - (questPanelIntro_curve.Evaluate(questPanelTimer / questPanelSlidingDuration) * questPanelHeightDiff));
                questPanelTimer += Time.deltaTime;

                float popProgress = 0f;
                questPanelCheckmark.transform.localScale = Vector3.one * popProgress;
            }
            else if (questPanelTimer < questPanelSlidingDuration + questPanelShownDuration)
            {
                if (questPanelTimer < questPanelSlidingDuration + questPanelCheckmarkPopDuration)
                {
                    // Pop progress runs from 0 to 1 over the first 0.25 s of the hold; a timer of
                    // 0.625 evaluates the curve at 0.5.
                    float popProgress = questPanelCheckmarkPop.Evaluate((questPanelTimer - questPanelSlidingDuration) / questPanelCheckmarkPopDuration);
                    questPanelCheckmark.transform.localScale = Vector3.one * popProgress;
                }
                else
                {
                    questPanelCheckmark.transform.localScale = Vector3.one;
                }

                questPanel.anchoredPosition = new Vector2(questPanel.anchoredPosition.x, questPanelFinalPosY);
                questPanelTimer += Time.deltaTime;
            }
            else if (questPanelTimer < questPanelSlidingDuration * 2 + questPanelShownDuration)
            {
                // The curve input runs from 1 back to 0 over the slide-out, mirroring the
                // slide-in.
                questPanel.anchoredPosition = new Vector2(questPanel.anchoredPosition.x, questPanelStartingPosY - (questPanelIntro_curve.Evaluate(1 - ((questPanelTimer - questPanelSlidingDuration - questPanelShownDuration) / questPanelSlidingDuration)) * questPanelHeightDiff));
                questPanelTimer += Time.deltaTime;
            }
            else
            {
                questPanel.anchoredPosition = new Vector2(questPanel.anchoredPosition.x, questPanelStartingPosY);
                questPanelTimer = 0f;

                QuestManager.Instance.ShowCompleteQuestSign--;
                // The queue must hold an entry for each pending quest; RemoveAt(0) drops the one
                // just shown.
                questPanelDescriptionTexts.RemoveAt(0);
                if (QuestManager.Instance.ShowCompleteQuestSign > 0)
                {
                    txt_questPanelTextDescription.text = questPanelDescriptionTexts[0];
                }
                scoreProgressBar.OnQuestCompleted_End();
            }
        }

        public void SetQuestPanelDescriptionText(String questDescription)
        {
            txt_questPanelTextDescription.text = questDescription;
        }

        /// <summary>
        /// Reads touches into inputPosX and the started, ended and active flags. A frame flagged as
        /// UI interaction is skipped and the flag cleared. A touch over UI blocks the pad for that
        /// frame. A missing steering finger is replaced by the touch at index 0.
        /// </summary>
        private void HandleInput()
        {
            if (isTouchInteractingWithUi)
            {
                isTouchInteractingWithUi = false;
                return;
            }
            int touchCount = Input.touchCount;
            isPadInputActive = touchCount > 0;
            isInputPosXStarted = false;
            isInputPosXEnded = false;

            if (isPadInputActive)
            {
                Touch touch = Input.GetTouch(0);

                bool controllingFingerPresent = false;
                bool pointerOverUi = false;
                int controllingFingerIndex = 0;

                // Scans from the last touch down to index 0, so afterwards touch holds the touch
                // at index 0.
                for (int i = touchCount - 1; i >= 0; i--)
                {
                    touch = Input.GetTouch(i);

                    //ui check
                    pointerOverUi = pointerOverUi || EventSystem.current.IsPointerOverGameObject(touch.fingerId);

                    //control check
                    if (touch.fingerId == touchFingerIdControllingPad)
                    {
                        controllingFingerPresent = true;
                        controllingFingerIndex = i;
                    }
                }
                //UI icons are not blocking -> touching of the pad works
                //the controlling finger is not in place -> refresh with new finger; use the one touched the screen last

                if (pointerOverUi)
                    return;

                if (!controllingFingerPresent)
                {
                    // A new steering finger counts as a started touch and never an ended one, so
                    // it cannot launch a ball on its first frame.
                    touchFingerIdControllingPad = touch.fingerId;
                    inputPosX = touch.position.x;
                    isInputPosXStarted = true;
                    isInputPosXEnded = false;
                }
                else
                {
                    //the controlling finger is in place -> continue
                    touch = Input.GetTouch(controllingFingerIndex);
                    touchFingerIdControllingPad = touch.fingerId;

                    inputPosX = touch.position.x;
                    // An Ended phase on the steering finger sets isInputPosXEnded, which launches
                    // a ball waiting on the pad.
                    isInputPosXStarted = touch.phase == TouchPhase.Began;
                    isInputPosXEnded = touch.phase == TouchPhase.Ended;
                }
            }

            // The exit dialog also opens on the escape button, except during the intro story.
            // Frames that returned early above do not check it.
            if (!TutorialTip_MatchIntroStory.IsTutorialInProgress && GameManager.IsEscapeButtonPressed())
            {
                GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_ConfirmMatchExit);
            }
        }
    }
}
