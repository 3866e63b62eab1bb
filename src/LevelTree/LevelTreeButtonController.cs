/*
 * Drives one level node in the level tree: the numbered button, its stars, the capsule color and
 * grayscale state, the lines to neighbouring nodes, a gem marker and a Facebook friend slot.
 * SetPositionAndId places the node and refreshes it from the current player's level data.
 * RefreshValues works out the locked state, the outgoing line color and the friend slot, and
 * SetInteractable applies the locked or unlocked look. The node for the next level to play
 * (MaxLevelCompleted + 1) gets a focus effect, and its one-time fill animation advances frame by
 * frame in Update. ConnectWithNeighbour draws the lines between nodes.
 */
using Facebook.Unity;
using Prime31;
using Titan.Audio;
using Titan.Levels;
using Titan.Managers;
using Titan.Ui;
using UnityEngine;

using UnityEngine.UI;

namespace Titan.LevelTree
{
    public class LevelTreeButtonController : MonoBehaviour
    {
        private int levelId;

        [SerializeField]
        private UiButton uiButton;

        [SerializeField]
        private LevelTreeStarsController starsController;

        [SerializeField]
        private AudioObject levelUnlockedAudioObject;

        [SerializeField]
        private Color activeColor;
        [SerializeField]
        private Color inactiveColor;
        [SerializeField]
        private RawImage capsuleRawImage;
        private RectTransform rectTransform;

        public Transform connectionPoint;

        [SerializeField]
        private LineRenderer lineRendererIn;
        [SerializeField]
        private LineRenderer lineRendererOut;
        [SerializeField]
        private RawImage bottomGlow;

        [SerializeField]
        private Color activeLinesColor = Color.white;
        [SerializeField]
        private Color inActiveLinesColor = Color.gray;
        [Header("Focus Effect")]
        [SerializeField]
        private CanvasGroup focusEffectCanvasGroup;
        [SerializeField]
        private RawImage radialFlare;
        [SerializeField]
        private RawImage lensFlare;
        [SerializeField]
        private ParticleSystem focusIdlePS;
        [SerializeField]
        private ParticleSystem focusBurstPS;
        private int shaderId_Progress;
        [SerializeField]
        private float fillScaleCurveMultiplier = 1;
        [SerializeField]
        private float animationLength = 1;
        private bool isAnimationRunning;
        /// <summary>
        /// Runs from -1 to 1 while the fill animation plays; all three curves are sampled over that
        /// range.
        /// </summary>
        private float animationNormalizedTime;
        [SerializeField]
        private AnimationCurve fillAC;
        [SerializeField]
        private AnimationCurve fillAC2;
        [SerializeField]
        private AnimationCurve fillScaleCurve;
        /// <summary>
        /// Scale captured in Awake; OnDisable restores it, so a scale change made by Update does
        /// not persist.
        /// </summary>
        private Vector3 baseScale;

        [Header("Gem Indicator")]
        [SerializeField]
        private GameObject gemOnLevelIndicator;

        [Header("Facebook friends slot")]
        [SerializeField]
        private LevelTreeFBFriendSlot levelTreeFBFriendSlot;
        [SerializeField]
        private UiButton btn_levelTreeFBFriendSlotYou;
        [SerializeField]
        private UiButton btn_levelTreeFBFriendSlot;

        public int LevelId
        {
            get
            {
                return levelId;
            }

            set
            {
                levelId = value;
            }
        }

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            // Each node gets its own material copy, because the grayscale keyword and the
            // _Progress value are set per node.
            capsuleRawImage.material = Instantiate(capsuleRawImage.material);
            shaderId_Progress = Shader.PropertyToID("_Progress");
            baseScale = rectTransform.localScale;
        }

        void Start()
        {
            uiButton.BindEvent(UiButtonEventType.OnPointerClick, this);
            btn_levelTreeFBFriendSlot.BindEvent(UiButtonEventType.OnPointerClick, levelTreeFBFriendSlot);
            btn_levelTreeFBFriendSlotYou.BindEvent(UiButtonEventType.OnPointerClick, levelTreeFBFriendSlot);
            RefreshValues();
        }

        void OnDisable()
        {
            rectTransform.localScale = baseScale;
        }

