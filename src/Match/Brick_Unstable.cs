/*
 * A volatile brick that, once triggered, runs a countdown and then explodes: it takes base damage
 * itself and deals explosionDamage to each solid brick in the eight surrounding cells.
 * OnHitEffectInitialize triggers it by flipping isStable once. OnUpdate then advances a normalized
 * timer, fires the destroy effect once the timer passes 0.25, and on reaching exactly 1 marks the
 * brick dead and calls TakeDamage, which only then applies damage. A fire-ball hit skips the
 * countdown, and during a breakout level change hits neither trigger the brick nor spread damage.
 */
using UnityEngine;
using Titan.Audio;
using Titan.Managers;

namespace Titan.Match
{
    public class Brick_Unstable : Brick
    {
        #region Polymorphic private variables
        [SerializeField]
        private float unstableAnimationDuration = 1.0f;
        [SerializeField]
        private int explosionDamage = 1;

        [SerializeField]
        private ParticleSystem idlePS = default;
        #endregion

        #region Private variables
        private float unstableAnimationNormalizedTime;
        private bool isStable;
        private bool isDead;
        private static int[] offsets;

        /// <summary>
        /// Fraction of the countdown after which the destroy effect plays, ahead of the explosion
        /// itself.
        /// </summary>
        private const float DEATH_EFFECT_TIME = 0.25f;
        private bool wasOnDeathEffectTriggered;
        #endregion

        #region Public variables
        public bool IsStable
        {
            get { return isStable; }
        }
        #endregion

        #region Override methods
        public override void ResetBrick(int brickIndex)
        {
            base.ResetBrick(brickIndex);
            unstableAnimationNormalizedTime = 0;
            isStable = true;
            isDead = false;
            wasOnDeathEffectTriggered = false;
            if (offsets == null)
                offsets = new int[] { -8, -1, 1, 8, -9, -7, 7, 9 };
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (isStable == false)
            {
                if(!wasOnDeathEffectTriggered && unstableAnimationNormalizedTime > DEATH_EFFECT_TIME)
                {
                    wasOnDeathEffectTriggered = true;
                    destroyEffectPos = transform.position;
                    base.OnDestroyEffect();
                }

                // The timer is clamped below, so exact equality with 1 is reached. Example with a
                // 1 s duration and 0.4 s frames: 0.4, 0.8, then 1.2 clamped to 1. The death effect
                // fires on the frame that sees 0.4, and the frame after reaching 1 explodes.
                if (unstableAnimationNormalizedTime == 1.0f)
                {
                    isDead = true;
                    TakeDamage(1, LevelManager.Instance.CurrentLevel);
                }
                else
                {
                    unstableAnimationNormalizedTime += Time.deltaTime / unstableAnimationDuration;
                    if (unstableAnimationNormalizedTime > 1.0f)
                        unstableAnimationNormalizedTime = 1.0f;
                }
            }
        }

        public override void OnDestroyEffect()
        {
            //empty to not have regular effect (scale up + vfx)
        }

        protected override void FadingAnimationStep()
        {
            base.FadingAnimationStep();
            // Keeps the particles' start colour but replaces its alpha with fadeValue, so the idle
            // particles fade along with the brick; idlePS must be assigned.
            var main = idlePS.main;
            main.startColor = new ParticleSystem.MinMaxGradient(
                new Color(main.startColor.color.r, main.startColor.color.g,
                main.startColor.color.b, fadeValue));
        }

        public bool TakeDamage(int damage, Level level, PowerUp ballPowerUp)
        {
            bool isNotChangingLevel = !(LevelManager.Instance.IsBreakoutMode && matchLogicController.BreakoutLevelChangeInProgress);
            if (isNotChangingLevel)
            {
                if (ballPowerUp != null && ballPowerUp.Type == PowerUp.PowerUpType.FireBall)
                {
                    OnHitEffectInitialize();
                    // Jumping straight to 1 makes the next OnUpdate explode the brick, also firing
                    // the destroy effect that frame if it has not fired yet. Collisions are
                    // ignored from here on, and the hit reports success.
                    unstableAnimationNormalizedTime = 1.0f;
                    ignoreCollision = true;
                    return true;
                }
                else
                    return TakeDamage(damage, level);
            }
            return false;

        } // TakeDamage

        public override bool TakeDamage(int damage, Level level)
        {
            bool isNotChangingLevel = !(LevelManager.Instance.IsBreakoutMode && matchLogicController.BreakoutLevelChangeInProgress);
            // Before the countdown finishes, this path never reduces hp: only a critical hit
            // starts the countdown here, and the call reports false.
            if (isDead == false)
            {
                if (isNotChangingLevel && damage == CRITICAL_DAMAGE)
                    OnHitEffectInitialize();
            }
            else
            {
                base.TakeDamage(damage, level);
                if (isNotChangingLevel)
                {
                    Brick brickRef;
                    Level currentLevel = LevelManager.Instance.CurrentLevel;
                    Brick[] bricks = currentLevel.Bricks;
                    // Each neighbour is skipped if it lies outside the array, is empty, is not
                    // solid, or is more than one column away (a step that wrapped across a row
                    // edge).
                    for (int i = 0; i < offsets.Length; i++)
                    {
                        int index = (brickIndex + offsets[i]);
                        if (index < 0 || index >= bricks.Length)
                            continue;

                        brickRef = bricks[index];
                        if (brickRef == null)
                            continue;

                        if (!brickRef.IsSolidState())
                            continue;

                        int column = brickRef.BrickColumn;
                        if (Mathf.Abs(column - brickColumn) > 1)
                            continue;

                        // The neighbour's OnHitEffectInitialize runs before its damage, so an
                        // unstable neighbour starts its own countdown and explosions can chain.
                        brickRef.OnHitEffectInitialize();
                        brickRef.TakeDamage(explosionDamage, level);
                        // These two types must be Brick_Stronger instances, or the cast throws.
                        if (brickRef.Type == BrickType.Stronger2Hp || brickRef.Type == BrickType.Stronger3Hp)
                            ((Brick_Stronger)brickRef).PlayVisualEffects();

                    }
                }
                return true;
            }
            return false;

        } // TakeDamage

        public override void OnHitEffectInitialize()
        {
            if (isStable == true)
            {
                base.OnHitEffectInitialize();
                isStable = false;
            }
        } // OnHitEffect
        #endregion
    }
}
