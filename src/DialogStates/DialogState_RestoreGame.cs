/*
 * Offers a choice between a downloaded cloud save and the current game. OpenDialogAsap stores the
 * cloud save's summary in static fields and opens the dialog at once only on the main screen while
 * no tutorial is showing; otherwise the pending flag waits for a later TryShow. On entry the
 * stored values fill the texts. Both buttons open a confirmation dialog, whose Yes calls
 * CloseDialogWhenPossible so this dialog closes itself on its next update.
 */
using UnityEngine;
using System;
using Titan.Localization;
using Titan.Ui;
using Titan.Managers;
using Titan.GameStates;
namespace Titan.DialogStates
{
	using Titan.Levels;
	using UnityEngine.UI;

	public class DialogState_RestoreGame : DialogState
	{
		/// <summary>
		/// SetLevelText replaces "&lt;n&gt;" in this key's localized text with the stored level
		/// number.
		/// </summary>
		private const string LEVEL_ID = "LEVEL_ID";

		enum DialogAction_RestoreGame
		{
			LoadGame,
			KeepPlaying
		}

		[SerializeField]
		UiButton btn_loadGame;
		[SerializeField]
		UiButton btn_keepPlaying;
		[SerializeField]
		Text cloud_primaryCurrency;
		[SerializeField]
		Text cloud_secondaryCurrency;
		[SerializeField]
		Text cloud_maxLevel;
		[SerializeField]
		Text cloud_lastPlayedDate;
		[SerializeField]
		Text cloud_lastPlayedLabel;
		[SerializeField]
		LocalizationFontType levelFontType;
		
		protected override void Awake ()
		{
			base.Awake ();

			btn_loadGame.BindEvent (UiButtonEventType.OnPointerClick, DialogAction_RestoreGame.LoadGame);
			btn_keepPlaying.BindEvent (UiButtonEventType.OnPointerClick, DialogAction_RestoreGame.KeepPlaying);
		}

		public override void OnEnterDialogState ()
		{
			base.OnEnterDialogState ();
			
			// The font is set before the level text is filled in.
			cloud_maxLevel.font = LocalizationManager.Get (levelFontType);
			SetLevelText ();
			cloud_primaryCurrency.text = primaryCurrency.ToString ();
			cloud_secondaryCurrency.text = secondaryCurrency.ToString ();

			// Show lastPlayedDate
			if (lastPlayedDate != string.Empty) {
				cloud_lastPlayedDate.enabled = true;
				cloud_lastPlayedDate.text = lastPlayedDate;
				cloud_lastPlayedLabel.enabled = true;
			} else {
				cloud_lastPlayedDate.enabled = false;
				cloud_lastPlayedLabel.enabled = false;
			}
		}

		public override void UpdateDialogState ()
		{
			base.UpdateDialogState ();
			
			// The request comes from a confirmation dialog opened above this one; resetting the
			// flag keeps later openings from closing at once.
			if (closeDialog) {
				GameManager.Instance.CloseCurrentDialog ();
				closeDialog = false;
			}
		}

		public override void HandleUiEvent (object data)
		{
			if (data is DialogAction_RestoreGame) {
				DialogAction_RestoreGame action = (DialogAction_RestoreGame)data;
				switch (action) {
				case DialogAction_RestoreGame.LoadGame: 
						{
							LoadCloudGame ();
						} break;
				case DialogAction_RestoreGame.KeepPlaying: 
						{
							KeepCurrentGame ();
						} break;
				}
			}
		}
		
		/// <summary>
		/// Static so OpenDialogAsap can stage the data without an instance; OnEnterDialogState and
		/// SetLevelText read it.
		/// </summary>
		static bool shouldOpenDialog = false;
		static int maxLevel = 0;
		static long primaryCurrency = 0;
		static long secondaryCurrency = 0;
		static string lastPlayedDate = string.Empty;
		static bool closeDialog = false;
		
		private void LoadCloudGame ()
		{
			GameManager.Instance.OpenDialog (DialogStateEnum.DialogState_RestoreGame_Load);
		}
		
		private void KeepCurrentGame ()
		{
			GameManager.Instance.OpenDialog (DialogStateEnum.DialogState_RestoreGame_Keep);
		}

		/// <summary>
		/// Escape counts as keeping the current game and still asks for confirmation.
		/// </summary>
		protected override void OnEscape ()
		{
			KeepCurrentGame ();
		}
		
		public static void CloseDialogWhenPossible ()
		{
			closeDialog = true;
		}
		
		public static void OpenDialogAsap (int maxLevel, long primaryCurrency, long secondaryCurrency, string lastPlayedDate)
		{
			// The stored level is one above the given max, capped at the level count: with 50
			// levels, 41 becomes 42 and 50 stays 50.
			DialogState_RestoreGame.maxLevel = Mathf.Min (maxLevel + 1, LevelManager.Instance.NumberOfLevels);
			DialogState_RestoreGame.primaryCurrency = primaryCurrency;
			DialogState_RestoreGame.secondaryCurrency = secondaryCurrency;
			DialogState_RestoreGame.lastPlayedDate = lastPlayedDate;
			
			shouldOpenDialog = true;
			
			// If we are not in Main Screen, Dialog should not appear
			if (GameManager.Instance.CurrentGameStateEnum == GameStateEnum.MainScreen) {
				// If we are doing the tutorial, dialog should not appear
				bool isTutorialShowing = ((HomeUiController)HomeGameState.Instance.UiController).IsTutorialBreakoutUnlockedShowing ();
				if (!isTutorialShowing) {
					TryShow ();
				}
			}
		}
		
		public static void TryShow ()
		{
			if (shouldOpenDialog == false) {
				return;
			}

			// Clearing the flag before opening means each OpenDialogAsap call opens the dialog at
			// most once.
			shouldOpenDialog = false;
			GameManager.Instance.OpenDialog (DialogStateEnum.DialogState_RestoreGame);
		}
		
		private void SetLevelText ()
		{
			string levelText = LocalizationManager.Get (LEVEL_ID);
			cloud_maxLevel.text = levelText.Replace ("<n>", maxLevel.ToString ());
		}
	
	}

}