        public void RefreshValues()
        {
            uiButton.Text.text = levelId.ToString();

            Player player = PlayerManager.Instance.CurrentPlayer;
            LevelData levelData = player.GetLevelData(levelId);
            // A node is interactable exactly when its level is unlocked; the star display is told
            // whether the level is locked.
            bool interactable = !levelData.locked;
            starsController.SetStars(levelData.starsCount, !interactable);

            SetInteractable(interactable);

            bool isNextLevelUnlocked = false;
            // The last level has no next level, so its outgoing line keeps the inactive color. For
            // example, with 100 levels, node 100 checks 101 > 100 and skips.
            if (levelId + 1 <= LevelManager.Instance.NumberOfLevels)
            {
                isNextLevelUnlocked = !player.GetLevelData(levelId + 1).locked;
            }

            if (isNextLevelUnlocked)
            {
                lineRendererOut.startColor = activeLinesColor;
                lineRendererOut.endColor = activeLinesColor;
            }
            else
            {
                lineRendererOut.startColor = inActiveLinesColor;
                lineRendererOut.endColor = inActiveLinesColor;
            }

            // Shown while gems remain uncollected, for example gemCount 3 with 1 collected shows
            // the marker.
            gemOnLevelIndicator.SetActive(levelData.gemCount - levelData.gemBricksCollected.Count > 0);

            // When logged in, the next level to play shows the current user. Other levels show a
            // friend if GetFacebookFriend finds one for this id, and otherwise hide the slot. When
            // logged out, the slot is always hidden.
            if (FB.IsLoggedIn)
            {
                if (levelId == PlayerManager.Instance.CurrentPlayer.MaxLevelCompleted + 1)
                {
                    levelTreeFBFriendSlot.TryShowFriendSlot(FacebookManager.Instance.CurrentUser);
                }
                else
                {
                    FacebookUser fbFriend = levelTreeFBFriendSlot.GetFacebookFriend(this.levelId);

                    if (fbFriend != null)
                    {
                        levelTreeFBFriendSlot.TryShowFriendSlot(fbFriend);
                    }
                    else
                    {
                        levelTreeFBFriendSlot.HideSlot();
                    }
                }
            }
            else
            {
                levelTreeFBFriendSlot.HideSlot();
            }

        }

