/*
 * Shows a level-type intro. The description text slides sideways along positionCurve while a dark
 * overlay fades by opacityCurve, and fly-in and fly-out sounds fire at set points of normalized
 * time. ResetAndRunAnimation sets the text, font and start position and calls Show. The owner then
 * drives UpdateAnimationStep each frame; after a wait of a few calls, the animation runs to
 * normalized time 1 and hides itself. SkipIntro can shorten the run by jumping time forward, and
 * Hide passes control to the optional pad-controls tutorial tip.
 */
using Titan.Audio;
using Titan.DialogStates;
using Titan.Localization;
using Titan.Managers;
using Titan.Match;
using Titan.Ui;
using UnityEngine;
using UnityEngine.UI;

public class LevelTypeIntroController : MonoBehaviour
{
    [SerializeField]
    private Text text = null;

    [SerializeField]
    private LocalizationFontType fontType;

    [SerializeField]
    private RectTransform rectTransform = null;

    [SerializeField]
    private Image darkOverlay = null;

    [SerializeField]
    private AnimationCurve opacityCurve = null;

    [SerializeField]
    private AnimationCurve positionCurve = null;

    [SerializeField]
    private AudioObject flyInSoundObject = null;
    [SerializeField]
    private AudioObject flyOutSoundObject = null;
    [SerializeField, Range(0.00f, 1.00f)]
    private float startFlyInSound;
    [SerializeField, Range(0.00f, 1.00f)]
    private float startFlyOutSound;

    [SerializeField]
    private GameObject timeLimitIcon = null;

    [SerializeField]
    private float animationDuration = 1.000f;

    /// <summary>
    /// A skip only takes effect once normalized time passes this value.
    /// </summary>
    [SerializeField, Range(0.00f, 1.00f)]
    private float skipIntroConditionNormalizedTime = 0.500f;
    /// <summary>
    /// The time the intro jumps to on a skip; it is also the point from which skip requests are
    /// refused.
    /// </summary>
    [SerializeField, Range(0.00f, 1.00f)]
    private float skipIntroJumpNormalizedTime = 0.500f;

    [SerializeField]
    private float positionMultiplier = 1.000f;

    private bool flyInSoundNotYetPlayed;
    private bool flyOutSoundNotYetPlayed;

    private float normalizedTime;
    private bool isAnimating;
    private int darkOverlayOpacityId;
    private float darkOverlayOpacityBase;

    private bool isInitialized;
    private bool skipIntro;

    private int waitingFrames;
    /// <summary>
    /// Number of UpdateAnimationStep calls to wait after a reset before time starts moving.
    /// </summary>
    private const int WAITING_FRAMES = 5;

    private TutorialTip_PadControls tutorialTip_padControls;

    public bool IsAnimating => isAnimating;

    private void Initialize()
    {
        darkOverlayOpacityId = Shader.PropertyToID("_Opacity");

        darkOverlay.material = Instantiate(darkOverlay.material);
        darkOverlayOpacityBase = darkOverlay.material.GetFloat(darkOverlayOpacityId);

        isInitialized = true;
    }

    public void Show()
    {
        if (!isInitialized)
        {
            Initialize();
        }

        // The time-limit icon is shown only for StarHunt levels.
        timeLimitIcon.SetActive(LevelManager.Instance.CurrentLevel.LevelType == LevelType.StarHunt);

        gameObject.SetActive(true);
        darkOverlay.gameObject.SetActive(true);
        darkOverlay.material.SetFloat(darkOverlayOpacityId, darkOverlayOpacityBase);

        skipIntro = false;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        darkOverlay.gameObject.SetActive(false);
        darkOverlay.material.SetFloat(darkOverlayOpacityId, darkOverlayOpacityBase);

        // The tip is the one passed to the last ResetAndRunAnimation; when it is null, nothing
        // follows the intro.
        if (tutorialTip_padControls != null)
        {
            tutorialTip_padControls.TryShow();
        }
    }

    public void ResetAndRunAnimation(string levelTypeDescription, TutorialTip_PadControls tutorialTip_padControls)
    {
        this.tutorialTip_padControls = tutorialTip_padControls;

        isAnimating = true;
        normalizedTime = 0;
        Vector3 textPosition = rectTransform.localPosition;
        textPosition.x = positionCurve.Evaluate(normalizedTime) * positionMultiplier;
        rectTransform.localPosition = textPosition;

        text.text = levelTypeDescription;
        text.font = LocalizationManager.Get(fontType);
        Show();

        flyInSoundNotYetPlayed = true;
        flyOutSoundNotYetPlayed = true;

        waitingFrames = WAITING_FRAMES;
    }

    /// <summary>
    /// Only records the request, which UpdateAnimationStep applies later. Requests made at or after
    /// the jump time are ignored.
    /// </summary>
    public void SkipIntro()
    {
        if (normalizedTime < skipIntroJumpNormalizedTime)
        {
            skipIntro = true;
        }
    }

    private void LateUpdate()
    {
        DialogState dialogState = GameManager.Instance.CurrentDialogState;
        // This runs after the frame's updates, so while this object is active the overlay is shown
        // only when no dialog is open, whatever Show set.
        darkOverlay.gameObject.SetActive(dialogState == null);
    }

    public void UpdateAnimationStep()
    {
        if (isAnimating)
        {
            if (waitingFrames == 0)
            {
                // Example: with a condition of 0.3 and a jump of 0.6, a skip requested at 0.1
                // waits until time passes 0.3 and then jumps to 0.6.
                if (skipIntro && normalizedTime > skipIntroConditionNormalizedTime)
                {
                    normalizedTime = skipIntroJumpNormalizedTime;
                    skipIntro = false;
                }

                Vector3 textPosition = rectTransform.localPosition;
                float xPos = positionCurve.Evaluate(normalizedTime);
                textPosition.x = xPos * positionMultiplier;
                rectTransform.localPosition = textPosition;

                darkOverlay.material.SetFloat(darkOverlayOpacityId, darkOverlayOpacityBase + (1 - darkOverlayOpacityBase) * opacityCurve.Evaluate(normalizedTime));

                if (normalizedTime == 1)
                {
                    isAnimating = false;
                    Hide();
                }
                else
                {
                    // The sound checks run after the advance, so a jump past both trigger points
                    // plays both sounds on the same call.
                    normalizedTime += Time.deltaTime / animationDuration;

                    if (normalizedTime > startFlyInSound && flyInSoundNotYetPlayed)
                    {
                        flyInSoundObject.Play();
                        flyInSoundNotYetPlayed = false;
                    }

                    // Fly-in needs time strictly past its point, while fly-out fires at or past
                    // its point; each sound plays once per reset.
                    if (normalizedTime >= startFlyOutSound && flyOutSoundNotYetPlayed)
                    {
                        flyOutSoundObject.Play();
                        flyOutSoundNotYetPlayed = false;
                    }

                    if (normalizedTime > 1)
                    {
                        normalizedTime = 1;
                    }
                }
            }
            else
            {
                waitingFrames--;
            }
        }
    }
}
