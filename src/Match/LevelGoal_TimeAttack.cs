/*
 * Countdown goal that starts from the level's MaxStarTime. It counts down by unscaled frame time
 * while the first ball is active, the match is not won and the static suspend flag is off, and it
 * mirrors the remaining time into the stat tracker. When the time reaches zero the goal is
 * achieved and sets the time-run-out condition.
 */
namespace Titan.Match
{
    using Titan.Levels;
    using Titan.Managers;
    using UnityEngine;

    public class LevelGoal_TimeAttack : LevelGoal
    {
        private float time;

        public float TimeLeft
        {
            get { return time; }
        }

        /// <summary>
        /// Static, so a single write through SuspendUpdate pauses the countdown for every instance.
        /// </summary>
        private static bool suspendUpdate = false;

        public static bool SuspendUpdate
        {
            set { suspendUpdate = value; }
        }

        public override void InitializePowerUp()
        {
            base.InitializePowerUp();
            time = LevelManager.Instance.CurrentLevel.MaxStarTime;
            LevelManager.Instance.MatchStatTracker.TimeLeft = time;
        }

        protected override void PowerUpUpdateLogic_Active()
        {
            if (
                mlc.IsFirstBallActive &&
                !mlc.WinCondition &&
                !suspendUpdate
                )
            {
                // Unscaled time keeps the countdown independent of Time.timeScale. The clamp stops
                // at 0, where the <= 0 test in IsAchived fires.
                time -= Time.unscaledDeltaTime;
                if (time < 0f)
                    time = 0f;

                LevelManager.Instance.MatchStatTracker.TimeLeft = time;
            }
        }

        public override bool IsAchived( LevelData levelData )
        {
            return ( time <= 0f );
        }

        public override void OnAchived( LevelData levelData )
        {
            mlc.SetTimeRunOutCondition();
        }

        /// <summary>
        /// Replaces the remaining time with the argument, capped at MaxStarTime. Example:
        /// SetTime(90) with a MaxStarTime of 60 leaves 60.
        /// </summary>
        public void SetTime( float addTime )
        {
            time = addTime;

            time = Mathf.Min( time, LevelManager.Instance.CurrentLevel.MaxStarTime );

            LevelManager.Instance.MatchStatTracker.TimeLeft = time;
        }
    }
}
