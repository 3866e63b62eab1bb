/*
 * Brings players back: on Home and on resume it opens the welcome-back reward after a long absence,
 * else the daily reward once per calendar day while the remote daily_reward_enabled is on; when the app
 * is left it schedules the three re-engagement notifications (the last one announces the welcome-back reward).
 */
using System;
using Titan.Managers;
using UnityEngine;

namespace Titan.Retention
{
	public class RetentionController : MonoBehaviour
	{
		private const long DAY_SECONDS = 24 * 60 * 60;
		private const int REENGAGEMENT_REWARD_ABSENCE_DAYS = 7;

		public bool TryToDisplayDailyRewardDialog()
		{
			GameManager gameManager = GameManager.Instance;
			Player player = PlayerManager.Instance.CurrentPlayer;
			if (gameManager.SpecificDialogOpened(DialogStateEnum.DialogState_DailyReward) || gameManager.SpecificDialogOpened(DialogStateEnum.DialogState_ReEngagementReward))
			{
				return false;
			}

			if (player.TimeOfLastActivity != 0 && (DateTime.Now - DateTime.FromBinary(player.TimeOfLastActivity)).TotalDays >= REENGAGEMENT_REWARD_ABSENCE_DAYS)
			{
				gameManager.OpenDialog(DialogStateEnum.DialogState_ReEngagementReward);
				return true;
			}

			if (RemoteConfig.Instance.values.daily_reward_enabled != 0 && DateTime.FromBinary(player.PreviousDailyRewardCollectionTime).Date < DateTime.Now.Date)
			{
				player.PreviousDailyRewardCollectionTime = DateTime.Now.ToBinary();
				gameManager.SaveGame();
				gameManager.OpenDialog(DialogStateEnum.DialogState_DailyReward);
				return true;
			}
			return false;
		}

		public void SetReEngagementNotifications()
		{
			NotificationManager.Instance.SetNotification(NotificationManager.NotificationType.ReEngagement1, DAY_SECONDS);
			NotificationManager.Instance.SetNotification(NotificationManager.NotificationType.ReEngagement2, 3 * DAY_SECONDS);
			NotificationManager.Instance.SetNotification(NotificationManager.NotificationType.ReEngagement3, REENGAGEMENT_REWARD_ABSENCE_DAYS * DAY_SECONDS);
		}

		public void CollectReward()
		{
			PlayerManager.Instance.CurrentPlayer.TimeOfLastActivity = DateTime.Now.ToBinary();
			GameManager.Instance.SaveGame();
		}
	}
}
