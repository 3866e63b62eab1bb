/*
 * Adds nothing to TutorialTip; its tip type comes from the serialized field.
 */
using UnityEngine;
using UnityEngine.UI;
using Titan.Match;
using Titan.Ui;
using Titan.Managers;
using Titan.GameStates;

namespace Titan.Ui
{
    public class TutorialTip_BoosterGlow3 : TutorialTip
    {

    }
}
