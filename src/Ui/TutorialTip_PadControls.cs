/*
 * Keeps the pad-controls tip available while the first level is unbeaten and retires it once that
 * level is completed. Loading resets the seen count while level 1 is incomplete, saving clears
 * cannotShow in that same case, and the completion check raises the count to its maximum and saves
 * the game.
 */
using UnityEngine;
using UnityEngine.UI;
using Titan.Managers;

namespace Titan.Ui
{
    public class TutorialTip_PadControls : TutorialTip
    {
        [SerializeField] private Animator padControlsAnimator = null;

        bool isStartingLevelCompleted = false;
        int padControlsAnimatorDefaultStateId = -1;


        /// <summary>
        /// Once level 1 is completed, the count is pushed to maxSeenCount and written out at once,
        /// so the retired state persists.
        /// </summary>
        protected override void CheckTutorialConditions() {
            if (PlayerManager.Instance.CurrentPlayer.GetLevelData(1).levelCompleted)
            {
                seenCount = maxSeenCount;
                SetSerializedData();
                GameManager.Instance.SaveGame();
            }
        }

        protected override void Show() {
            if (padControlsAnimatorDefaultStateId == -1) {
                padControlsAnimatorDefaultStateId = Animator.StringToHash("Default");
            }
            base.Show();
            padControlsAnimator.Play(padControlsAnimatorDefaultStateId, 0, 0);
        }

        protected override void GetSerializedData() {
            isStartingLevelCompleted = PlayerManager.Instance.CurrentPlayer.GetLevelData(1).levelCompleted;
            if (!isStartingLevelCompleted) {
                seenCount = 0;
            }
            else {
                base.GetSerializedData();
            }
        }

        protected override void SetSerializedData() {
            if (!isStartingLevelCompleted) {
                cannotShow = false;
            }
            base.SetSerializedData();
        }
    }
}
