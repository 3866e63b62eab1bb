/*
 * Plays the level-completed banner over a darkened overlay and then opens the post-match dialog.
 * The match code calls ResetController, then Play with a delay, then UpdateAnimationStep each
 * frame. Banner scale and overlay opacity follow two curves over normalized time, and once
 * normalizedTimeDelayForAudio is passed the sound, particles and character celebration fire once
 * per reset. When time reaches 1, an end delay in seconds counts down before Hide and the dialog.
 * Show fills in the currency reward from the match stats and sets the localized banner sprite.
 */
using Titan.Audio;
using Titan.GameStates;
using Titan.Localization;
using Titan.Managers;
using UnityEngine;
using UnityEngine.UI;

public class LevelCompletedController : MonoBehaviour
{
    [SerializeField]
    private AudioObject levelCompletedAudioObject = null;

    [SerializeField]
    private Image levelCompleted = null;

    [SerializeField]
    private AnimationCurve scaleCurve = null;

    [SerializeField]
    private AnimationCurve opacityCurve = null;

    [SerializeField]
    private Image darkOverlay = null;

    [SerializeField]
    private GameObject levelCompletedParticlesRoot = null;

    [SerializeField]
    private GameObject levelCompletedRewardRoot = null;

    [SerializeField]
    private Text levelCompletedRewardText = null;

    /// <summary>
    /// This is the normalized time, 0 to 1 of animationDuration, at which the sound, particles and
    /// character animation start.
    /// </summary>
    [SerializeField]
    private float normalizedTimeDelayForAudio = 0.250f;
    [SerializeField]
    private float animationDuration = 1.000f;
    [SerializeField]
    private float scaleCurveMultiplier = 1.000f;
    /// <summary>
    /// Seconds the finished banner stays on screen.
    /// </summary>
    [SerializeField]
    private float endDelay = 0.500f;

    private bool levelCompletedAudioWasPlayed;
    private float normalizedTime;
    private bool isAnimating;
    private bool wasPlayed;

    private MatchLogicController matchLogicController;

    private int darkOverlayOpacityId;
    /// <summary>
    /// Opacity read from the overlay material at setup; the curves scale from this value up to 1.
    /// </summary>
    private float darkOverlayOpacityBase;

    private bool isInitialized;

    private bool isEndDelay;
    private float currentEndDelay;

    public bool IsAnimating => isAnimating;
    public bool WasPlayed => wasPlayed;

    private void Initialize()
    {
        darkOverlayOpacityId = Shader.PropertyToID("_Opacity");

        // The overlay material is copied so that writing _Opacity leaves the shared asset
        // unchanged.
        darkOverlay.material = Instantiate(darkOverlay.material);
        darkOverlayOpacityBase = darkOverlay.material.GetFloat(darkOverlayOpacityId);

        matchLogicController = (MatchLogicController)MatchGameState.Instance.LogicController;

        isInitialized = true;
    }

    /// <summary>
    /// Clears every run flag so that Play can start again; without this, wasPlayed blocks any
    /// further Play.
    /// </summary>
    public void ResetController()
    {
        if (!isInitialized)
        {
            Initialize();
        }

        levelCompletedAudioWasPlayed = false;
        wasPlayed = false;
        normalizedTime = 0;
        isAnimating = false;
        isEndDelay = false;
        Hide();
    }

    public void Show()
    {
        if (!isInitialized)
        {
            Initialize();
        }

        Titan.Match.MatchStatTracker matchStatTracker = Titan.Managers.LevelManager.Instance.MatchStatTracker;
        int numberOfStars = matchStatTracker.GetNumberOfStars();
        int currencyReward = matchStatTracker.GetPrimaryCurrencyReward(numberOfStars);

        // The reward row shows only for a nonzero reward; a reward of 25 reads "+ 25".
        levelCompletedRewardRoot.SetActive(currencyReward != 0);
        levelCompletedRewardText.text = "+ " + currencyReward;

        levelCompletedParticlesRoot.SetActive(false);

        gameObject.SetActive(true);
        darkOverlay.gameObject.SetActive(true);

        float scale = scaleCurve.Evaluate(0) * scaleCurveMultiplier;
        levelCompleted.rectTransform.localScale = new Vector3(scale, scale, scale);
        // Blends from the base opacity toward 1: with a base of 0.3 and a curve value of 0.5, the
        // opacity is 0.3 + 0.7 * 0.5 = 0.65.
        darkOverlay.material.SetFloat(darkOverlayOpacityId, darkOverlayOpacityBase + (1 - darkOverlayOpacityBase) * opacityCurve.Evaluate(0));

        levelCompleted.sprite = LocalizationManager.LocalizationImageContainer.LevelCompletedSprite;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        darkOverlay.gameObject.SetActive(false);
        // Returns the overlay to its base opacity so that a later Show starts from the same state.
        darkOverlay.material.SetFloat(darkOverlayOpacityId, darkOverlayOpacityBase);
        matchLogicController.PlayCharacterAnimation(MatchLogicController.CharacterControllerMatchAction.HideAllStates);
    }

    /// <summary>
    /// delay is in normalized units, so a delay of 0.5 with a 2 s duration waits 1 s while time
    /// climbs from -0.5 to 0. Calls made while the banner is running, or after a finished run, are
    /// ignored.
    /// </summary>
    public void Play(float delay)
    {
        if (!wasPlayed && !isAnimating)
        {
            isAnimating = true;
            normalizedTime = -delay;
            Show();
            // Forces normal speed whatever timeScale was before.
            Time.timeScale = 1;
        }
    }

    public void UpdateAnimationStep()
    {
        // The whole animation pauses while the match is still waiting for the win currency-collect
        // animation.
        if (isAnimating && !matchLogicController.WaitingForCurrencyCollectAnimationOnWin)
        {
            // During the negative delay phase, time advances but nothing is drawn.
            if (normalizedTime >= 0)
            {
                if (normalizedTime >= normalizedTimeDelayForAudio && !levelCompletedAudioWasPlayed)
                {
                    levelCompletedAudioObject.Play();
                    levelCompletedAudioWasPlayed = true;

                    levelCompletedParticlesRoot.SetActive(true);

                    matchLogicController.PlayCharacterAnimation(MatchLogicController.CharacterControllerMatchAction.LevelCompleted);
                }

                float scale = scaleCurve.Evaluate(normalizedTime) * scaleCurveMultiplier;
                levelCompleted.rectTransform.localScale = new Vector3(scale, scale, scale);
                darkOverlay.material.SetFloat(darkOverlayOpacityId, darkOverlayOpacityBase + (1 - darkOverlayOpacityBase) * opacityCurve.Evaluate(normalizedTime));
            }

            // The clamp below lets this exact test become true, so the final frame is drawn at 1
            // before the end delay begins.
            if (normalizedTime == 1)
            {
                isAnimating = false;
                isEndDelay = true;
                currentEndDelay = endDelay;
            }
            else
            {
                normalizedTime += Time.deltaTime / animationDuration;
                if (normalizedTime > 1)
                {
                    normalizedTime = 1;
                }
            }
        }
        else if (isEndDelay)
        {
            // The end delay counts seconds scaled by timeScale, not normalized time.
            currentEndDelay -= Time.deltaTime;
            if (currentEndDelay <= 0)
            {
                wasPlayed = true;
                Hide();
                GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_LevelTree_Postmatch);
            }
        }
    }
}
