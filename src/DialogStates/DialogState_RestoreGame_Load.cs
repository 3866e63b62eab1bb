/*
 * Confirms replacing the current game with the downloaded cloud save. Yes loads that save, closes
 * this dialog, flags the restore dialog to close on its next update and refreshes the home screen;
 * No or escape only closes this dialog.
 */
using Titan.Ui;
using UnityEngine;
using Titan.Managers;

namespace Titan.DialogStates
{
	public class DialogState_RestoreGame_Load : DialogState
	{
		enum DialogAction_DialogState_RestoreGame_Load
		{
			Yes,
			No
		}
		
		[SerializeField]
		UiButton btn_yes;
		[SerializeField]
		UiButton btn_no;
		
		protected override void Awake ()
		{
			base.Awake ();
			
			btn_yes.BindEvent (UiButtonEventType.OnPointerClick, DialogAction_DialogState_RestoreGame_Load.Yes);
			btn_no.BindEvent (UiButtonEventType.OnPointerClick, DialogAction_DialogState_RestoreGame_Load.No);
		}
		
		public override void HandleUiEvent (object data)
		{
			if (data is DialogAction_DialogState_RestoreGame_Load) {
				DialogAction_DialogState_RestoreGame_Load action = (DialogAction_DialogState_RestoreGame_Load)data;
				switch (action) {
				// The home UI refresh comes last, after the load, so it shows the restored values;
				// its cast expects HomeGameState's controller to be a HomeUiController.
				case DialogAction_DialogState_RestoreGame_Load.Yes: 
					{
						// Load the downloaded cloud save
						GameManager.Instance.LoadDownloadedCloudGame ();
						
						GameManager.Instance.CloseCurrentDialog ();
						// Not show again
						DialogState_RestoreGame.CloseDialogWhenPossible ();
						
						// Refresh HomeScreen UI
						((GameStates.HomeUiController)Titan.GameStates.HomeGameState.Instance.UiController).RefreshHomeUi ();
					} break;
				case DialogAction_DialogState_RestoreGame_Load.No: 
					{
						OnNegative ();
					} break;
				}
			}
		}
		
		private void OnNegative ()
		{
			GameManager.Instance.CloseCurrentDialog ();
		}
		
		protected override void OnEscape ()
		{
			OnNegative ();
		}
	}

}
