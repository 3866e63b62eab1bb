/*
 * Base for level goals, which are built as power-ups. Initializing one fetches the match logic
 * controller and immediately completes activation, and deactivating it returns the goal to the
 * power-up pool. Subclasses decide when a goal counts as achieved and what follows.
 */
using Titan.GameStates;
using Titan.Levels;

namespace Titan.Match
{
    public abstract class LevelGoal : PowerUp
    {
        public override void InitializePowerUp()
        {
            mlc = (MatchLogicController)MatchGameState.Instance.LogicController;
            PowerUp_OnActivateFinish();
        }

        public virtual void Deactivate()
        {
            PowerUpPool.Instance.Put(this);
        }

        public override void AddToList(System.Collections.Generic.LinkedList<PowerUp> list)
        {
            list.AddLast(this);
        } // AddToList

        public abstract bool IsAchived(LevelData levelData);
        public abstract void OnAchived(LevelData levelData);
    }
}
