/*
 * Schedules, cancels and words Android local notifications by type. Each type's OS id is its enum
 * value plus one, and the enum value is recorded in GlobalSettings.Instance.LocalNotificationIds
 * so later cancels know what is pending. A requested delay is turned into a wall-clock time. If
 * that time falls between 22:00 and 08:00, the delay is recomputed so the notification fires at
 * the next 8 a.m. The message comes from a localized key picked by the type, with "<n>" replaced
 * by the player's next level.
 */
using System;
using UnityEngine;
using Titan.Notifications;
using Titan.Localization;

namespace Titan.Managers
{
  public class NotificationManager
  {
    // Use this for initialization
    public NotificationManager ()
    {
      // Order must match NotificationType, because SetNotification indexes this array with
      // (int)type.
      notificationKeys = new string[] {"NOTIFICATION_LIVES_FULL", "NOTIFICATION_REENGAGEMENT_COME_BACK_REWARD", "NOTIFICATION_LEVEL_X_IS_WAITING", "NOTIFICATION_TIME_TO_BREAK_BRICKS"};
    }

    public static NotificationManager Instance
    {
      get
      {
        if (instance == null)
        {
          instance = new NotificationManager ();
        }
        return instance;
      }
    }
    
    public void SendTestNotification()
    {
      LocalNotificationAndroid.SendNotification(1, 5, "Brick Lab", "Test notification", smallIconBackgroundColor, true, true, true, 
        "notify_icon_big", LocalNotificationAndroid.NotificationExecuteMode.Inexact);
    }

    public void TestCancelBadge()
    {
    }
    
    public void SetNotification(NotificationType type, long delayInSeconds)
    {   
      DateTime currentDate = DateTime.Now;
      currentDate = currentDate.AddSeconds(delayInSeconds);

      // Hours 8 through 21 count as daytime; for example, a 3600-second delay requested at 20:30
      // lands at 21:30 and is sent unchanged.
      if(currentDate.Hour >= 8 && currentDate.Hour < 22)
      {
        // The OS id is (int)type + 1, so LivesFull (0) becomes id 1; both cancel methods add the
        // same offset.
        LocalNotificationAndroid.SendNotification((int)type + 1, delayInSeconds, "Brick Lab", 
          GetLocalizedNotificationMessage(notificationKeys[(int)type]), 
          smallIconBackgroundColor, true, true, true, "notify_icon_big", LocalNotificationAndroid.NotificationExecuteMode.Inexact);
        // The list holds the enum value, not the OS id.
        GlobalSettings.Instance.LocalNotificationIds.Add((int)type);
      }
      else if(currentDate.Hour < 8)
      {
        // The target time is before 8 a.m., so the same calendar day at 08:00 is used; for
        // example, a time landing at 02:15 is rescheduled for 08:00 that morning, with the delay
        // measured again from now.
        DateTime notificationDate = new DateTime(currentDate.Year, currentDate.Month, currentDate.Day, 8, 00, 00);
        delayInSeconds = (long)(notificationDate - DateTime.Now).TotalSeconds;

        LocalNotificationAndroid.SendNotification((int)type + 1, delayInSeconds, "Brick Lab", 
          GetLocalizedNotificationMessage(notificationKeys[(int)type]), 
          smallIconBackgroundColor, true, true, true, "notify_icon_big", LocalNotificationAndroid.NotificationExecuteMode.Inexact);
        GlobalSettings.Instance.LocalNotificationIds.Add((int)type);
      }
      else
      {
        // From 22:00 onward the target moves to the next day's 08:00, so 23:10 becomes 08:00 the
        // following morning; AddDays carries month and year rollover.
        currentDate = currentDate.AddDays(1);
        DateTime notificationDate = new DateTime(currentDate.Year, currentDate.Month, currentDate.Day, 8, 00, 00);
        delayInSeconds = (long)(notificationDate - DateTime.Now).TotalSeconds;

        LocalNotificationAndroid.SendNotification((int)type + 1, delayInSeconds, "Brick Lab", 
          GetLocalizedNotificationMessage(notificationKeys[(int)type]), 
          smallIconBackgroundColor, true, true, true, "notify_icon_big", LocalNotificationAndroid.NotificationExecuteMode.Inexact);
        GlobalSettings.Instance.LocalNotificationIds.Add((int)type);
      }
    }

    public void CancelNotification(NotificationType type)
    {
      //Cancel from OS
      if(GlobalSettings.Instance.LocalNotificationIds.Contains((int)type))
      {
        LocalNotificationAndroid.CancelNotification((int)type + 1);
        GlobalSettings.Instance.LocalNotificationIds.Remove((int)type);
      }
    }

    public void CancelAllNotifications()
    {
      int notificationCount = GlobalSettings.Instance.LocalNotificationIds.Count;

      // Walks backwards so that RemoveAt does not shift the entries still to be visited.
      for(int i = notificationCount - 1; i >= 0; i--)
      {
        LocalNotificationAndroid.CancelNotification(GlobalSettings.Instance.LocalNotificationIds[i] + 1);
        GlobalSettings.Instance.LocalNotificationIds.RemoveAt(i);
      }
    }

    private string GetLocalizedNotificationMessage(string key)
    {
      string message = string.Empty;
      message = LocalizationManager.Get(key);
      // The placeholder becomes MaxLevelCompleted + 1, so 12 completed levels give "13"; this
      // needs PlayerManager's current player to be loaded.
      if(message.Contains("<n>"))
      {
        message = message.Replace("<n>", (PlayerManager.Instance.CurrentPlayer.MaxLevelCompleted + 1).ToString());
      }
      return message;
    }

    private static NotificationManager instance = null;

    private static string[] notificationKeys;

    /// <summary>
    /// Background colour for the small icon, passed with every notification.
    /// </summary>
    private Color32 smallIconBackgroundColor = new Color32(255, 107, 21, 255);
   
    public enum NotificationType
    {
      LivesFull = 0,
      ReEngagement3,
      ReEngagement2,
      ReEngagement1,
    }
  }
}
