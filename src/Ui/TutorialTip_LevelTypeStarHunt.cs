/*
 * Star-hunt level tip. Show pauses the match, lifts the time bar under highlightedRoot and starts
 * the character's tutorial animation; Hide returns the bar, resumes through SpeedUp and starts the
 * character's outro. CheckTutorialConditions marks the tip fully seen and saves once the player's
 * level data for 6 has analytics_levelVisited set, so TryShow then declines.
 */
using UnityEngine;
using UnityEngine.UI;
using Titan.Match;
using Titan.Ui;
using Titan.Managers;
using Titan.GameStates;

namespace Titan.Ui
{
    public class TutorialTip_LevelTypeStarHunt : TutorialTip
    {
        [SerializeField]
        GameObject timeBar;
        [SerializeField]
        Transform highlightedRoot;

        Transform timeBarParent;

        protected override void CheckTutorialConditions()
        {
            if (PlayerManager.Instance.CurrentPlayer.GetLevelData(6).analytics_levelVisited)
            {
                seenCount = maxSeenCount;

                SetSerializedData();

                GameManager.Instance.SaveGame();
            }
        }

        protected override void Show()
        {
            gameObject.SetActive(true);

            timeBarParent = timeBar.transform.parent;
            // Passing true keeps the bar's world position while reparenting, so it does not jump
            // on screen.
            timeBar.transform.SetParent(highlightedRoot, true);

            Time.timeScale = 0f;
            needsTimeScaleZero = true;

            MatchLogicController matchLogicController = (MatchLogicController)MatchGameState.Instance.LogicController;
            matchLogicController.PlayCharacterAnimation(Titan.GameStates.MatchLogicController.CharacterControllerMatchAction.Tutorial_LevelTypeStarHunt);
        }

        public override void Hide()
        {
            gameObject.SetActive(false);

            // timeBarParent stays null until Show runs, so a Hide without a prior Show leaves the
            // bar where it is.
            if (timeBarParent != null)
            {
                timeBar.transform.SetParent(timeBarParent, true);
            }

            needsTimeScaleZero = false;

            MatchLogicController matchLogicController = (MatchLogicController)MatchGameState.Instance.LogicController;
            matchLogicController.SpeedUp();
            matchLogicController.TriggerCharacterAnimationOutro();
        }
    }
}
