/*
 * Confirms leaving a running match. Entering the dialog freezes scaled time, decides whether to
 * warn about losing a life, and saves the current level's data outside breakout mode. Yes returns
 * to the Home game state, and outside breakout mode it first clears the booster and the match's
 * collected coins and gems, then saves the game. No and Escape close the dialog, reset a SaveMe
 * dialog left underneath, and resume the match through the controller's SpeedUp, unless the
 * one-shot IgnoreTimeModifications flag was set.
 */
using Titan.GameStates;
using Titan.Managers;
using Titan.Ui;
using UnityEngine;
using UnityEngine.UI;

namespace Titan.DialogStates {

	public class DialogState_ConfirmMatchExit : DialogState 
	{
        private enum DialogAction_ConfirmMatchExit { Yes, No };
        /// <summary>
        /// One-shot flag set from outside: when true, the next negative exit skips mlc.SpeedUp and
        /// clears the flag, so it affects only one dismissal.
        /// </summary>
        private static bool ignoreTimeModifications = false;
        public static bool IgnoreTimeModifications { set { ignoreTimeModifications = value; } }

        [SerializeField] UiButton btn_yes;
        [SerializeField] UiButton btn_no;
		[SerializeField] Text txt_loseLife;

		/// <summary>
		/// Cached on entry from MatchGameState and used later by the Yes and No handlers, so
		/// OnEnterDialogState must run before any button event.
		/// </summary>
		private MatchLogicController mlc;

        protected override void Awake()
        {
            base.Awake();
            btn_yes.BindEvent( UiButtonEventType.OnPointerClick, DialogAction_ConfirmMatchExit.Yes);
            btn_no.BindEvent( UiButtonEventType.OnPointerClick, DialogAction_ConfirmMatchExit.No);
        }

        public override void OnEnterDialogState()
        {
            base.OnEnterDialogState();
			
			// Stops everything driven by scaled time while the dialog is open; resuming is left to
			// the No path's SpeedUp call or to the state switch.
			Time.timeScale = 0;
			
			mlc = (MatchLogicController)MatchGameState.Instance.LogicController;
			
			if( !LevelManager.Instance.IsBreakoutMode )
			{
				// The lose-life warning shows only when the level has actually started and is not
				// level 1; in breakout mode it is always hidden.
				if ( !mlc.LevelStarted || LevelManager.Instance.CurrentLevelId == 1 )
				{
					txt_loseLife.enabled = false;
				}
				else
				{
					txt_loseLife.enabled = true;
				}

				Titan.Levels.LevelData data = PlayerManager.Instance.CurrentPlayer.GetLevelData( LevelManager.Instance.CurrentLevelId );
				// Saves the level data as soon as the dialog opens, before the player chooses Yes
				// or No.
				data.TrySaveLevelData();
			}
			else
			{
				txt_loseLife.enabled = false;
			}
        }

        public override void HandleUiEvent(object data)
        {
            if (data is DialogAction_ConfirmMatchExit)
            {
                switch ((DialogAction_ConfirmMatchExit)data)
                {
                    case DialogAction_ConfirmMatchExit.Yes:
                        LevelManager levelManager = LevelManager.Instance;
						GameManager.Instance.CloseCurrentDialog();

						if( levelManager.IsBreakoutMode )
						{
                            GameManager.Instance.SwitchGameState(GameStateEnum.Home);
						}
						else
						{
							int previousLevelId = levelManager.CurrentLevelId;

							Titan.Levels.LevelData levelData = PlayerManager.Instance.CurrentPlayer.GetLevelData( previousLevelId );
							int nMatchesWithoutWinning = levelData.levelCompleted ? 0 : levelData.Analytics_replaysUntilFirstVictory;

							// The booster flag and the match's coin and gem counters are cleared
							// before switching to Home, so nothing carries over from the abandoned
							// match.
							mlc.BoosterActive = false;
							levelManager.MatchStatTracker.coinsCollected = 0;
							levelManager.MatchStatTracker.gemsCollected = 0;
							
							GameManager.Instance.SwitchGameState(GameStateEnum.Home);

							GameManager.Instance.SaveGame();
						}

                        

                        break;
                    case DialogAction_ConfirmMatchExit.No:
                        OnExitNegative();
                        break;
                }
            }
        }

        private void OnExitNegative()
        {
            GameManager gameManager = GameManager.Instance;
            gameManager.CloseCurrentDialog();

            // After this dialog closes, a SaveMe dialog may be on top again, and its time pressure
            // is reset with false.
            if (gameManager.IsDialogActive && gameManager.CurrentDialogState.thisDialogStateEnum == DialogStateEnum.DialogState_SaveMe)
            {
                ((DialogState_SaveMe)gameManager.CurrentDialogState).ResetTimePressure(false);
            }

            // The default path resumes the match; the flagged path only consumes the flag.
            if (!ignoreTimeModifications)
            {
                mlc.SpeedUp();
            }
            else
            {
                ignoreTimeModifications = false;
            }
        }

        protected override void OnEscape()
        {
            OnExitNegative();
        }
    }
}
