/*
 * Drives the match score bar UI. Initialize reads the current level's star thresholds and limits,
 * clones the bar materials so shader values stay per instance, and places the star markers. Each
 * UpdateScoreProgress call then takes a level-tree path or a breakout path. Both paths turn the
 * score into a 0–1 fill through UpdateProgressBarFill, which also moves the end-caps and plays the
 * particle burst. In breakout mode, reaching a score threshold starts a two-phase powerup
 * animation in Update, first a fill and then a shine, which ends by pulling a fire ball from the
 * pool. Initialize must run before any update, because it sets the materials, the level and the
 * tracker.
 */
using UnityEngine;
using UnityEngine.UI;
using Titan.Managers;
namespace Titan.Match
{
    public class ScoreProgressBar : MonoBehaviour
    {
        /// <summary>
        /// Time-left value at or below which the star-hunt time bar switches to its critical image
        /// and empty sprite.
        /// </summary>
        private const float CRITICAL_TIME_LEFT = 10f;
        [SerializeField]
        private float powerupFillDuration = 1.0f;
        [SerializeField]
        private Text scoreText = default;
        [SerializeField]
        private GameObject progressBarStarHuntRoot = default;
        [SerializeField]
        private Text timeTextStarHuntTime = default;
        /// <summary>
        /// Markers for the star thresholds. The non-breakout layout indexes up to 2 whatever
        /// maxStars is, so at least three entries are needed.
        /// </summary>
        [SerializeField]
        private RectTransform[] starThresholdPositions = default;
        [SerializeField]
        private RectTransform starsArea = default;
        /// <summary>
        /// Indexed 0 to 2 by ResetStarsImages and ScoreStarAchivedAnimationStep, so at least three
        /// entries are needed.
        /// </summary>
        [SerializeField]
        private StarAchivedAnimator[] starAchivedAnimators = default;
        [SerializeField]
        private Image progressBarTimeObject = default;
        [SerializeField]
        private Sprite progressBarTimeEmptySprite = default;
        [SerializeField]
        private Sprite progressBarTimeEmptyCriticalSprite = default;
        [SerializeField]
        private Image progressBarBase = default;
        [SerializeField]
        private Image progressBarShadow = default;
        [SerializeField]
        private Image progressBar = default;
        [SerializeField]
        private Image progressBarTime = default;
        [SerializeField]
        private Image progressBarTimeCritical = default;
        [Header("Progress Bar End-Cap")]
        [SerializeField]
        private Image progressBarEndCapFront = default;
        [SerializeField]
        private Image progressBarEndCapBack = default;
        [SerializeField]
        private RectTransform endCapArea = default;
        [Header("Progress Bar Particles")]
        [SerializeField]
        private ParticleSystem progressBarPS = default;
        /// <summary>
        /// Renderer of the cloned particle system and the cached sorting-layer ids it switches
        /// between in OnQuestCompleted_Start and OnQuestCompleted_End.
        /// </summary>
        private ParticleSystemRenderer progressBarPS_renderer;
        private int progressBarPS_renderer_sortingLayerID_Bricks;
        private int progressBarPS_renderer_sortingLayerID_SidePanels;
        
        [Header("PowerUp Drop")]
        [SerializeField]
        private Transform powerupDropLocation = default;
        [SerializeField]
        private Image powerupGlassBack = default;
        [SerializeField]
        private Image powerupSymbol = default;
        [SerializeField]
        private Image powerupGlass = default;
        [SerializeField]
        private RawImage powerupShine = default;
        [SerializeField]
        private Image powerupFillImage = default;
        [SerializeField]
        private Gradient powerupShineColorGradient = default;
        [SerializeField]
        private AnimationCurve powerupShineAlphaCurve = default;
        /// <summary>
        /// Per-instance copy of the powerup fill material and the id of its "_Progress" property,
        /// both set once in Initialize.
        /// </summary>
        private Material powerupFillMaterial;
        private int powerupFillProgressPropertyId;
        [Header("Fill Gradient")]
        [SerializeField]
        private Gradient fillSide;
        [SerializeField]
        private Gradient fillCenter;
        /// <summary>
        /// Last score written to scoreText. Updates compare against it and skip work when the score
        /// is unchanged. It starts at -1 so the first comparison differs from any real score.
        /// </summary>
        private long previousScoreAppliedToUi = -1;
        private LevelManager levelManager;
        private MatchStatTracker matchStatTracker;
        private int progressPropertyId;
        private int progressFillPropertyId;
        private int progressFill2PropertyId;
        private Material progressBarMaterial;
        private Material progressBarTimeMaterial;
        private Material progressBarTimeCriticalMaterial;
        private Material progressBarEndCapFrontMaterial;
        private Material progressBarEndCapBackMaterial;
        private Level level;
        private int maxStars;
        private float starsAreaWidth;
        
