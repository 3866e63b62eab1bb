/*
 * Confirms keeping the current game over the cloud save. Yes clears the cloud-save block, saves,
 * closes this dialog and flags the restore dialog to close on its next update; No or escape only
 * closes this dialog, without setting that flag.
 */
using Titan.Ui;
using UnityEngine;
using Titan.Managers;

namespace Titan.DialogStates
{
	public class DialogState_RestoreGame_Keep : DialogState
	{
		enum DialogAction_DialogState_RestoreGame_Keep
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
			
			btn_yes.BindEvent (UiButtonEventType.OnPointerClick, DialogAction_DialogState_RestoreGame_Keep.Yes);
			btn_no.BindEvent (UiButtonEventType.OnPointerClick, DialogAction_DialogState_RestoreGame_Keep.No);
		}

		public override void HandleUiEvent (object data)
		{
			if (data is DialogAction_DialogState_RestoreGame_Keep) {
				DialogAction_DialogState_RestoreGame_Keep action = (DialogAction_DialogState_RestoreGame_Keep)data;
				switch (action) {
				// The block is cleared before SaveGame is called, so this save runs with cloud
				// saving unblocked.
				case DialogAction_DialogState_RestoreGame_Keep.Yes: 
					{
						// Unblock saving 
						GlobalSettings.Instance.ShouldBlockCloudSaveGame = false;
						// Save game
						GameManager.Instance.SaveGame ();

						// CloseDialog
						GameManager.Instance.CloseCurrentDialog ();
						// Not show again
						DialogState_RestoreGame.CloseDialogWhenPossible ();
					} break;
				case DialogAction_DialogState_RestoreGame_Keep.No: 
					{
						OnNegative ();
					} break;
				}
			}
		}
		
		/// <summary>
		/// Shared by the No button and escape.
		/// </summary>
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
