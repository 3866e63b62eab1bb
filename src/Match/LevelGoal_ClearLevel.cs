/*
 * Goal that is achieved when the match's count of destroyed destroyable bricks equals the level's
 * current NumberOfDestroyableBricks, and then sets the win condition. It caches the current level
 * and the stat tracker on initialization and turns on the inherited brick-destroyed event flag.
 */
namespace Titan.Match
{
    using Titan.Levels;
    using Titan.Managers;

    public class LevelGoal_ClearLevel : LevelGoal
    {
        private Level level;
        private MatchStatTracker matchStatTracker;

        public override void InitializePowerUp()
        {
            base.InitializePowerUp();
            level = LevelManager.Instance.CurrentLevel;
            matchStatTracker = LevelManager.Instance.MatchStatTracker;
            onBrickDestroyedEventEnabled = true;
        }

        public override bool IsAchived( LevelData levelData )
        {
            // Uses strict equality against a count that other code can change through the
            // NumberOfDestroyableBricks setter.
            bool levelCleared = ( matchStatTracker.destroyableBricksDestroyed == level.NumberOfDestroyableBricks );
            return levelCleared;
        }

        public override void OnAchived( LevelData levelData )
        {
            mlc.SetWinCondition();
        }
    }
}