        private int[] scoreThresholds;
        private float[] timeThresholds;
        private int maxScore;
        private float maxTime;
        private float endCapAreaWidth;
        /// <summary>
        /// Breakout progress is measured inside the segment from lastBreakoutScoreThreshold to
        /// currentBreakoutScoreThreshold.
        /// </summary>
        private int lastBreakoutScoreThreshold;
        private int currentBreakoutScoreThreshold;
        /// <summary>
        /// The fill phase and the shine phase share powerupFillNormalizedTime, which is reset to 0
        /// between the phases.
        /// </summary>
        private bool isAnimatingPowerupFill;
        private float powerupFillNormalizedTime;
        private bool isAnimatingPowerupShine;
        /// <summary>
        /// Replaces the serialized particle reference with a clone, so the clone is what later gets
        /// moved and played. The layer ids are looked up once here.
        /// </summary>
        void Awake()
        {
            progressBarPS = GameObject.Instantiate(progressBarPS);
            progressBarPS_renderer = progressBarPS.GetComponent<ParticleSystemRenderer>();

            progressBarPS_renderer_sortingLayerID_Bricks = SortingLayer.NameToID("Bricks");
            progressBarPS_renderer_sortingLayerID_SidePanels = SortingLayer.NameToID("SidePanels");
        }
        