        /// <summary>
        /// Unlocked nodes are tinted with the representative color of their brick scheme, with
        /// grayscale off, the glow on and the incoming line active. Locked nodes use the inactive
        /// color, grayscale, no glow and an inactive incoming line, and any running animation and
        /// focus effect are stopped.
        /// </summary>
        private void SetInteractable(bool interactable)
        {
            uiButton.interactable = interactable;
            if (interactable)
            {
                Player player = PlayerManager.Instance.CurrentPlayer;
                LevelData levelData = player.GetLevelData(levelId);
                Color mainColor = player.BrickThemePrefab.BrickColorSchemes[levelData.brickColorSchemeIndex].GetRepresentativeColor();
                capsuleRawImage.color = mainColor;

                if (capsuleRawImage.material.IsKeywordEnabled("GRAYSCALE"))
                {
                    capsuleRawImage.material.DisableKeyword("GRAYSCALE");
                }

                uiButton.interactable = true;

                bottomGlow.enabled = true;
                bottomGlow.color = mainColor;

                lineRendererIn.startColor = activeLinesColor;
                lineRendererIn.endColor = activeLinesColor;

                int currentLevelNumber = PlayerManager.Instance.CurrentPlayer.MaxLevelCompleted + 1;
                // Only the next level to play gets the focus effect and a fill-animation attempt.
                // Other unlocked nodes are shown fully filled (progress 1) without focus.
                if (currentLevelNumber == levelId)
                {
                    // Stops the burst so that Update can play it again when the animation passes
                    // its midpoint.
                    focusBurstPS.Stop();
                    StartFillAnimation();

                    focusEffectCanvasGroup.gameObject.SetActive(true);
                    radialFlare.color = mainColor;
                    lensFlare.color = mainColor;
                    ParticleSystem.MainModule psMain = focusIdlePS.main;
                    psMain.startColor = mainColor;
                    psMain = focusBurstPS.main;
                    psMain.startColor = mainColor;
                }
                else
                {
                    capsuleRawImage.material.SetFloat(shaderId_Progress, 1f);
                    focusEffectCanvasGroup.gameObject.SetActive(false);
                    isAnimationRunning = false;
                    capsuleRawImage.material.SetFloat(shaderId_Progress, 1f);
                }
            }
            else
            {
                capsuleRawImage.color = inactiveColor;
                if (!capsuleRawImage.material.IsKeywordEnabled("GRAYSCALE"))
                {
                    capsuleRawImage.material.EnableKeyword("GRAYSCALE");
                }

                uiButton.interactable = false;

                bottomGlow.enabled = false;

                lineRendererIn.startColor = inActiveLinesColor;
                lineRendererIn.endColor = inActiveLinesColor;

                isAnimationRunning = false;
                focusEffectCanvasGroup.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Starts the fill only if the player's latest animated level id is below this one and
        /// neither the booster-unlocked nor the rate-this-app dialog is open. Recording the id on
        /// the player means each level animates at most once for that player.
        /// </summary>
        private void StartFillAnimation()
        {
            GameManager gameManager = GameManager.Instance;
            bool isDialogActive = (gameManager.IsDialogActive &&
                (gameManager.CurrentDialogState.thisDialogStateEnum == DialogStateEnum.DialogState_BoosterUnlocked ||
                 gameManager.CurrentDialogState.thisDialogStateEnum == DialogStateEnum.DialogState_RateThisApp)
                );

            if ((PlayerManager.Instance.CurrentPlayer.LatestLevelIdWithFocusAnimationPlayed < levelId) && !isDialogActive)
            {
                isAnimationRunning = true;
                animationNormalizedTime = - 1;
                PlayerManager.Instance.CurrentPlayer.LatestLevelIdWithFocusAnimationPlayed = levelId;
            }
        }

        void Update()
        {
            if (isAnimationRunning)
            {
                // Each frame samples three curves at the current time: capsule fill progress,
                // focus alpha (also used as the focus scale), and a scale offset multiplied by
                // fillScaleCurveMultiplier.
                float progress = fillAC.Evaluate(animationNormalizedTime);
                float alpha = fillAC2.Evaluate(animationNormalizedTime);
                float scaleChange = fillScaleCurve.Evaluate(animationNormalizedTime) * fillScaleCurveMultiplier;

                rectTransform.localScale = baseScale + new Vector3(scaleChange, scaleChange, scaleChange);
                capsuleRawImage.material.SetFloat(shaderId_Progress, progress);
                focusEffectCanvasGroup.alpha = alpha;
                focusEffectCanvasGroup.transform.localScale = Vector3.one * alpha;

                // After the midpoint, the burst particles and unlock sound start whenever the
                // burst is not already playing.
                if ((animationNormalizedTime > 0.5f) && !focusBurstPS.isPlaying)
                {
                    focusBurstPS.Play();
                    levelUnlockedAudioObject.Play();
                }

                // Time is clamped to 1 below, so this exact check ends the animation. With
                // animationLength 1, going from -1 to 1 takes 2 seconds.
                if (animationNormalizedTime == 1)
                {
                    isAnimationRunning = false;
                    return;
                }
                else
                {
                    animationNormalizedTime += Time.deltaTime / animationLength;
                    animationNormalizedTime = Mathf.Min(animationNormalizedTime, 1f);
                }
            }

            // While visible, the radial flare rotates 4 degrees per second and pulses its scale
            // between 0.85 and 1.15.
            if (radialFlare.gameObject.activeInHierarchy)
            {
                RectTransform radialflareTransform = radialFlare.rectTransform;
                radialflareTransform.rotation *= Quaternion.Euler(0, 0, 4 * Time.deltaTime);
                radialFlare.rectTransform.localScale = Vector3.one * (1 + Mathf.Sin(Time.time) * 0.15f);
            }
        }

        /// <summary>
        /// For a lower neighbour, draws the incoming line, colored by this node's interactable
        /// state. It runs vertically at this node's x, from the neighbour's y plus half the line
        /// width up to this node's point. Otherwise, draws the outgoing line, colored by the
        /// neighbour's interactable state. It runs horizontally at this node's y, starting at the
        /// neighbour's x pushed half a line width away from this node. Both lines use z = 0.05.
        /// </summary>
        public void ConnectWithNeighbour(LevelTreeButtonController neighbour, bool isNeighbourLower)
        {
            if (isNeighbourLower)
            {
                lineRendererIn.enabled = true;

                if (uiButton.interactable)
                {
                    lineRendererIn.startColor = activeLinesColor;
                    lineRendererIn.endColor = activeLinesColor;
                }
                else
                {
                    lineRendererIn.startColor = inActiveLinesColor;
                    lineRendererIn.endColor = inActiveLinesColor;
                }
                Vector3 endPosition = connectionPoint.position;
                endPosition.z = 0.05f;
                Vector3 startPosition = endPosition;
                startPosition.y = neighbour.connectionPoint.position.y + lineRendererIn.widthMultiplier * 0.5f;
                lineRendererIn.SetPosition(0, startPosition);
                lineRendererIn.SetPosition(1, endPosition);
            }
            else
            {
                lineRendererOut.enabled = true;

                if (neighbour.uiButton.interactable)
                {
                    lineRendererOut.startColor = activeLinesColor;
                    lineRendererOut.endColor = activeLinesColor;
                }
                else
                {
                    lineRendererOut.startColor = inActiveLinesColor;
                    lineRendererOut.endColor = inActiveLinesColor;
                }
                Vector3 endPosition = connectionPoint.position;
                endPosition.z = 0.05f;
                Vector3 startPosition = endPosition;
                startPosition.x = neighbour.connectionPoint.position.x;

                if (connectionPoint.position.x > neighbour.connectionPoint.position.x)
                {
                    startPosition.x -= lineRendererOut.widthMultiplier * 0.5f;
                }
                else
                {
                    startPosition.x += lineRendererOut.widthMultiplier * 0.5f;
                }
                lineRendererOut.SetPosition(0, startPosition);
                lineRendererOut.SetPosition(1, endPosition);
            }
        }

        /// <summary>
        /// Hides both lines; ConnectWithNeighbour enables them again.
        /// </summary>
        public void DisconnectFromNeighbors()
        {
            lineRendererIn.enabled = false;
            lineRendererOut.enabled = false;
        }

        /// <summary>
        /// Positions the node and its friend slot and stores the id, then refreshes so that the
        /// button text, level data and friend slot reflect the new id.
        /// </summary>
        public void SetPositionAndId(Vector2 position, RectTransform friendSlot, int levelId)
        {
            rectTransform.anchoredPosition = position;

            levelTreeFBFriendSlot.SetPosition(friendSlot);
            this.levelId = levelId;
            RefreshValues();
        }
    }
}
