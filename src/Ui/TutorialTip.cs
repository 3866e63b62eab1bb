/*
 * Base for tutorial overlays limited by a seen count. TryShow reads how many times this tip type
 * was seen from the current player's data, and while that is below maxSeenCount it stores the
 * incremented count and shows the tip. Otherwise it hides the tip unless hideOnDemand is set.
 * Subclasses hook in through CheckTutorialConditions, Show, Hide and OnUpdate. The static
 * needsTimeScaleZero is shared by every tip and passed to the match-exit dialog on Escape.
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
    public class TutorialTip : MonoBehaviour
    {
        public enum TutorialTipType
        {
            PadControls,
            DeathLineLaser,

            LevelTypeTimeLimit,
            LevelTypeStarHunt,

            NewLevelTypeBadge_TimeLimit,
            NewLevelTypeBadge_StarHunt,

            BoosterGlow1,
            BoosterGlow2,
            BoosterGlow3,

            MatchIntroStory,

            NewBrickType_Moving,
            NewBrickType_Fading,
            NewBrickType_Spawning,
            NewBrickType_Unbreakable,
            NewBrickType_BorderPortal,

            BreakoutQuests,
            BreakoutModeUnlocked,

            /// <summary>
            /// Placed last, so its value equals the number of tip types before it.
            /// </summary>
            Count
        }

        [SerializeField]
        protected TutorialTipType tutorialTipType;
        [SerializeField]
        protected bool hideOnDemand;
        /// <summary>
        /// Each type's int value is the key for its stored seen count.
        /// </summary>
        [SerializeField]
        protected int maxSeenCount = 1;

        protected int seenCount;
        protected bool cannotShow;
        protected bool isInitialized;
        /// <summary>
        /// Static, so one tip's pause flag is seen by every tip and by the exit dialog.
        /// </summary>
        protected static bool needsTimeScaleZero = false;

        public static bool NeedsTimeScaleZero
        {
            get
            {
                return needsTimeScaleZero;
            }
        }

        protected virtual void Initialize()
        {
            if (!isInitialized)
            {
                isInitialized = true;
            }
        }

        /// <summary>
        /// For example, with maxSeenCount 1 and a stored count of 0, the count becomes 1,
        /// cannotShow becomes true, and the tip is shown and returns true. Later calls on the same
        /// instance skip the player data and return false.
        /// </summary>
        public bool TryShow()
        {
            Initialize();
            // Runs before the cannotShow check, so a subclass can write a full seen count that
            // GetSerializedData then reads back.
            CheckTutorialConditions();

            if (!cannotShow)
            {
                GetSerializedData();

                if (seenCount < maxSeenCount)
                {
                    ++seenCount;
                    cannotShow = seenCount >= maxSeenCount;

                    SetSerializedData();

                    Show();
                    return true;
                }
                else
                {
                    cannotShow = true;
                    if (!hideOnDemand)
                    {
                        Hide();
                    }
                }
            }
            else if (!hideOnDemand)
            {
                Hide();
            }
            return false;
        }

        protected virtual void Show()
        {
            gameObject.SetActive(true);
        }

        public virtual void Hide()
        {
            gameObject.SetActive(false);
        }

        protected virtual void CheckTutorialConditions()
        {

        }

        protected virtual void GetSerializedData()
        {
            seenCount = PlayerManager.Instance.CurrentPlayer.GetTutorialTipData((int)tutorialTipType);
        }

        protected virtual void SetSerializedData()
        {
            PlayerManager.Instance.CurrentPlayer.SetTutorialTipData((int)tutorialTipType, seenCount);
        }

        protected virtual void OnEscape()
        {
            DialogState_ConfirmMatchExit.IgnoreTimeModifications = needsTimeScaleZero;
            GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_ConfirmMatchExit);
        }

        protected virtual void OnUpdate()
        {

        }

        /// <summary>
        /// Escape is checked on every frame the tip is active, after the subclass's OnUpdate.
        /// </summary>
        public void Update()
        {
            OnUpdate();

            if (GameManager.IsEscapeButtonPressed())
            {
                OnEscape();
            }
        }
    }
}