        /// <summary>
        /// Caches level data for the layout and fill maths, prepares the materials and resets the
        /// bar. It is safe to call again, because the cloning steps are guarded.
        /// </summary>
        public void Initialize()
        {
            levelManager = LevelManager.Instance;
            level = levelManager.CurrentLevel;
            maxStars = level.MaxStars;
            starsAreaWidth = starsArea.sizeDelta.x;
            scoreThresholds = level.StarScoreThresholds;
            timeThresholds = level.StarTimeThresholds;
            maxScore = level.MaxStarScore;

            maxTime = level.MaxStarTime;
            endCapAreaWidth = endCapArea.sizeDelta.x;

            // Materials are cloned only on the first call. Setting floats and colours on a shared
            // material asset would change every image that uses it.
            if (progressBarMaterial == null)
            {
                progressBarMaterial = Instantiate(progressBar.material);
                progressBar.material = progressBarMaterial;

                progressBarTimeMaterial = Instantiate(progressBarTime.material);
                progressBarTime.material = progressBarTimeMaterial;

                progressBarTimeCriticalMaterial = Instantiate(progressBarTimeCritical.material);
                progressBarTimeCritical.material = progressBarTimeCriticalMaterial;

                progressBarEndCapFrontMaterial = Instantiate(progressBarEndCapFront.material);
                progressBarEndCapFront.material = progressBarEndCapFrontMaterial;

                progressBarEndCapBackMaterial = Instantiate(progressBarEndCapBack.material);
                progressBarEndCapBack.material = progressBarEndCapBackMaterial;
            }

            // The end-caps start hidden at zero scale on the left edge until the first positive
            // progress.
            progressBarEndCapFront.rectTransform.localScale = Vector3.zero;
            progressBarEndCapBack.rectTransform.localScale = Vector3.zero;

            progressBarEndCapFront.rectTransform.anchoredPosition = Vector3.zero;
            progressBarEndCapBack.rectTransform.anchoredPosition = Vector3.zero;

            matchStatTracker = levelManager.MatchStatTracker;
            // The tracker is reset before TimeLeft is read, so the time text shows the starting
            // time.
            matchStatTracker.Reset();

            float timeLeft = matchStatTracker.TimeLeft;
            string timeLeftString = Utility.GetTimeString(timeLeft);
            timeTextStarHuntTime.text = timeLeftString;

            progressPropertyId = Shader.PropertyToID("_Progress");
            // -1 is the value this code writes for an empty bar, matching UpdateProgressBarFill
            // when progress is zero or less.
            progressBarMaterial.SetFloat(progressPropertyId, -1f);
            progressFillPropertyId = Shader.PropertyToID("_ProgressColor");
            progressFill2PropertyId = Shader.PropertyToID("_ProgressColor2");

            // Colours start at the gradient's start. The front cap uses the centre colour for both
            // slots, and the back cap uses side and centre like the bar itself.
            Color side = fillSide.Evaluate(0f);
            Color center = fillCenter.Evaluate(0f);
            progressBarMaterial.SetColor(progressFillPropertyId, side);
            progressBarMaterial.SetColor(progressFill2PropertyId, center);

            progressBarEndCapFrontMaterial.SetColor(progressFillPropertyId, center);
            progressBarEndCapFrontMaterial.SetColor(progressFill2PropertyId, center);

            progressBarEndCapBackMaterial.SetColor(progressFillPropertyId, side);
            progressBarEndCapBackMaterial.SetColor(progressFill2PropertyId, center);
            
            // Breakout gets a red base, a shadow with its red channel at 1, and the powerup
            // widgets shown. The shine stays transparent until its phase starts.
            if (levelManager.IsBreakoutMode)
            {
                progressBarBase.color = Color.red;
                var progressBarShadowColor = progressBarShadow.color;
                progressBarShadowColor.r = 1;
                progressBarShadow.color = progressBarShadowColor;

                powerupSymbol.gameObject.SetActive(true);
                powerupGlassBack.gameObject.SetActive(true);
                powerupGlass.gameObject.SetActive(true);
                powerupShine.gameObject.SetActive(true);
                powerupFillImage.gameObject.SetActive(true);
                powerupShine.color = Color.clear;
            }
            else
            {
                progressBarBase.color = Color.black;
                var progressBarShadowColor = progressBarShadow.color;
                progressBarShadowColor.r = 0;
                progressBarShadow.color = progressBarShadowColor;

                powerupSymbol.gameObject.SetActive(false);
                powerupGlassBack.gameObject.SetActive(false);
                powerupGlass.gameObject.SetActive(false);
                powerupShine.gameObject.SetActive(false);
                powerupFillImage.gameObject.SetActive(false);
            }

            // Both calls depend on level and matchStatTracker set above. SetStarsUiPositions also
            // resets the breakout threshold sequence.
            ResetStarsImages();
            SetStarsUiPositions();

            isAnimatingPowerupShine = false;
            isAnimatingPowerupFill = false;
            powerupFillNormalizedTime = 0f;

            // The property id is cached inside this guard, and the field keeps it across later
            // calls.
            if (powerupFillMaterial == null)
            {
                powerupFillMaterial = Instantiate(powerupFillImage.material);
                powerupFillImage.material = powerupFillMaterial;
                powerupFillProgressPropertyId = Shader.PropertyToID("_Progress");
            }

            powerupFillMaterial.SetFloat(powerupFillProgressPropertyId, 0f);
        }

        /// <summary>
        /// Puts the bar into its start state for the level type. With keepScore true, a
        /// non-time-limit level keeps its score text and fill. Time-limit levels show a full bar
        /// with the score hidden. Star-hunt levels also show a full time bar and the current time.
        /// </summary>
        public void ResetStarsImages(bool keepScore=false)
        {
            float timeLeft = matchStatTracker.TimeLeft;
            string timeLeftString = Utility.GetTimeString(timeLeft);

            progressBar.gameObject.SetActive(true);
            progressBarTimeCritical.gameObject.SetActive(false);
            progressBarTimeObject.sprite = progressBarTimeEmptySprite;

            if (level.LevelType != LevelType.TimeLimit)
            {
                if (!keepScore)
                {
                    scoreText.text = "0";
                    previousScoreAppliedToUi = 0;
                    progressBarMaterial.SetFloat(progressPropertyId, -1f);
                    scoreText.gameObject.SetActive(true);
                }
            }
            else
            {
                progressBarMaterial.SetFloat(progressPropertyId, 1f);
                scoreText.gameObject.SetActive(false);
                progressBarTime.gameObject.SetActive(true);
            }

            if (level.LevelType == LevelType.StarHunt)
            {
                progressBarStarHuntRoot.SetActive(true);
                timeTextStarHuntTime.gameObject.SetActive(true);
                
                progressBarTimeMaterial.SetFloat(progressPropertyId, 1f);

                timeTextStarHuntTime.text = timeLeftString;
                progressBarTime.gameObject.SetActive(true);
            }
            else
            {
                progressBarStarHuntRoot.SetActive(false);
                timeTextStarHuntTime.gameObject.SetActive(false);
            }

            // Exactly three animators are reset, matching the three star slots.
            for (int i = 0; i < 3; i++)
            {
                starAchivedAnimators[i].Initialize();
            }
        }

