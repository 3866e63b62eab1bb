/*
 * Animates a brick's shield overlay through the material's _Progress value, where 1 is fully shown
 * and 0 is gone, and hides the object when the animation ends. Initialize must run before
 * ResetShield or any animation step because it fetches the material. DeactivateShield only arms
 * the animation, and ShieldDeactivationAnimationStep has to be called each frame to advance it.
 */
using UnityEngine;
using Titan.Managers;

namespace Titan.Match
{
    public class BrickShield : MonoBehaviour
    {
        private const float PROGRESS_ANIMATION_DURATION = 0.55f;
        private const float PROGRESS_ANIMATION_MAX_RANDOM_SPEED_MULTIPLIER = 2f;

        [SerializeField]
        private SpriteRenderer spriteRenderer = null;

        private bool isAnimating;
        private float normalizedTime;

        private Material material;

        private float progressAnimationDuration;

        private static bool isStaticInitialized;
        private static int progressPropertyID;

        /// <summary>
        /// A quarter of the duration, 0.1375, which caps the random start delay in normalized time.
        /// </summary>
        private static float PROGRESS_ANIMATION_MAX_RANDOM_START_OFFSET = PROGRESS_ANIMATION_DURATION / 4f;
        
        public void Initialize()
        {
            // Unity's renderer.material returns an instance for this renderer, so setting
            // _Progress affects only this shield.
            material = spriteRenderer.material;

            if (!isStaticInitialized)
            {
                isStaticInitialized = true;
                progressPropertyID = Shader.PropertyToID("_Progress");
            }
        }

        public void ResetShield()
        {
            normalizedTime = 0f;
            material.SetFloat(progressPropertyID, 1f);

            isAnimating = false;
            gameObject.SetActive(true);
        }

        public void DeactivateShieldImmediate()
        {
            isAnimating = false;
            gameObject.SetActive(false);
        }

        public static void DeactivateAllShields(bool animateDeactivation = true)
        {
            foreach (Brick brick in LevelManager.Instance.CurrentLevel.Bricks)
            {
                if (brick != null && brick.BrickShield != null)
                {
                    if (animateDeactivation)
                    {
                        brick.BrickShield.DeactivateShield();
                    }
                    else
                    {
                        brick.BrickShield.DeactivateShieldImmediate();
                    }
                }
            }
        }

        /// <summary>
        /// Picks a speed multiplier of random value times 2 plus 1. For example, a draw of 0.5
        /// gives a multiplier of 2 and a duration of 0.275 s. It also starts normalized time at up
        /// to 0.1375 below zero so shields do not all start together.
        /// </summary>
        public void DeactivateShield()
        {
            isAnimating = true;

            float randomSpeedMult = (float)Utility.Random.NextDouble() * PROGRESS_ANIMATION_MAX_RANDOM_SPEED_MULTIPLIER + 1.0f;
            progressAnimationDuration = PROGRESS_ANIMATION_DURATION / randomSpeedMult;
            normalizedTime = -(float)Utility.Random.NextDouble() * PROGRESS_ANIMATION_MAX_RANDOM_START_OFFSET;
        }

        /// <summary>
        /// While normalized time is negative it only advances, which acts as a delay. Once it
        /// reaches zero or more, _Progress is set to 1 minus the time. Time is clamped to exactly
        /// 1, so the equality check hides the shield on the step after _Progress reaches 0.
        /// </summary>
        public void ShieldDeactivationAnimationStep()
        {
            if (isAnimating)
            {
                if (normalizedTime >= 0)
                {
                    float progressValue = 1f - normalizedTime;
                    material.SetFloat(progressPropertyID, progressValue);

                    if (normalizedTime == 1)
                    {
                        isAnimating = false;
                        gameObject.SetActive(false);
                        return;
                    }
                }

                normalizedTime += Time.deltaTime / progressAnimationDuration;
                if (normalizedTime >= 1)
                {
                    normalizedTime = 1f;
                }
            }
        }
    }
}
