/*
 * Slows the balls down. Outside breakout mode the effect is instant: the global velocity and each
 * real ball's velocity are multiplied once, and the power-up deactivates on its first update. In
 * breakout mode a single static instance runs a timed curve. It lowers GlobalBallVelocity by 1.5
 * over the first second, holds it, then raises it back over the last second. Its own change is
 * tracked in added, so only that amount is given back. Later pickups extend the running instance
 * through HandleAnotherPowerUp and then deactivate themselves.
 */
namespace Titan.Match
{
    using System.Collections.Generic;
    using UnityEngine;
    using Titan.Audio;
    using Titan.Match;
    using Titan.Managers;
    using Titan.GameStates;

    public class PowerUp_SlowerBalls : PowerUp_Immediate_WithUpdate
    {
        [SerializeField]
        private float velocityMultiplier;
        [SerializeField]
        private AudioObject activateSlowDownAudioObject = null;

        private const float BREAKOUT_DEFAULT_SLOW_DURATION = 10f;
        private const float BREAKOUT_SLOW_VALUE = -1.5f;
        private const float BREAKOUT_ACCELERATE_TIME = 1f;

        /// <summary>
        /// The breakout instance that is currently running. It is cleared when its curve ends or
        /// when it is deactivated, so the next pickup starts a fresh curve.
        /// </summary>
        private static PowerUp_SlowerBalls slowerBalls = null;
        private float timer;
        private float added; //A value to keep track if something else changed the speed while applying SlowerBalls
        private float duration;

        protected override void PowerUp_OnActivate(LinkedList<Ball> balls)
        {
            base.PowerUp_OnActivate(balls);

            activateSlowDownAudioObject.Play();

            if (LevelManager.Instance.IsBreakoutMode)
            {
                if (slowerBalls == null)
                {
                    timer = 0;
                    added = 0;
                    duration = BREAKOUT_DEFAULT_SLOW_DURATION;
                    slowerBalls = this;
                }
                else
                {
                    slowerBalls.HandleAnotherPowerUp();
                    PowerUp_Deactivate();
                }
            }
            else
            {
                // Scales only the global value here; each ball's own velocity is scaled in
                // PowerUp_OnActivate(Ball).
                Ball.GlobalBallVelocity *= velocityMultiplier;
            }

            if (LevelManager.Instance.IsBreakoutMode)
            {
                QuestManager.Instance.IncrementAndCheckForCompletedQuest(Quest.QuestType_ENUM.CollectSlow, 1);
            }
        }

        public override void PowerUp_OnActivate(Ball ball)
        {
            if (!LevelManager.Instance.IsBreakoutMode && ball.IsBall)
            {
                ball.Velocity *= velocityMultiplier;
            }
        }

        protected override void PowerUpUpdateLogic_Active()
        {
            base.PowerUpUpdateLogic_Active();

            //In breakout, this is a counter which first lowers the speed for 1 second, and keeps it still for 8, and speeds it up for 1 second, 10 seconds in total
            if (LevelManager.Instance.IsBreakoutMode)
            {
                if (timer < BREAKOUT_ACCELERATE_TIME)
                {
                    float added2;
                    // If this frame would pass the end of the ramp, the last step is clamped so
                    // that added lands exactly on -1.5. For example, with added at -1.4 the final
                    // step adds -0.1.
                    if (timer + Time.deltaTime < BREAKOUT_ACCELERATE_TIME)
                    {
                        added2 = Time.deltaTime * BREAKOUT_SLOW_VALUE;
                        Ball.GlobalBallVelocity += added2;
                        added += added2;
                    }
                    else
                    {
                        added2 = BREAKOUT_SLOW_VALUE - added;
                        Ball.GlobalBallVelocity += added2;
                        added += added2;
                    }

                    SetBallVelocitiesToGlobalVelocity();
                }
                else if (timer > duration - BREAKOUT_ACCELERATE_TIME)
                {
                    float added2;
                    if (timer < duration)
                    {
                        // Subtracting the negative step raises the speed at the same rate it was
                        // lowered.
                        added2 = Time.deltaTime * BREAKOUT_SLOW_VALUE;
                        Ball.GlobalBallVelocity -= added2;
                        added -= added2;
                        SetBallVelocitiesToGlobalVelocity();
                    }
                    else
                    {
                        // The final frame removes whatever is left of added, bringing it back to
                        // 0. Any speed change made by other code during the effect is kept.
                        added2 = added;
                        Ball.GlobalBallVelocity -= added2;
                        added -= added2;
                        SetBallVelocitiesToGlobalVelocity();

                        slowerBalls = null;
                        PowerUp_Deactivate();
                    }
                }

                timer += Time.deltaTime;
            }
            else
            {
                // Outside breakout the slowdown was applied in full at activation, so nothing is
                // left to update.
                PowerUp_Deactivate();
            }
        }

        protected override void OnPowerUp_Deactivate()
        {
            if (slowerBalls == this) slowerBalls = null;
        }

        public void HandleAnotherPowerUp()
        {
            // During the speed-up ramp the timer is mirrored back into the slow-down ramp.
            // Example: with duration 10 and timer 9.6, timer becomes 0.4 and duration 10.4. The
            // speed then drops again to the full -1.5 before a new 10 s hold.
            if (timer > duration - BREAKOUT_ACCELERATE_TIME)
            {
                timer = duration - timer;
                duration = timer + BREAKOUT_DEFAULT_SLOW_DURATION;
            }
            else
            {
                // Before the speed-up ramp starts, another pickup just extends the hold by 10 s.
                duration += BREAKOUT_DEFAULT_SLOW_DURATION;
            }
        }

        private void SetBallVelocitiesToGlobalVelocity()
        {
            LinkedList<Ball> activeBalls = BallPool.Instance.ActiveBalls;
            if (!ReferenceEquals(activeBalls, null))
            {
                // Only objects with IsBall set get the global velocity; other pooled balls keep
                // their own velocity.
                for (LinkedListNode<Ball> node = activeBalls.Last; node != null; node = node.Previous)
                {
                    if (node.Value.IsBall)
                    {
                        node.Value.Velocity = Ball.GlobalBallVelocity;
                    }
                }
            }
        }
    }
}