        /// <summary>
        /// Reads the mode from LevelManager.Instance rather than the cached levelManager.
        /// </summary>
        public void UpdateScoreProgress()
        {
            if (LevelManager.Instance.IsBreakoutMode)
            {
                UpdateScoreProgress_Breakout();
            }
            else
            {
                UpdateScoreProgress_LevelTree();
            }
        }

        /// <summary>
        /// Writes the clamped progress to the bar, moves the end-caps and plays particles.
        /// fillChanged holds only for raw progress in (0, 1], so 1.2 clamps to a full bar without a
        /// burst. A progress of 0 or less writes -1 for an empty bar.
        /// </summary>
        private void UpdateProgressBarFill(float progress)
        {
            bool fillChanged = progress <= 1f && progress > 0f;
            progress = Mathf.Clamp01(progress);

            if (progress > 0f)
            {
                progressBarMaterial.SetFloat(progressPropertyId, progress);

                // Only breakout recolours along the gradients. Level-tree bars keep the start
                // colours from Initialize.
                if (levelManager.IsBreakoutMode)
                {
                    Color side = fillSide.Evaluate(progress);
                    Color center = fillCenter.Evaluate(progress);

                    progressBarMaterial.SetColor(progressFillPropertyId, side);
                    progressBarMaterial.SetColor(progressFill2PropertyId, center);

                    progressBarEndCapFrontMaterial.SetColor(progressFillPropertyId, center);
                    progressBarEndCapFrontMaterial.SetColor(progressFill2PropertyId, center);

                    progressBarEndCapBackMaterial.SetColor(progressFillPropertyId, side);
                    progressBarEndCapBackMaterial.SetColor(progressFill2PropertyId, center);
                }
            }
            else
            {
                progressBarMaterial.SetFloat(progressPropertyId, -1f);
            }

            // The end-cap x is progress times the area width, so 0.25 with a width of 400 gives
            // 100. Zero progress moves the caps back to 0.
            Vector3 pos = progressBarEndCapFront.rectTransform.anchoredPosition;
            pos.x = progress * endCapAreaWidth;
            progressBarEndCapFront.rectTransform.anchoredPosition = pos;
            progressBarEndCapBack.rectTransform.anchoredPosition = pos;

            if (fillChanged)
            {
                // The particles are placed at the front cap's world position before playing.
                progressBarPS.transform.position = progressBarEndCapFront.rectTransform.position;
                progressBarPS.Play();
            }

            if (progress > 0f)
            {
                // The cap width is |cos(πp)|^0.7. At p=0.25 that is 0.707^0.7 ≈ 0.78, at p=0.5 it
                // is 0, and at p=1 it is 1. The front cap shows below half and the back cap from
                // half on.
                var prog = Mathf.Pow(Mathf.Abs(Mathf.Cos(progress * Mathf.PI)), 0.7f);
                if (progress < 0.5f)
                {
                    progressBarEndCapFront.rectTransform.localScale = new Vector3(prog, 1f, 1f);
                    progressBarEndCapBack.rectTransform.localScale = Vector3.zero;
                }
                else
                {
                    progressBarEndCapFront.rectTransform.localScale = Vector3.zero;
                    progressBarEndCapBack.rectTransform.localScale = new Vector3(prog, 1f, 1f);
                }
            }
            else
            {
                // At zero progress the caps are hidden only in breakout. Level-tree bars leave the
                // cap scale unchanged.
                if (levelManager.IsBreakoutMode)
                {
                    progressBarEndCapFront.rectTransform.localScale = Vector3.zero;
                    progressBarEndCapBack.rectTransform.localScale = Vector3.zero;
                }
            }
        }

