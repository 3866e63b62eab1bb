/*
 * Tints a level-type description text with a highlight color while this tip is shown and puts back
 * its original color on Hide.
 */
using UnityEngine;
using UnityEngine.UI;
using Titan.Managers;
using Titan.Localization;

namespace Titan.Ui
{
    public class TutorialTip_NewLevelTypeBadge_TimeLimit : TutorialTip
    {

        [SerializeField] Text levelTypeDescriptionText;
        [SerializeField] Color newLevelTypeDescriptionColor = Color.yellow;

        Color baseColor;


        protected override void Initialize()
        {
            // The check runs before base.Initialize, so it sees isInitialized as it was when this
            // call began.
            if (!isInitialized)
                baseColor = levelTypeDescriptionText.color;
            base.Initialize();
        }

        protected override void Show()
        {
            base.Show();

            levelTypeDescriptionText.color = newLevelTypeDescriptionColor;

        }

        public override void Hide()
        {
            base.Hide();

            levelTypeDescriptionText.color = baseColor;
        }
    }

}
