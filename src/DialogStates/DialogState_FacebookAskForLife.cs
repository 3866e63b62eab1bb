/*
 * Ask-for-life variant of the send-life dialog: it asks the selected friends for lives. TryShow
 * opens it only when Facebook is initialized and logged in, and opens the connect dialog
 * otherwise.
 */
using Titan.Managers;

namespace Titan.DialogStates
{
    public class DialogState_FacebookAskForLife : DialogState_FacebookSendLife
    {
        protected override void OnSendOrAsk()
        {
            FacebookManager.Instance.AskForLife( friendsSelected );
        }
		
		public static void TryShow()
		{
            if (Facebook.Unity.FB.IsInitialized && Facebook.Unity.FB.IsLoggedIn) 
 			{
				GameManager.Instance.OpenDialog( DialogStateEnum.DialogState_FacebookAskForLife );
			}
			else
			{
				GameManager.Instance.OpenDialog( DialogStateEnum.DialogState_FacebookConnect );
			}
		}
    }
}
