using UnityEngine;
using UnityEngine.UI;
using Titan.Match;
using Titan.Match.Monitors;
using Titan.Ui;
using Titan.Analytics;
using Titan.Sound;
using Titan.Managers;
using Titan.Simulation.Spawners;
using Titan.Simulation.Database;
using Titan.BrickLogic;
using Titan.BrickLogic.Addons;
using Titan.GameStates;

namespace Titan.Ui
{
    public class TutorialTip_BoosterGlow2 : TutorialTip
    {

    }
}
