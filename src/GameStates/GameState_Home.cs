/*
 * Defines the base game state, which pairs a logic controller with a UI controller and forwards
 * lifecycle calls to them, plus the home state. Controllers attach through the Register methods,
 * which must happen before OnEnterGameState runs. Entering starts logic before UI, and exiting
 * stops them in reverse order. Update drives only logic, while LateUpdate updates the UI and then
 * runs the logic's late step.
 */
using UnityEngine;
using UnityEngine.UI;


using Titan;
using Titan.Ui;
using Titan.Managers;
using Titan.Localization;
using Titan.DialogStates;

namespace Titan.GameStates
{
    public abstract class GameState
    {
        protected UiController uiController;
        protected LogicController logicController;

        public UiController UiController => uiController; 
        public LogicController LogicController => logicController;


        public virtual void OnEnterGameState()
        {
            logicController.OnEnterGameState();
            uiController.OnEnterGameState();
        }

        public virtual void OnExitGameState()
        {
            uiController.OnExitGameState();
            logicController.OnExitGameState();
        }

        public virtual void UpdateGameState()
        {
            logicController.UpdateGameState();
        }

        public virtual void LateUpdateGameState()
        {
            uiController.UpdateGameState();
            logicController.LateUpdateGameState();
        }

        public virtual void RegisterUiController(UiController uiController)
        {
            this.uiController = uiController;
        }

        public virtual void RegisterLogicController(LogicController logicController)
        {
            this.logicController = logicController;
        }
    }




    public class HomeGameState : GameState
    {
        private static HomeGameState instance = null;
        public static HomeGameState Instance => instance;
        

        /// <summary>
        /// Each construction replaces the static instance that HomeLogicController uses to register
        /// itself, so the state must exist before its controllers register.
        /// </summary>
        public HomeGameState()
        {
            instance = this; 
        }

        public override void OnEnterGameState()
        {
            base.OnEnterGameState();
        }

        public override void OnExitGameState()
        {
            base.OnExitGameState();
        }
    }
}
