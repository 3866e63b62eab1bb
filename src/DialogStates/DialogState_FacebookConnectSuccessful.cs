/*
 * Confirms a finished Facebook connection and hands control back to the dialog underneath.
 * Entering picks the description from the player's HasConnectedToFacebook flag. Continue and
 * Escape both lead to CloseAndRefreshFriends, so the friend refresh runs whichever way the dialog
 * is left.
 */
using Titan.Managers;
using Titan.Ui;
using UnityEngine;

// ================================================================================================
namespace Titan.DialogStates {
// ================================================================================================

public class DialogState_FacebookConnectSuccessful : DialogState {
// variables:

	[SerializeField]
	private UiButton btn_continue;
	
	[SerializeField]
	private GameObject description_notConnected;
	
	[SerializeField]
	private GameObject description_alreadyConnected;
	
	[SerializeField]
	private GameObject freeGems;
	
	[SerializeField]
	private Audio.AudioObject ao_getCurrency;

// functions:
// +++++++++++++++++++++++++++++++++++++++

	enum DialogAction_FacebookConnectSuccessful {
		Continue
	}

// +++++++++++++++++++++++++++++++++++++++

	protected override void Awake() {
		base.Awake();
		btn_continue.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_FacebookConnectSuccessful.Continue);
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
			// The currency sound plays only when the flag is still false, alongside the free-gems
			// badge.
			ao_getCurrency.Play();
		}
	}
	
	public override void HandleUiEvent(object data) {
		if(data is DialogAction_FacebookConnectSuccessful) {
			switch((DialogAction_FacebookConnectSuccessful)data) {
			case DialogAction_FacebookConnectSuccessful.Continue:
				CloseAndRefreshFriends();
				break;
			}
		}
	}
	
	/// <summary>
	/// Closing comes first, so CurrentDialogState is read as GameManager reports it once this
	/// dialog is gone. That dialog is told to reload friends only in the Match game state and only
	/// if it is one of the four pre- and post-match dialogs listed. Any other dialog, or none, is
	/// left alone.
	/// </summary>
	private void CloseAndRefreshFriends() {
		GameManager gm = GameManager.Instance;
		gm.CloseCurrentDialog();
		DialogState ds = gm.CurrentDialogState;
		if(gm.CurrentGameStateEnum == GameStateEnum.Match && ds != null) {
			switch(ds.thisDialogStateEnum) {
			case DialogStateEnum.DialogState_PreMatch:
				((DialogState_PreMatch)ds).ConnectedWithFacebookRefreshFriends();
				break;
			case DialogStateEnum.DialogState_LevelTree_Postmatch:
				((DialogState_LevelTree_Postmatch)ds).ConnectedWithFacebookRefreshFriends();
				break;
			case DialogStateEnum.DialogState_Breakout_PreMatch:
				((DialogState_Breakout_PreMatch)ds).ConnectedWithFacebookRefreshFriends();
				break;
			case DialogStateEnum.DialogState_Breakout_Postmatch:
				((DialogState_Breakout_Postmatch)ds).ConnectedWithFacebookRefreshFriends();
				break;
			default:
				break;
			}
		}
	}
	
	/// <summary>
	/// Escape takes the same route as the Continue button.
	/// </summary>
	protected override void OnEscape() {
		CloseAndRefreshFriends();
	}
}

// ================================================================================================
} // Titan.DialogStates
