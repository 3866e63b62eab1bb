/*
 * Drives an animated level label. One of the two ResetAndRunAnimation overloads puts a number or a
 * string into the Text and rewinds time to 0. The owner then calls UpdateAnimationStep once per
 * frame; each call moves the label's y position along positionCurve and feeds progress and alpha
 * to the text material. Show and Hide only toggle the GameObject and neither start nor stop the
 * animation.
 */
using UnityEngine;
using UnityEngine.UI;

public class BreakoutModeAnimatedLevelNumberController : MonoBehaviour
{
    [SerializeField]
    private float animationDuration = 1.000f;
    [SerializeField]
    private Text text = null;
    [SerializeField]
    private RectTransform rectTransform = null;
    [SerializeField]
    private AnimationCurve positionCurve = null;
    [SerializeField]
    private AnimationCurve alphaCurve = null;

    private float normalizedTime;
    private bool isAnimating;
    private bool isInitialized;

    private Material textMaterial;

    private int progressPropertyID;
    private int alphaValuePropertyID;

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void ResetAndRunAnimation(int levelNumber)
    {
        if (!isInitialized)
        {
            isInitialized = true;

            // The material is copied only on the first run, so the shader properties set below
            // change this label alone and not other Text that shares the material.
            textMaterial = Instantiate(text.material);
            text.material = textMaterial;

            progressPropertyID = Shader.PropertyToID("_Progress");
            alphaValuePropertyID = Shader.PropertyToID("_AlphaValue");
        }

        isAnimating = true;
        normalizedTime = 0;

        text.text = levelNumber.ToString();

        // The starting shader values are set at once, but the position is only applied on the next
        // UpdateAnimationStep.
        textMaterial.SetFloat(progressPropertyID, normalizedTime);
        textMaterial.SetFloat(alphaValuePropertyID, alphaCurve.Evaluate(normalizedTime));
    }

    public void ResetAndRunAnimation(string levelTypeDescription)
    {
        if (!isInitialized)
        {
            isInitialized = true;

            textMaterial = Instantiate(text.material);
            text.material = textMaterial;

            progressPropertyID = Shader.PropertyToID("_Progress");
            alphaValuePropertyID = Shader.PropertyToID("_AlphaValue");
        }

        isAnimating = true;
        normalizedTime = 0;

        text.text = levelTypeDescription;

        textMaterial.SetFloat(progressPropertyID, normalizedTime);
        textMaterial.SetFloat(alphaValuePropertyID, alphaCurve.Evaluate(normalizedTime));
    }

    public void UpdateAnimationStep()
    {
        if (isAnimating)
        {
            Vector3 textPosition = rectTransform.localPosition;
            textPosition.y = positionCurve.Evaluate(normalizedTime);
            rectTransform.localPosition = textPosition;

            textMaterial.SetFloat(progressPropertyID, normalizedTime);
            textMaterial.SetFloat(alphaValuePropertyID, alphaCurve.Evaluate(normalizedTime));

            // The exact comparison works because normalizedTime is clamped to exactly 1 below, so
            // the last curve values are drawn on one more call before the animation stops. With a
            // 1 s duration and 0.4 s frames, the drawn times are 0, 0.4, 0.8 and 1.
            if (normalizedTime == 1)
            {
                isAnimating = false;
            }
            else
            {
                // animationDuration is in seconds, and time only advances while the calls keep
                // coming.
                normalizedTime += Time.deltaTime / animationDuration;

                if (normalizedTime > 1)
                {
                    normalizedTime = 1;
                }
            }
        }
    }
}
