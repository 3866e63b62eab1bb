/*
 * A pad skin with two sizes that grows and shrinks by sliding side pistons outward or inward while
 * widening or narrowing the bounds between the shared minimum and maximum extents. currentSize (0
 * normal, 1 expanded) makes a repeated request in the same direction end at once. Each resize runs
 * one curve-driven step per frame from the base class's UpdatePadSize, with a timer clamped to its
 * duration so the last step lands exactly at normalized time 1. The skin also tilts its boosters
 * from horizontal movement through an animator parameter and swaps piston sprites to warn that
 * expansion time is running low.
 */
using UnityEngine;

namespace Titan.Match
{
    public class Pad_CartoonLab_1 : Pad
    {
        /// <summary>
        /// Local x of each piston from the pad center, mirrored for the left piston, at normal and
        /// at expanded size.
        /// </summary>
        private const float NORMAL_PISTON_OFFSET = 0.19f;
        private const float EXTENDED_PISTON_OFFSET = 0.506f;

        [Header("Expand/Shrink")]
        [SerializeField] private float expandDuration = 1f;
        [SerializeField] private float shrinkDuration = 1f;
        [SerializeField] private AnimationCurve expandCurve;
        [SerializeField] private AnimationCurve shrinkCurve;
        [SerializeField] private Transform pistonLeft;
        [SerializeField] private Transform pistonRight;

        [Header("Expanded Pad Critical Time")]
        [SerializeField] private SpriteRenderer pistonLeftSpriteRenderer;
        [SerializeField] private SpriteRenderer pistonRightSpriteRenderer;
        [SerializeField] private Sprite extendedPadNormalSprite;
        [SerializeField] private Sprite extendedPadCriticalTimeSprite;
        [SerializeField] private AnimationCurve extendedPadCriticalTimeCurve;
        /// <summary>
        /// Input to extendedPadCriticalTimeCurve; it grows by one for every three seconds of
        /// warning.
        /// </summary>
        private float extendedPadCriticalTime;

        [SerializeField] private Animator padAnimator;
        private int boosterRotation_animPropId;
        private float boosterRotationWeight;
        [SerializeField] private float boosterReturnToIdleSpeed = 4f;
        /// <summary>
        /// Horizontal movement in world units per call that produces a full booster tilt.
        /// </summary>
        private const float BOOSTER_ROTATION_SENSITIVITY_DISTANCE = 0.1f;

        /// <summary>
        /// 0 while normal, 1 while expanded.
        /// </summary>
        private int currentSize;
        private float expandTimer;
        private float shrinkTimer;

        protected override void OnInitializePad()
        {
            // Starts at normal width; the base Initialize reads halfWidth from this afterwards.
            Vector3 extents = bounds.extents;
            extents.x = PAD_BOUNDS_MIN_EXTENTS;
            bounds.extents = extents;

            currentSize = 0;
            expandTimer = 0f;
            shrinkTimer = 0f;

            pistonLeft.localPosition = new Vector3(-NORMAL_PISTON_OFFSET, 0, 0);
            pistonRight.localPosition = new Vector3(NORMAL_PISTON_OFFSET, 0, 0);

            boosterRotation_animPropId = Animator.StringToHash("BoosterRotation");
            boosterRotationWeight = 0f;
            // Maps the -1..1 tilt weight into the animator's 0..1 range, so a weight of 0 gives
            // 0.5.
            padAnimator.SetFloat(boosterRotation_animPropId, boosterRotationWeight * 0.5f + 0.5f);

            pistonLeftSpriteRenderer.sprite = extendedPadNormalSprite;
            pistonRightSpriteRenderer.sprite = extendedPadNormalSprite;
            extendedPadCriticalTime = 0;
        }

        /// <summary>
        /// Movement is clamped to ±0.1, scaled to ±1, added to the weight and clamped again.
        /// Example: 0.05 to the right adds 0.5. The animator receives the value before it decays
        /// toward 0 by deltaTime * boosterReturnToIdleSpeed.
        /// </summary>
        public override void OnUpdatePadPosition(Vector2 lastPosition, Vector2 newPosition)
        {
            float distance = newPosition.x - lastPosition.x;

            float clampedDistance = Mathf.Clamp(distance, -BOOSTER_ROTATION_SENSITIVITY_DISTANCE, BOOSTER_ROTATION_SENSITIVITY_DISTANCE);
            float strengthRotationWeight = (clampedDistance / BOOSTER_ROTATION_SENSITIVITY_DISTANCE);

            boosterRotationWeight += strengthRotationWeight;
            boosterRotationWeight = Mathf.Clamp(boosterRotationWeight, -1f, 1f);

            padAnimator.SetFloat(boosterRotation_animPropId, boosterRotationWeight * 0.5f + 0.5f);

            boosterRotationWeight = Mathf.Lerp(boosterRotationWeight, 0f, Time.deltaTime * boosterReturnToIdleSpeed);
        }

        /// <summary>
        /// Only swaps the sprite; the slot material colors are left as they are.
        /// </summary>
        public override void DisplayPowerUp(SpriteRenderer powerUpSpriteRenderer)
        {
            if (powerUpSpriteRenderer != null)
            {
                powerUpSlotSpriteRenderer.sprite = powerUpSpriteRenderer.sprite;
            }
            else
            {
                powerUpSlotSpriteRenderer.sprite = powerUpSlotEmptySprite;
            }
        }