        /// <summary>
        /// The time string is built only for TimeLimit and StarHunt, the only types that use it.
        /// </summary>
        void UpdateScoreProgress_LevelTree()
        {
            long newScore = matchStatTracker.Score;
            Level currentLevel = levelManager.CurrentLevel;

            float timeLeft = matchStatTracker.TimeLeft;
            string timeLeftString = null;
            if (currentLevel.LevelType == LevelType.TimeLimit || currentLevel.LevelType == LevelType.StarHunt)
            {
                timeLeftString = Utility.GetTimeString(timeLeft);
            }

            // The score bar is skipped for TimeLimit and when the score is unchanged. Only a
            // positive score moves the fill: 1500 with a MaxStarScore of 3000 gives 0.5.
            if (currentLevel.LevelType != LevelType.TimeLimit && previousScoreAppliedToUi != newScore)
            {
                scoreText.text = newScore.ToString();
                previousScoreAppliedToUi = newScore;

                if (newScore > 0)
                {
                    float newProgress = (float)newScore / (float)levelManager.CurrentLevel.MaxStarScore;
                    UpdateProgressBarFill(newProgress);
                }
            }

            if (currentLevel.LevelType == LevelType.StarHunt)
            {
                // The fraction is time left over MaxStarTime, so 45 of 90 gives 0.5. It is written
                // to both time materials so that switching to critical keeps the same length.
                var newTimeProgress = timeLeft / currentLevel.MaxStarTime;
                progressBarTimeMaterial.SetFloat(progressPropertyId, newTimeProgress);
                progressBarTimeCriticalMaterial.SetFloat(progressPropertyId, newTimeProgress);

                // The critical sprite is set here but not restored. ResetStarsImages puts back the
                // normal one.
                bool isCritical = timeLeft <= CRITICAL_TIME_LEFT;
                progressBarTime.gameObject.SetActive(!isCritical);
                progressBarTimeCritical.gameObject.SetActive(isCritical);
                if (isCritical)
                {
                    progressBarTimeObject.sprite = progressBarTimeEmptyCriticalSprite;
                }

                // The text is rewritten only when the tracker reports that the time changed.
                if (matchStatTracker.TimeLeftChanged)
                {
                    timeTextStarHuntTime.text = timeLeftString;
                }
            }

            // Visibility runs before the animation step, so a star reached in this call starts
            // animating in the same call.
            UpdateStarsVisibility();

            if (currentLevel.LevelType != LevelType.TimeLimit)
            {
                ScoreStarAchivedAnimationStep();
            }
        }

        /// <summary>
        /// With last 0, current 1000 and a score of 250, the progress is 0.25. Reaching the
        /// threshold advances the segment before the fill is computed, so a score of 1000 with a
        /// next threshold of 2500 gives (1000-1000)/1500 = 0, an empty bar. Only one threshold
        /// advances per call, so jumping past two thresholds gives progress above 1, which shows a
        /// full bar with no burst.
        /// </summary>
        void UpdateScoreProgress_Breakout()
        {
            long newScore = matchStatTracker.Score;
            if (previousScoreAppliedToUi != newScore)
            {
                scoreText.text = newScore.ToString();
                previousScoreAppliedToUi = newScore;
                
                if (newScore > 0)
                {
                    if (newScore >= currentBreakoutScoreThreshold)
                    {
                        OnBreakoutScoreAchived();
                    }

                    int diff = currentBreakoutScoreThreshold - lastBreakoutScoreThreshold;
                    float newProgress = (float)(newScore - lastBreakoutScoreThreshold) / (float)diff;
                    UpdateProgressBarFill(newProgress);
                }
            }
        }

        /// <summary>
        /// The powerup starts before the thresholds shift. The old current threshold becomes the
        /// new segment start.
        /// </summary>
        void OnBreakoutScoreAchived()
        {
            StartPowerupFill();

            lastBreakoutScoreThreshold = currentBreakoutScoreThreshold;
            currentBreakoutScoreThreshold = BreakoutLevelCollection.Instance.GetNextScoreThreshold();
        }

        /// <summary>
        /// Starts the fill phase from 0 and cancels any shine that is running.
        /// </summary>
        void StartPowerupFill()
        {
            isAnimatingPowerupShine = false;
            isAnimatingPowerupFill = true;
            powerupFillNormalizedTime = 0f;
        }

