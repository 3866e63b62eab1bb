/*
 * The base of every dialog: a prefab with its own camera that GameManager opens, stacks and closes.
 * GameManager sets thisDialogStateEnum, runs UpdateDialogState/LateUpdateDialogState every frame while
 * the dialog is on top (the game state waits when pausesGameState) and hands it the UI events.
 * The Android back key reaches the top dialog's OnEscape, which closes it unless the dialog says otherwise.
 */
using Titan.Managers;
using UnityEngine;

namespace Titan.DialogStates
{
	public abstract class DialogState : MonoBehaviour
	{
		public DialogStateEnum thisDialogStateEnum;

		public bool pausesGameState;

		[SerializeField]
		private Camera dialogCamera;

		protected virtual void Awake()
		{
		}

		public virtual void OnEnterDialogState()
		{
		}

		public virtual void UpdateDialogState()
		{
			if (GameManager.IsEscapeButtonPressed())
			{
				OnEscape();
			}
		}

		public virtual void LateUpdateDialogState()
		{
		}

		public virtual void OnExitDialogState()
		{
		}

		public virtual void HandleUiEvent(object data)
		{
		}

		protected virtual void OnEscape()
		{
			GameManager.Instance.CloseCurrentDialog();
		}

		public void SetDialogCameraDepth(int depth)
		{
			dialogCamera.depth = depth;
		}
	}
}
