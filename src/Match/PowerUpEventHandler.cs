/*
 * Permanent listener for ball collisions that plays shared feedback: pad hit effects, brick hit
 * effects with camera shake, border bounces with sound and particles, border portal teleports and
 * brick destruction effects. Unlike other power-ups, it skips the falling state and starts
 * directly in the active step with brick-destroyed events on. PowerUpPool initializes it once and
 * updates its destroyed-brick events every frame. Brick and border feedback is suppressed while a
 * breakout level change is in progress.
 */
using System.Collections.Generic;
using UnityEngine;
using Titan.Match.VisualEffects;
using Titan.GameStates;
using Titan.Managers;
using Titan.Misc;
using Titan.Audio;

namespace Titan.Match
{
    public class PowerUpEventHandler : PowerUp
    {
        [SerializeField]
        private VisualEffect borderHitVisualEffect;

        [SerializeField]
        private AudioObject borderHitAudioObject;

        /// <summary>
        /// Minimum unscaled seconds between pad hit effects on the same side.
        /// </summary>
        private const float PAD_EFFECT_COOLDOWN = 0.1f;
        private float padRightSideEffectTime = 0.0f;
        private float padLeftSideEffectTime = 0.0f;

        public override void InitializePowerUp()
        {
            if (effectedBalls == null)
            {
                effectedBalls = new List<Ball>();
            }
            else
            {
                effectedBalls.Clear();
            }

            // It has no drop phase and reads no sprite bounds, so it goes straight to the active
            // step.
            updateDelegate = PowerUpUpdateLogic_Active;
            onBrickDestroyedEventEnabled = true;

            mlc = (MatchLogicController)MatchGameState.Instance.LogicController;
        }

        protected override void OnHit_Pad(Vector4 collisionPointAndNormal, float ballScale)
        {
            Pad padInstance = Pad.Instance;
            float unscaledTime = Time.unscaledTime;

            // A normal x of exactly 1 or -1 marks a side hit, and each side is rate limited
            // separately. A right-side hit at 2.00 s blocks further right-side effects until after
            // 2.10 s, while a left-side hit can still play.
            if(collisionPointAndNormal.z == 1.0f)
            {
                if(unscaledTime > padRightSideEffectTime)
                {
                    padInstance.OnHitEffect(collisionPointAndNormal, ballScale);
                    padRightSideEffectTime = unscaledTime + PAD_EFFECT_COOLDOWN;
                }
            }
            else if(collisionPointAndNormal.z == -1.0f)
            {
                if (unscaledTime > padLeftSideEffectTime)
                {
                    padInstance.OnHitEffect(collisionPointAndNormal, ballScale);
                    padLeftSideEffectTime = unscaledTime + PAD_EFFECT_COOLDOWN;
                }
            }
            else
            {
                // Any other normal plays its effect every time; the animation below always plays.
                padInstance.OnHitEffect(collisionPointAndNormal, ballScale);
            }

            padInstance.OnHitAnimation(collisionPointAndNormal, ballScale);
        }

        protected override void OnHit_Brick(Vector4 collisionPointAndNormal, Brick brick, PowerUpType powerUpTypeOnBall = PowerUpType.Undefined)
        {
            MatchLogicController mlc = (MatchLogicController)MatchGameState.Instance.LogicController;
            // Hit feedback is skipped in breakout mode while a level change is running.
            bool eventPassthrough = !(LevelManager.Instance.IsBreakoutMode && mlc.BreakoutLevelChangeInProgress);
            if(eventPassthrough)
            {
                brick.OnHitEffect(collisionPointAndNormal, true);

                if(powerUpTypeOnBall != PowerUpType.WreckingBall)
                {
                    // The shake scales with the normal: a normal of (0, 1) gives (0, 0.0625).
                    // Wrecking ball hits do not shake.
                    mlc.CameraShakeController.ShakeCamera(collisionPointAndNormal.z * 0.0625f, collisionPointAndNormal.w * 0.0625f);
                }
            }
        }

        /// <summary>
        /// Returns true when a border hit must not bounce normally: either the ball already used a
        /// portal, or the wall cell at the hit height is a border portal, directly or through a
        /// dummy brick, whether or not it can teleport the ball now. Returns false during a
        /// breakout level change.
        /// </summary>
        public static bool HasHitBorderPortal(Ball ball, Vector4 collisionPointAndNormal)
        {
            MatchLogicController mlc = (MatchLogicController)MatchGameState.Instance.LogicController;
            bool eventPassthrough = !(LevelManager.Instance.IsBreakoutMode && mlc.BreakoutLevelChangeInProgress);
            if(!eventPassthrough)
            {
                return false;
            }

            if (ball.HasUsedPortal)
            {
                return true;
            }

            if (!ball.HasUsedPortal && collisionPointAndNormal.z != 0)
            {
                Level level = LevelManager.Instance.CurrentLevel;
                float brickOffsetY = level.BrickSizeAndOffset.w + BrickPool.Instance.transform.position.y;
                float brickSizeYOffset = level.BrickSizeAndOffset.y;

                float startingPositionY = brickOffsetY - brickSizeYOffset / 2.0f;
                // Row from the hit height, counted downward. With startingPositionY 5 and row
                // height 0.5, y 4.8 gives floor(0.4) + 1 = 1, and y 5.2 gives floor(-0.4) + 1 = 0.
                int index = (int)Mathf.Floor((startingPositionY - collisionPointAndNormal.y) / brickSizeYOffset) + 1;

                // Only the first 14 rows of 8 bricks are checked; a negative normal x picks column
                // 7, any other normal column 0.
                int numberOfUsedRows = 14;
                if (index >= 0 && index < numberOfUsedRows)
                {
                    int brickIndex = index * 8;
                    if (collisionPointAndNormal.z < 0) brickIndex += 7;

                    Brick brick = level.Bricks[brickIndex];
                    if (brick != null)
                    {
                        if (brick.Type == BrickType.Dummy)
                        {
                            Brick_Dummy dummy = (Brick_Dummy)brick;
                            if (dummy.BrickPointer != null && dummy.BrickPointer.Type == BrickType.BorderPortal)
                            {
                                Brick_BorderPortal borderPortal = (Brick_BorderPortal)dummy.BrickPointer;
                                if(borderPortal.CanTeleportTheBall(ball))
                                {
                                    ball.OnBorderPortalHit(borderPortal);
                                }

                                return true;
                            }
                        }
                        else if (brick.Type == BrickType.BorderPortal)
                        {
                            Brick_BorderPortal borderPortal = (Brick_BorderPortal)brick;
                            if (borderPortal.CanTeleportTheBall(ball))
                            {
                                ball.OnBorderPortalHit(borderPortal);
                            }

                            return true;
                        }
                    }
                }
            }

            return false;
        }

        protected override void OnHit_Border(Ball ball, Vector4 collisionPointAndNormal)
        {
            if (HasHitBorderPortal(ball, collisionPointAndNormal))
            {
                return;
            }

            // Plain border hit: the direction is clamped, then the sound and the effect play at
            // the hit point.
            ball.Direction = CircleCollisionSolver.ClampDirection(ball.Direction);
            borderHitAudioObject.Play();
            if (borderHitVisualEffect != null)
            {
                borderHitVisualEffect.Play(new Vector3(collisionPointAndNormal.x, collisionPointAndNormal.y, -2.0f));
            }
        }

        protected override void OnDestroy_Brick(Brick brick)
        {
            brick.OnDestroyEffect();
        }
    }
}
