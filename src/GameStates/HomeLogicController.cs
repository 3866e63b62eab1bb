/*
 * Drives the home screen's logic. On entry it keeps the menu music running, resets the level-fail
 * replay counter, fetches app requests and unloads loaded levels, and each frame it opens the exit
 * confirmation when escape is pressed.
 */
using UnityEngine;

using Titan.Managers;
using Titan.DialogStates;

namespace Titan.GameStates
{
    public class HomeLogicController : LogicController
    {
        public HomeLogicController() : base() { }
        public override void OnEnterGameState()
        {
            // Checked first so returning home does not restart music that is already playing.
            if (!AudioManager.Instance.globalAudioObjects.mainMenuMusicAO.IsMusicPlaying())
            {
                AudioManager.Instance.globalAudioObjects.mainMenuMusicAO.Play();
            }

            DialogState_LevelTree_Postmatch.LevelFailReplays = 0;

            FacebookManager.Instance.GetAllAppRequests();
            LevelManager.Instance.UnloadAllLevels();
        }

        public override void OnExitGameState()
        {

        }

        protected override void RegisterToGameState()
        {
            HomeGameState.Instance.RegisterLogicController(this);
        }

        public override void UpdateGameState()
        {
            base.UpdateGameState();
            
            if(GameManager.IsEscapeButtonPressed())
            {
                GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_ConfirmAppExit);
            }
        }
    }
}