        /// <summary>
        /// Runs the powerup sequence once per frame. Time is clamped to 1 so the exact 1f check is
        /// reached. The value at 1 is applied on one frame, and the phase switches on the next.
        /// </summary>
        void Update()
        {
            if (isAnimatingPowerupFill)
            {
                powerupFillMaterial.SetFloat(powerupFillProgressPropertyId, powerupFillNormalizedTime);
                if (powerupFillNormalizedTime == 1f)
                {
                    isAnimatingPowerupFill = false;
                    isAnimatingPowerupShine = true;
                    powerupFillNormalizedTime = 0f;
                }
                else
                {
                    powerupFillNormalizedTime += Time.deltaTime / powerupFillDuration;
                    if (powerupFillNormalizedTime > 1f)
                    {
                        powerupFillNormalizedTime = 1f;
                    }
                }
            }
            else if (isAnimatingPowerupShine)
            {
                // Shine colour comes from the gradient and alpha from the curve, both sampled at
                // the shared normalized time.
                Color color = powerupShineColorGradient.Evaluate(powerupFillNormalizedTime);
                color.a = powerupShineAlphaCurve.Evaluate(powerupFillNormalizedTime);
                powerupShine.color = color;

                if (powerupFillNormalizedTime == 1f)
                {
                    isAnimatingPowerupShine = false;
                    //stop power up animations
                    powerupFillMaterial.SetFloat(powerupFillProgressPropertyId, 0f);
                    // At the end of the shine the fill resets to 0 and a fire ball is pulled at
                    // the drop location.
                    PowerUpPool.Instance.Pull(PowerUp.PowerUpType.FireBall
                        , powerupDropLocation.position, -1);
                }
                else
                {
                    powerupFillNormalizedTime += Time.deltaTime / powerupFillDuration;
                    if (powerupFillNormalizedTime > 1f)
                    {
                        powerupFillNormalizedTime = 1f;
                    }
                }
                
            }
        }

        /// <summary>
        /// Breakout hides every marker and restarts the threshold sequence at 0. Other modes place
        /// each marker at threshold over maximum times the area width, so 2000 of 5000 on a width
        /// of 300 gives 120. TimeLimit levels use the time thresholds instead of the score
        /// thresholds.
        /// </summary>
        void SetStarsUiPositions()
        {
            if (LevelManager.Instance.IsBreakoutMode)
            {
                for (int i = starThresholdPositions.Length - 1; i >= 0; i--)
                {
                    starThresholdPositions[i].gameObject.SetActive(false);
                }
                
                BreakoutLevelCollection.Instance.ResetScoreThreshold();

                lastBreakoutScoreThreshold = 0;
                currentBreakoutScoreThreshold = BreakoutLevelCollection.Instance.GetNextScoreThreshold();
            }
            else
            {
                for (int i = 0; i < maxStars; i++)
                {
                    RectTransform star = starThresholdPositions[i];
                    star.gameObject.SetActive(true);
                    Vector3 pos = star.anchoredPosition;

                    float progress = 0f;
                    if (level.LevelType == LevelType.TimeLimit)
                    {
                        progress = timeThresholds[i] / maxTime;
                    }
                    else
                    {
                        progress = (float)scoreThresholds[i] / (float)maxScore;
                    }
                    pos.x = progress * starsAreaWidth;
                    star.anchoredPosition = pos;
                }

                // Slots from maxStars up to the third are hidden.
                for (int i = maxStars; i < 3; i++)
                {
                    starThresholdPositions[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Plays the animator of each active marker whose score threshold is met. Play ignores
        /// repeats, so calling it on every update starts each star once. TimeLimit levels never
        /// play stars here.
        /// </summary>
        void UpdateStarsVisibility()
        {
            float currentTime = matchStatTracker.TimeLeft;

            for (int i = 0; i < maxStars; i++)
            {
                if (starThresholdPositions[i].gameObject.activeSelf)
                {
                    if (level.LevelType != LevelType.TimeLimit && matchStatTracker.Score >= scoreThresholds[i])
                    {
                        starAchivedAnimators[i].Play();
                    }
                }
            }
        }

        /// <summary>
        /// All three animators are stepped. Those that are idle or finished do nothing.
        /// </summary>
        void ScoreStarAchivedAnimationStep()
        {
            for (int i = 0; i < 3; i++)
            {
                starAchivedAnimators[i].AnimationStep();
            }
        }
        
        /// <summary>
        /// Moves the particles between the Bricks and SidePanels sorting layers.
        /// </summary>
        public void OnQuestCompleted_Start()
        {
            progressBarPS_renderer.sortingLayerID = progressBarPS_renderer_sortingLayerID_Bricks;
        }

        public void OnQuestCompleted_End()
        {
            progressBarPS_renderer.sortingLayerID = progressBarPS_renderer_sortingLayerID_SidePanels;
        }
    }
}
