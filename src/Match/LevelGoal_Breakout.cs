/*
 * In breakout mode, animates a new brick layout sliding into place and reports achievement once a
 * breakout hit is flagged after the slide. InitializePowerUp starts the slide or skips it.
 * PowerUpUpdateLogic_Active advances the slide each frame through transitionCurve and the level
 * cleaner, and once the slide is idle it latches hit detection. When IsAchived holds, OnAchived
 * scores the breakout, hands the remaining bricks to the cleaner, loads the next breakout level
 * and raises every ball's velocity. Two static flags let other code skip the animation or force a
 * breakout on the next update.
 */
namespace Titan.Match
{
    using Managers;
    using Titan.Levels;
    using UnityEngine;
    using Titan.Audio;
    using System.Collections.Generic;

    public class LevelGoal_Breakout : LevelGoal
    {
        [SerializeField]
        private float transitionDuration = 1f; // In seconds

        [SerializeField]
        private AnimationCurve transitionCurve;

        [SerializeField]
        private AudioObject breakoutAO;

        /// <summary>
        /// The pool's y offset is 10 * (1 - curve value): a curve value of 0 puts the bricks 10
        /// units up, and a value of 1 puts them at y = 0.
        /// </summary>
        private const float TRANSITION_CURVE_SCALE = 10;
        private float oneOverTransitionDuration;
        private float normalizedTime;
        private BreakoutModeLevelCleaner breakoutModeLevelCleaner;


        /// <summary>
        /// Static, so shared by every instance. Each flag is reset by the first code path that acts
        /// on it.
        /// </summary>
        public static bool skipBreakoutAnimation = false;
        public static bool forceBreakout = false;

        private const int LEVEL_BREAKOUT_BASE_SCORE = 1000;

        public override void InitializePowerUp()
        {
            base.InitializePowerUp();

            // Clears the hit flag, so a hit detected before this goal started does not count.
            mlc.BreakoutHitDetected = false;

            breakoutModeLevelCleaner = mlc.BreakoutModeLevelCleaner;
            // Stores the reciprocal so each frame's step is a multiplication.
            oneOverTransitionDuration = 1f / transitionDuration;

            // Used for skipping the breakout animation
            if (skipBreakoutAnimation)
            {
                normalizedTime = 1f;
                skipBreakoutAnimation = false;
                mlc.BreakoutLevelChangeInProgress = false;
                BrickShield.DeactivateAllShields( false );
            }
            else
            {
                normalizedTime = 0f;
                mlc.BreakoutLevelChangeInProgress = true;
                SetBrickPoolOffset();
            }
        }

        protected override void PowerUpUpdateLogic_Active()
        {
            if (skipBreakoutAnimation)
            {
                normalizedTime = 1f;
                skipBreakoutAnimation = false;
                mlc.BreakoutLevelChangeInProgress = false;
                BrickShield.DeactivateAllShields( false );
                forceBreakout = false;
            }
            // While xform anim in progress
            else if (mlc.BreakoutLevelChangeInProgress)
            {
                mlc.BreakoutHitDetected = false;
                SetBrickPoolOffset();
                breakoutModeLevelCleaner.AnimationStep( normalizedTime );
                // Checked before advancing, so the frame where normalizedTime reaches exactly 1 is
                // still applied to the pool and cleaner once before the transition ends.
                if (normalizedTime == 1f)
                {
                    mlc.BreakoutLevelChangeInProgress = false;
                    BrickShield.DeactivateAllShields( true );
                }
                else
                {
                    // Example: with transitionDuration = 1 and a 0.02 s frame, the value grows by
                    // 0.02 per frame and reaches 1 after 50 frames. The clamp below guarantees the
                    // exact == 1f test is eventually met.
                    normalizedTime += Time.deltaTime * oneOverTransitionDuration;
                    if (normalizedTime > 1f)
                        normalizedTime = 1f;
                }
            }
            else
            {
                // Once set, the hit flag stays true until something resets it. forceBreakout sets
                // it once and is then cleared.
                mlc.BreakoutHitDetected = forceBreakout || mlc.BreakoutHitDetected;
                forceBreakout = false;
            }
        }

        public override bool IsAchived( LevelData levelData )
        {
            return ( mlc.BreakoutHitDetected && !mlc.BreakoutLevelChangeInProgress );
        }

        public override void OnAchived( LevelData levelData )
        {
            var levelMgr = LevelManager.Instance;
            levelMgr.MatchStatTracker.OnLevelBreakout( LEVEL_BREAKOUT_BASE_SCORE );

            // The number shown and applied for the round that is about to start.
            var nextBreakoutLevel = levelMgr.MatchStatTracker.levelsCleared + 1;

            // Start animated counter
            mlc.RunBreakoutModeAnimatedLevelNumberAnimation( nextBreakoutLevel );
            mlc.SetBreakoutRound( nextBreakoutLevel );

            // Transfers all the bricks from the old level to the level cleaner
            breakoutModeLevelCleaner.TransferRemainingBricksToCleaner();

            // Reset fading bricks
            Brick.ResetFadingBrickState( true );

            // Create the breakout effect in the BallPool
            BallPool.Instance.OnBorderPortalInteruptedByBreakout();

            var brickPool = BrickPool.Instance;
            Vector3 pos = brickPool.transform.localPosition;
            // Snaps the pool to the curve's starting height, using the same formula as
            // SetBrickPoolOffset at time 0.
            pos.y = TRANSITION_CURVE_SCALE - transitionCurve.Evaluate( 0f ) * TRANSITION_CURVE_SCALE;
            brickPool.TeleportBrickPoolPosition( pos );

            // New level gets loaded
            levelMgr.GoToNextBreakoutLevel();

            // The increase adds up across breakouts. It is applied to the global velocity first
            // and then copied to each ball below.
            Ball.GlobalBallVelocity += BreakoutLevelCollection.Instance.BallAccelerationOnBreakout;

            // Update all the balls and clear some stuff
            var balls = BallPool.Instance.ActiveBalls;
            var node = balls.First;
            LinkedListNode<Ball> next;
            while (node != null)
            {
                // Next is captured before the node is used, so the walk continues even if
                // InitializeOnBrakeout unlinks the current node.
                next = node.Next;
                if (node.Value.ActivePowerUp != null)
                    node.Value.ActivePowerUp.InitializeOnBrakeout();
                if (node.Value.IsBall)
                    node.Value.Velocity = Ball.GlobalBallVelocity;

                node = next;
            }

            // Play the breakout sound
            breakoutAO.Play();
        }

        /// <summary>
        /// Moves the brick pool to the height given by the curve at the current normalizedTime, and
        /// passes the raw curve value along as well.
        /// </summary>
        private void SetBrickPoolOffset()
        {
            var brickPool = BrickPool.Instance;
            Vector3 pos = brickPool.transform.localPosition;
            float evalValue = transitionCurve.Evaluate( normalizedTime );
            pos.y = TRANSITION_CURVE_SCALE - evalValue * TRANSITION_CURVE_SCALE;
            brickPool.SetBrickPoolPosition( pos, evalValue );
        }
	}
}
