/*
 * Breakout-mode unlock tip. CanShow fills the lock label with LEVEL_ID_TRIGGER and reports whether
 * the tip is under its seen limit and that level is unlocked. Show plays the character animation,
 * and EnableButton removes the lock and restores the button's plain look.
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
    public class TutorialTip_BreakoutModeUnlocked : TutorialTip
    {
        public const int LEVEL_ID_TRIGGER = 13;

        [SerializeField]
        private Animator characterAnimator;
        [SerializeField]
        private GameObject uiLock;
        [SerializeField]
        private Text uiLockLevel;
        [SerializeField]
        private UiButton button;
        [SerializeField]
        private Image buttonImage;

        protected override void Show()
        {
            gameObject.SetActive(true);

            characterAnimator.Play("BreakoutModeUnlocked");
        }

        public bool CanShow()
        {
            uiLockLevel.text = LEVEL_ID_TRIGGER.ToString();

            Player player = PlayerManager.Instance.CurrentPlayer;
            GetSerializedData();
            // Only reads data; unlike TryShow, it neither increments nor saves the seen count.
            bool canShow = seenCount < maxSeenCount && !player.GetLevelData(LEVEL_ID_TRIGGER).locked;
            return canShow;
        }

        public void EnableButton()
        {
            uiLock.SetActive(false);
            button.enabled = true;
            // With a null material, the Image uses the default UI material.
            buttonImage.material = null;
            buttonImage.color = Color.white;
        }
    }
}
