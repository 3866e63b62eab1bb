/*
 * Every dialog of the game. A value's name is its prefab's name under Resources/DialogStateObjects
 * and its number indexes GameManager's dialog array, sized by Count.
 */
namespace Titan.Managers
{
	public enum DialogStateEnum
	{
		DialogState_BoosterUnlocked,
		DialogState_Breakout_Postmatch,
		DialogState_Breakout_PreMatch,
		DialogState_BuyBooster,
		DialogState_CoinShop,
		DialogState_ConfirmAppExit,
		DialogState_ConfirmMatchExit,
		DialogState_DailyReward,
		DialogState_EnergyRefill,
		DialogState_FacebookAskForLife,
		DialogState_FacebookConnect,
		DialogState_FacebookConnectSuccessful,
		DialogState_FacebookLeaderboard,
		DialogState_FacebookSendLife,
		DialogState_GemShop,
		DialogState_Inbox,
		DialogState_LevelTree_Postmatch,
		DialogState_LivesFull,
		DialogState_NoInternetConnection,
		DialogState_PayingUserSpecialOffer,
		DialogState_PreMatch,
		DialogState_PurchaseComplete,
		DialogState_RateThisApp,
		DialogState_ReEngagementReward,
		DialogState_RestoreGame,
		DialogState_RestoreGame_Keep,
		DialogState_RestoreGame_Load,
		DialogState_SaveMe,
		DialogState_Settings,
		DialogState_StarterPack,
		DialogState_TransactionFailed,
		DialogState_UpdateAvailable,
		DialogState_UpsaleOffer,
		DialogState_WatchVideo,
		DialogGameplayFail,
		Count
	}
}
