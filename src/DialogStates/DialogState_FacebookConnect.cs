/*
 * Prompts a player who has not linked Facebook to connect, and limits how often that prompt
 * appears. Awake binds both buttons to enum values that come back through HandleUiEvent. There,
 * Connect starts the login and closes the dialog, and Exit only closes it. Entering the dialog
 * chooses which description and whether the free-gems badge to show. It then writes the open time
 * and show count that the static TryShow reads on its next call, so the two must stay in step.
 */
using Facebook.Unity;
using Titan.Managers;
using Titan.Ui;
using UnityEngine;
using System;

// ================================================================================================
namespace Titan.DialogStates {
// ================================================================================================

public class DialogState_FacebookConnect : DialogState {
// variables:

	[SerializeField]
	private UiButton btn_exit;
	
	[SerializeField]
	private UiButton btn_connect;

	[SerializeField]
	private GameObject description_notConnected;
	
	[SerializeField]
	private GameObject description_alreadyConnected;
	
	[SerializeField]
	private GameObject freeGems;
	
// functions:
// +++++++++++++++++++++++++++++++++++++++

	enum DialogAction_FacebookConnect {
		Exit, Connect
	}

// +++++++++++++++++++++++++++++++++++++++

	protected override void Awake() {
		base.Awake();
		btn_exit.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_FacebookConnect.Exit);
		btn_connect.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_FacebookConnect.Connect);
	}
	
	public override void OnEnterDialogState() {
		base.OnEnterDialogState();
		if(PlayerManager.Instance.CurrentPlayer.HasConnectedToFacebook) {
			description_alreadyConnected.SetActive(true);
			description_notConnected.SetActive(false);
			freeGems.SetActive(false);
		} else {
			description_alreadyConnected.SetActive(false);
			description_notConnected.SetActive(true);
			freeGems.SetActive(true);
		}
		
		// ToBinary keeps the DateTime kind, so FromBinary in TryShow gets back a local time that
		// can be compared with DateTime.Now.
		PlayerManager.Instance.CurrentPlayer.LastFacebookConnectDialogOpenTime = DateTime.Now.ToBinary();
		PlayerManager.Instance.CurrentPlayer.NumberOfFacebookConnectDialogShown++;
	}
	
	public override void HandleUiEvent(object data) {
		if(data is DialogAction_FacebookConnect) {
			switch((DialogAction_FacebookConnect)data) {
			case DialogAction_FacebookConnect.Connect:
				// Login is only started here; the dialog closes at once without waiting for its
				// outcome.
				FacebookManager.Instance.Login();
				GameManager.Instance.CloseCurrentDialog();
				break;
			case DialogAction_FacebookConnect.Exit:
				GameManager.Instance.CloseCurrentDialog();
				break;
			}
		}
	}
	
	public static void TryShow() {
		// Editor builds never see this prompt.
		if (BuildInfo.IsEditor())
			return;
		Player player = PlayerManager.Instance.CurrentPlayer;
		if(GameManager.Instance.CurrentDialogState == null && !player.HasConnectedToFacebook) {
			DateTime now = DateTime.Now;
			DateTime lastOpenedDialog = DateTime.FromBinary(player.LastFacebookConnectDialogOpenTime);
			// Show count 0 waits one hour since the last stamp and counts 1 and 2 wait 24 hours. A
			// count of 3 or more matches no branch, so the prompt stops appearing.
			if(player.NumberOfFacebookConnectDialogShown == 0) {
				if((now - lastOpenedDialog).TotalHours >= 1)
					GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_FacebookConnect);
			}
			else if(player.NumberOfFacebookConnectDialogShown == 1) {
				if((now - lastOpenedDialog).TotalHours >= 24)
					GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_FacebookConnect);
			}
			else if(player.NumberOfFacebookConnectDialogShown == 2) {
				if((now - lastOpenedDialog).TotalHours >= 24)
					GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_FacebookConnect);
			}
		}
	}
}

// ================================================================================================
} // Titan.DialogStates
