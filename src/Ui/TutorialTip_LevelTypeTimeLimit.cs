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

        Transform scoreBarParent;

        protected override void Show()
        {
            gameObject.SetActive(true);

            scoreBarParent = timeBar.transform.parent;
            timeBar.transform.SetParent(highlightedRoot, true);

            infoText.text = LevelManager.Instance.GetLevelTypeDescription();

            Time.timeScale = 0f;
            needsTimeScaleZero = true;
        }

        public override void Hide()
        {
            gameObject.SetActive(false);

            if (scoreBarParent != null)
            {
                timeBar.transform.SetParent(scoreBarParent, true);
            }

            needsTimeScaleZero = false;
            Time.timeScale = 1f;
        }
    }
}
