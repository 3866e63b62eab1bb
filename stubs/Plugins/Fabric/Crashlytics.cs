/* Stand-in for Fabric Crashlytics: each log line goes to standard error and is appended to crashlytics.log under persistentDataPath. */
using System;

namespace Fabric.Crashlytics
{
	public static class Crashlytics
	{
		public static void Log(string message)
		{
			Console.Error.WriteLine("Crashlytics: " + message);
			PluginState.Append("crashlytics.log", DateTime.Now.ToString("s") + " " + message);
		}
	}
}
