/*
 * Animates one star being earned. Initialize sets the not-achieved sprites and the start scale,
 * and Play swaps to the achieved sprites and starts the animation. Each AnimationStep call samples
 * the scale curve, then advances time by deltaTime over the duration, clamped at 1. The step that
 * samples 1 ends the animation for good until Initialize runs again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Titan.Match
{
    public class StarAchivedAnimator : MonoBehaviour
    {
        [SerializeField]
        private AnimationCurve scaleCurve = default;
        [SerializeField]
        private float scaleCurveMultiplier = 1.0f;
        [SerializeField]
        private float animationDuration = 1.0f;
        [SerializeField]
        private Image starImage = default;
        [SerializeField]
        private Sprite achivedSprite = default;
        [SerializeField]
        private Sprite notAchivedSprite = default;
        [SerializeField]
        private Vector3 baseScale = Vector3.one;
        [SerializeField]
        private Image starThresholdImage = default;
        [SerializeField]
        private Sprite starThresholdAchivedSprite = default;
        [SerializeField]
        private Sprite starThresholdNotAchivedSprite = default;

        private float normalizedTime;
        private bool isPlaying;
        private bool wasPlayed;
        private Vector3 scale;

        public void Initialize()
        {
            scale = baseScale;
            // Scale is uniform: base x plus the curve times the multiplier. A base of 1, curve(0)
            // of 0.5 and a multiplier of 1 give 1.5 on every axis.
            scale.x = baseScale.x + (scaleCurve.Evaluate(0.0f) * scaleCurveMultiplier);
            scale.y = scale.x;
            scale.z = scale.x;
            starImage.rectTransform.localScale = scale;
            starImage.sprite = notAchivedSprite;
            starThresholdImage.sprite = starThresholdNotAchivedSprite;
            isPlaying = false;
            wasPlayed = false;
        }

        public void Play()
        {
            // Ignored while playing or after playing, so repeated calls start the animation only
            // once.
            if (!wasPlayed && !isPlaying)
            {
                isPlaying = true;

                normalizedTime = 0.0f;
                starImage.sprite = achivedSprite;
                starThresholdImage.sprite = starThresholdAchivedSprite;
            }
        }

        public void AnimationStep()
        {
            if (!wasPlayed)
            {
                if (isPlaying)
                {
                    scale.x = baseScale.x + (scaleCurve.Evaluate(normalizedTime) * scaleCurveMultiplier);
                    scale.y = scale.x;
                    scale.z = scale.x;
                    starImage.rectTransform.localScale = scale;
                    // Clamping makes this exact check reachable. The scale at 1 is applied before
                    // stopping.
                    if (normalizedTime == 1f)
                    {
                        isPlaying = false;
                        wasPlayed = true;
                    }
                    else
                    {
                        normalizedTime += Time.deltaTime / animationDuration;
                        if (normalizedTime > 1.0f)
                        {
                            normalizedTime = 1.0f;
                        }
                    }
                }
            }
        }
    }
}
