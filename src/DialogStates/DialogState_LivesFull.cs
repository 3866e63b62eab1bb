/*
 * A notice with one OK button whose enum payload, bound in `Awake`, reaches `HandleUiEvent`, which
 * closes the current dialog; payloads of any other type are ignored.
 */
namespace Titan.DialogStates
{
  using Ui;
  using Managers;
  using UnityEngine;

  public class DialogState_LivesFull : DialogState
  {
    [SerializeField]
		private UiButton btn_ok;

    private enum DialogAction_LivesFull { Ok }

    protected override void Awake()
		{
			base.Awake();
			this.btn_ok.BindEvent(UiButtonEventType.OnPointerClick, DialogAction_LivesFull.Ok); 
		}

    public override void HandleUiEvent(object data)
		{
			if (data is DialogAction_LivesFull)
			{
				var dialogAction = (DialogAction_LivesFull) data;
				switch (dialogAction)
				{
					case DialogAction_LivesFull.Ok:
						GameManager.Instance.CloseCurrentDialog();
						break;
				}
			}
		}
  }
}
