/* Stand-in for UnityEngine's Debug: writes each message to standard error and hands it to Application.logMessageReceived with its LogType. */
using System;

namespace UnityEngine
{
	public static class Debug
	{
		/* The host's development-build setting. */
		public static bool isDebugBuild = true;

		public static void Log(object message) { Write(message, LogType.Log, ""); }
		public static void LogWarning(object message) { Write(message, LogType.Warning, ""); }
		public static void LogError(object message) { Write(message, LogType.Error, new System.Diagnostics.StackTrace(1, true).ToString()); }
		public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }

		public static void LogException(Exception exception)
		{
			string condition = exception.GetType().Name + ": " + exception.Message;
			Console.Error.WriteLine(exception);
			Application.CallLogCallback(condition, exception.StackTrace ?? "", LogType.Exception);
		}

		static void Write(object message, LogType type, string stackTrace)
		{
			string text = message == null ? "Null" : message.ToString();
			Console.Error.WriteLine(type == LogType.Log ? text : type + ": " + text);
			Application.CallLogCallback(text, stackTrace, type);
		}
	}
}
