/* Stand-in for the phone's local notifications (Titan.Notifications.LocalNotificationAndroid): scheduled notifications, with their due time, are listed in notifications.json under persistentDataPath; sending one with the id of a scheduled one replaces it, cancelling removes it. */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Titan.Notifications
{
	public static class LocalNotificationAndroid
	{
		public enum NotificationExecuteMode { Inexact }

		class Scheduled
		{
			public int id;
			public string due, title, message;
		}

		const string File = "notifications.json";

		public static void SendNotification(int id, long delay, string title, string message, Color32 smallIconBgColor, bool sound, bool vibrate, bool lights, string bigIcon, NotificationExecuteMode executeMode)
		{
			Change(id, list => list.Add(new Scheduled { id = id, due = DateTime.Now.AddSeconds(delay).ToString("s"), title = title, message = message }));
		}

		public static void CancelNotification(int id) { Change(id, list => { }); }

		static void Change(int id, Action<List<Scheduled>> change)
		{
			lock (PluginState.Sync)
			{
				List<Scheduled> list = PluginState.Load<List<Scheduled>>(File);
				list.RemoveAll(n => n.id == id);
				change(list);
				PluginState.Save(File, list);
			}
		}
	}
}