        /// <summary>
        /// Each call picks the warning sprite whenever the curve is above 0, so the curve's shape
        /// sets the blinking pattern.
        /// </summary>
        public override void OnExpandTimeRunningLow()
        {
            float evaluation = extendedPadCriticalTimeCurve.Evaluate(extendedPadCriticalTime);

            if (evaluation > 0)
            {
                pistonLeftSpriteRenderer.sprite = extendedPadCriticalTimeSprite;
                pistonRightSpriteRenderer.sprite = extendedPadCriticalTimeSprite;
            }
            else
            {
                pistonLeftSpriteRenderer.sprite = extendedPadNormalSprite;
                pistonRightSpriteRenderer.sprite = extendedPadNormalSprite;
            }

            extendedPadCriticalTime += Time.deltaTime / 3f;
        }

        public override void ResetExpandTimeRunningLow()
        {
            pistonLeftSpriteRenderer.sprite = extendedPadNormalSprite;
            pistonRightSpriteRenderer.sprite = extendedPadNormalSprite;
            extendedPadCriticalTime = 0;
        }

        /// <summary>
        /// Shows the pistons with their normal sprite and restarts the warning clock.
        /// </summary>
        protected override void OnExpandPadCommand()
        {
            pistonLeft.gameObject.SetActive(true);
            pistonRight.gameObject.SetActive(true);
            pistonLeftSpriteRenderer.sprite = extendedPadNormalSprite;
            pistonRightSpriteRenderer.sprite = extendedPadNormalSprite;
            extendedPadCriticalTime = 0;
        }

        /// <summary>
        /// If the pad is already expanded, the request ends at once. Otherwise currentSize
        /// increments on the step that reaches normalized time 1, and that same step's timer update
        /// ends the resize and zeroes the timer. Example: duration 1 at deltaTime 0.4 evaluates at
        /// 0, 0.4, 0.8 and 1.
        /// </summary>
        protected override void ExpandPadLogic()
        {
            float normalizedTime = expandTimer / expandDuration;

            if (currentSize == 0)
            {
                if (ExpandLogic(normalizedTime))
                    ++currentSize;
            }
            else
            {
                sizeChangingInProgress = false;
                return;
            }

            UpdateExpandTimer();
        }

        /// <summary>
        /// Mirror of ExpandPadLogic that applies only while the pad is expanded.
        /// </summary>
        protected override void ShrinkPadLogic()
        {
            float normalizedTime = shrinkTimer / shrinkDuration;

            if (currentSize == 1)
            {
                if (ShrinkLogic(normalizedTime))
                    --currentSize;
            }
            else
            {
                sizeChangingInProgress = false;
                return;
            }

            UpdateShrinkTimer();
        }

        private void UpdateExpandTimer()
        {
            if (expandTimer != expandDuration)
            {
                expandTimer += Time.deltaTime;
                if (expandTimer > expandDuration)
                    expandTimer = expandDuration;
            }
            else
            {
                sizeChangingInProgress = false;
                expandTimer = 0;
            }
        }

        private void UpdateShrinkTimer()
        {
            if (shrinkTimer != shrinkDuration)
            {
                shrinkTimer += Time.deltaTime;
                if (shrinkTimer > shrinkDuration)
                    shrinkTimer = shrinkDuration;
            }
            else
            {
                // The pistons are hidden once fully retracted and shown again by
                // OnExpandPadCommand.
                sizeChangingInProgress = false;
                shrinkTimer = 0;
                pistonLeft.gameObject.SetActive(false);
                pistonRight.gameObject.SetActive(false);
            }
        }

        #region ExpandCurveLogic
        private bool ExpandLogic(float normalizedTime)
        {
            float pistonOffsetValue = expandCurve.Evaluate(normalizedTime);

            // The pistons follow the eased curve value, while the bounds width below is
            // interpolated linearly from normalizedTime, so piston motion and collision width can
            // differ mid-animation. Example: at normalizedTime 0.5, extents.x is about 0.904.
            float pistonOffset = Mathf.Lerp(NORMAL_PISTON_OFFSET, EXTENDED_PISTON_OFFSET, pistonOffsetValue);
            Vector3 pistonOffsetVector = new Vector3(pistonOffset, 0, 0);
            pistonLeft.localPosition = -pistonOffsetVector;
            pistonRight.localPosition = pistonOffsetVector;

            float padWidth = Mathf.Lerp(PAD_BOUNDS_MIN_EXTENTS, PAD_BOUNDS_MAX_EXTENTS, normalizedTime);
            Vector3 extents = bounds.extents;
            extents.x = padWidth;
            bounds.extents = extents;

            // True only at exactly 1, which the clamped timer reaches.
            return (normalizedTime == 1f);
        }
        #endregion

        #region ShrinkCurveLogic
        private bool ShrinkLogic(float normalizedTime)
        {
            float pistonOffsetValue = shrinkCurve.Evaluate(normalizedTime);

            // A curve value of 0 keeps the pistons fully out, and 1 brings them back to the normal
            // offset.
            float pistonOffset = Mathf.Lerp(EXTENDED_PISTON_OFFSET, NORMAL_PISTON_OFFSET, pistonOffsetValue);
            Vector3 pistonOffsetVector = new Vector3(pistonOffset, 0, 0);
            pistonLeft.localPosition = -pistonOffsetVector;
            pistonRight.localPosition = pistonOffsetVector;

            float padWidth = Mathf.Lerp(PAD_BOUNDS_MAX_EXTENTS, PAD_BOUNDS_MIN_EXTENTS, normalizedTime);
            Vector3 extents = bounds.extents;
            extents.x = padWidth;
            bounds.extents = extents;

            return (normalizedTime == 1f);
        }
        #endregion
    }
}
