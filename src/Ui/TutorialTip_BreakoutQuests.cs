/*
 * Pauses the match and moves panels into a highlight layer. Show records where the monitor and
 * quests panels sit, and ShowPart1 moves the monitor under highlightedRoot. ShowPart2 puts the
 * monitor back and highlights the quests panel instead. Hide marks the tip fully seen, saves,
 * returns the quests panel, resumes the match through SpeedUp and shows the level leaderboard
 * under levelLeaderboardParent.
 */
using UnityEngine;
using UnityEngine.UI;
using Titan.Match;
using Titan.Ui;
using Titan.Managers;
using Titan.GameStates;
using Titan.DialogStates;

namespace Titan.Ui
{
    public class TutorialTip_BreakoutQuests : TutorialTip
    {
        [SerializeField]
        GameObject characterController;
        [SerializeField]
        private Animator characterAnimator;
        [SerializeField]
        private RectTransform highlightedRoot;
        [SerializeField]
        RectTransform monitorRoot;
        [SerializeField]
        RectTransform questsRoot;
        [SerializeField]
        FacebookMatchLevelLeaderboard levelLeaderboardPrefab;
        [SerializeField]
        Transform levelLeaderboardParent;

        /// <summary>
        /// Parents and sibling indices captured in Show, so each panel returns to the same place in
        /// its parent's order.
        /// </summary>
        Transform questsParent;
        int questsSiblingIndex;

        Transform monitorParent;
        int monitorSiblingIndex;

        protected override void Show()
        {
            gameObject.SetActive(true);
            characterController.SetActive(true);

            Time.timeScale = 0f;
            needsTimeScaleZero = true;

            questsParent = questsRoot.parent;
            questsSiblingIndex = questsRoot.GetSiblingIndex();

            monitorParent = monitorRoot.parent;
            monitorSiblingIndex = monitorRoot.GetSiblingIndex();

            // Storing 0 keeps the tip eligible until Hide writes maxSeenCount, so if Hide never
            // runs, a later fresh TryShow shows the tip again.
            seenCount = 0;
            SetSerializedData();

            GameManager.Instance.SaveGame();

            ShowPart1();
        }

        void ShowPart1()
        {
            characterController.SetActive(true);

            monitorRoot.SetParent(highlightedRoot, true);
        }

        public void ShowPart2()
        {
            monitorRoot.SetParent(monitorParent, true);
            monitorRoot.SetSiblingIndex(monitorSiblingIndex);

            questsRoot.SetParent(highlightedRoot, true);
        }

        /// <summary>
        /// Only the quests panel is returned here, so the monitor is back in place only if
        /// ShowPart2 ran. questsParent is null when Show never ran, and nothing is moved then.
        /// </summary>
        public override void Hide()
        {
            seenCount = maxSeenCount;
            SetSerializedData();

            GameManager.Instance.SaveGame();

            if (questsParent != null)
            {
                questsRoot.SetParent(questsParent, true);
                questsRoot.SetSiblingIndex(questsSiblingIndex);
            }

            gameObject.SetActive(false);
            characterAnimator.gameObject.SetActive(false);

            needsTimeScaleZero = false;

            MatchLogicController matchLogicController = (MatchLogicController)MatchGameState.Instance.LogicController;
            matchLogicController.SpeedUp();

            FacebookMatchLevelLeaderboard.GetInstance(levelLeaderboardPrefab).SetParentResetPositionAndRefreshFriends(levelLeaderboardParent);
        }
    }
}
