/*
 * Asks the player to confirm leaving the app. Yes closes the dialog and sends the Android activity
 * to the background, while No only closes the dialog.
 */
using Titan.Managers;
using Titan.Ui;
using UnityEngine;

namespace Titan.DialogStates {
	public class DialogState_ConfirmAppExit : DialogState 
	{
		private enum DialogAction_ConfirmAppExit { Yes, No };
		
		[SerializeField] UiButton btn_yes;
		[SerializeField] UiButton btn_no;

        protected override void Awake()
        {
            base.Awake();
            btn_yes.BindEvent( UiButtonEventType.OnPointerClick, DialogAction_ConfirmAppExit.Yes);
            btn_no.BindEvent( UiButtonEventType.OnPointerClick, DialogAction_ConfirmAppExit.No);
        }
		
        public override void HandleUiEvent(object data)
        {
            if (data is DialogAction_ConfirmAppExit)
            {
                switch ((DialogAction_ConfirmAppExit)data)
                {
                    case DialogAction_ConfirmAppExit.Yes:
                        // The dialog is closed first so it is no longer on screen when the app is
                        // brought back to the front.
                        GameManager.Instance.CloseCurrentDialog();
						MinimizeAndroidApp();
                        break;
                    case DialogAction_ConfirmAppExit.No:
                        GameManager.Instance.CloseCurrentDialog();
                        break;
                }
            }
        }
		
		void MinimizeAndroidApp()
		{
			// Calls moveTaskToBack(true) on UnityPlayer.currentActivity through the Java bridge,
			// and if any step throws, the catch quits the application instead.
			try
			{
			AndroidJavaClass player = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" );
			AndroidJavaObject currentActivity = player.GetStatic<AndroidJavaObject>( "currentActivity" );
			currentActivity.Call<bool>( "moveTaskToBack", true );
			}
			catch { Application.Quit(); }
		}
	}
}
