/*
 * Time-limit level tip. Show pauses the match, moves the time bar under highlightedRoot while
 * keeping its world position, and fills the info text with the level type description. Hide moves
 * the bar back and sets Time.timeScale straight to 1.
 */
using UnityEngine;
using UnityEngine.UI;
using Titan.Match;
using Titan.Ui;
using Titan.Managers;
using Titan.GameStates;

namespace Titan.Ui
{
    public class TutorialTip_LevelTypeTimeLimit : TutorialTip
    {
        [SerializeField]
        GameObject timeBar;
        [SerializeField]
        Text infoText;
        [SerializeField]
        Transform highlightedRoot;

        Transform timeBarParent;

        protected override void Show()
        {
            gameObject.SetActive(true);

            timeBarParent = timeBar.transform.parent;
            timeBar.transform.SetParent(highlightedRoot, true);

            infoText.text = LevelManager.Instance.GetLevelTypeDescription();

            Time.timeScale = 0f;
            needsTimeScaleZero = true;
        }

        public override void Hide()
        {
            gameObject.SetActive(false);

            // timeBarParent is null until Show runs, so a Hide without a prior Show leaves the bar
            // in place.
            if (timeBarParent != null)
            {
                timeBar.transform.SetParent(timeBarParent, true);
            }

            needsTimeScaleZero = false;
            Time.timeScale = 1f;
        }
    }
}
