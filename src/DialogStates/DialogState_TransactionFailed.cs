/*
 * Shows a transaction-failed dialog whose single OK button, bound in Awake, closes it through
 * GameManager.
 */
using UnityEngine;

using Titan.Ui;
using Titan.Managers;

namespace Titan.DialogStates
{
	public class DialogState_TransactionFailed : DialogState
	{
		private enum DialogAction_TransactionFailed
		{
			Ok,
		}
		//
		[SerializeField] private UiButton btn_ok;
		//
		//
		////
		protected override void Awake()
		{
			base.Awake();
			btn_ok.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_TransactionFailed.Ok);
		}

		//
		public override void HandleUiEvent(object data)
		{
			// Any DialogAction_TransactionFailed value closes the dialog, since Ok is its only
			// member.
			if (data is DialogAction_TransactionFailed)
			{
				GameManager.Instance.CloseCurrentDialog();
			}
		}
	}
}
