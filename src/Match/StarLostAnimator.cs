/*
 * Mirrors StarAchivedAnimator for a star being lost. Initialize shows the achieved sprites at the
 * curve's start scale, and Play switches to the not-achieved sprites and starts the scale
 * animation. AnimationStep samples the curve and advances time by deltaTime over the duration,
 * clamped at 1. The step that samples 1 marks the animation as played, and later Play calls are
 * ignored until Initialize.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Titan.Match
{
    public class StarLostAnimator : MonoBehaviour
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
        [SerializeField]
        private Sprite starThresholdNotAchivedCriticalSprite = default;

        private float normalizedTime;
        private bool isPlaying;
        private bool wasPlayed;
        private Vector3 scale;

        /// <summary>
        /// Swaps to the critical threshold sprite only while the plain not-achieved sprite is
        /// showing. Other sprites are left as they are.
        /// </summary>
        public void SetCritical()
        {
            if (starThresholdImage.sprite == starThresholdNotAchivedSprite)
            {
                starThresholdImage.sprite = starThresholdNotAchivedCriticalSprite;
            }
        }

        public void Initialize()
        {
            scale = baseScale;
            // A base x of 1, curve(0) of 0.2 and a multiplier of 2 give a uniform scale of 1.4.
            scale.x = baseScale.x + (scaleCurve.Evaluate(0.0f) * scaleCurveMultiplier);
            scale.y = scale.x;
            scale.z = scale.x;
            starImage.rectTransform.localScale = scale;
            starImage.sprite = achivedSprite;
            starThresholdImage.sprite = starThresholdAchivedSprite;
            isPlaying = false;
            wasPlayed = false;
        }

        public void Play()
        {
            // Starts only once per Initialize. Calls while playing or after finishing change
            // nothing.
            if (!wasPlayed && !isPlaying)
            {
                isPlaying = true;

                normalizedTime = 0.0f;
                starImage.sprite = notAchivedSprite;
                starThresholdImage.sprite = starThresholdNotAchivedSprite;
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
                    // The clamp to 1 makes this equality reachable. The final scale is applied
                    // first.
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
