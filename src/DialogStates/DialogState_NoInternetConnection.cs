/*
 * A notice whose OK button and the escape key both take the same path: refresh the purchase
 * connection, then close the current dialog.
 */
namespace Titan.DialogStates
{
  using Managers;
  using Ui;
  using UnityEngine;

  public class DialogState_NoInternetConnection : DialogState
  {
    [SerializeField]
		private UiButton btn_ok;

    private enum DialogAction_NoInternetConnection { Ok }

    protected override void Awake()
		{
			base.Awake();
			this.btn_ok.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_NoInternetConnection.Ok); 
		}

    public override void HandleUiEvent(object data)
		{
			if (data is DialogAction_NoInternetConnection)
			{
				var dialogAction = (DialogAction_NoInternetConnection) data;
				switch (dialogAction)
				{
					case DialogAction_NoInternetConnection.Ok:
						RefreshAndClose();
						break;
				}
			}
		}

    /// <summary>
    /// The refresh is requested before closing, so leaving the notice by either route retries the
    /// connection.
    /// </summary>
    private void RefreshAndClose()
		{
			IabManager.Instance.RefreshConnection();
			GameManager.Instance.CloseCurrentDialog();
		}

    protected override void OnEscape()
		{
			RefreshAndClose();
		}
  }
}
