/*
 * Shared helpers: one random generator and one StringBuilder for the whole game, the device's id,
 * times as text and numbers with their digits grouped by spaces ("12 500").
 */
using System;
using System.IO;
using UnityEngine;

namespace Titan
{
	public static class Utility
	{
		private const string DEVICE_ID_FILENAME = "device_id.txt";

		public static readonly System.Random Random = new System.Random();
		public static readonly System.Text.StringBuilder StringBuilder = new System.Text.StringBuilder();

		private static string deviceId;

		/// <summary>
		/// An id made once for this device and kept under persistentDataPath, so it stays the same across runs.
		/// </summary>
		public static string GetAndroidUniqueDeviceId()
		{
			if (deviceId == null)
			{
				string path = Path.Combine(Application.persistentDataPath, DEVICE_ID_FILENAME);
				deviceId = File.Exists(path) ? File.ReadAllText(path).Trim() : "";
				if (deviceId.Length == 0)
				{
					deviceId = Guid.NewGuid().ToString("N");
					File.WriteAllText(path, deviceId);
				}
			}
			return deviceId;
		}

		/// <summary>
		/// Seconds as "m:ss", or "h:mm:ss" from an hour on; below zero counts as zero.
		/// </summary>
		public static string GetTimeString(float seconds)
		{
			TimeSpan time = TimeSpan.FromSeconds(Math.Ceiling(Math.Max(0f, seconds)));
			return time.TotalHours >= 1 ? string.Format("{0}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds) : string.Format("{0}:{1:00}", time.Minutes, time.Seconds);
		}

		/// <summary>
		/// Groups the digits of every number in the text by three with spaces: "1234567" gives "1 234 567".
		/// </summary>
		public static string SpacingForNumbers(this string text)
		{
			var result = new System.Text.StringBuilder(text.Length + text.Length / 3);
			for (int i = 0; i < text.Length; i++)
			{
				result.Append(text[i]);
				if (char.IsDigit(text[i]))
				{
					int digitsAfter = 0;
					while (i + 1 + digitsAfter < text.Length && char.IsDigit(text[i + 1 + digitsAfter]))
					{
						digitsAfter++;
					}
					if (digitsAfter > 0 && digitsAfter % 3 == 0)
					{
						result.Append(' ');
					}
				}
			}
			return result.ToString();
		}
	}
}
