/* Stand-in for the web log server client: the log that would be uploaded is appended, with its user and time, to weblog.txt under persistentDataPath; nothing goes over the network. */
using System;

public static class BravivexWebLogger
{
	public static void LogOnWeb(string userName, string content)
	{
		PluginState.Append("weblog.txt", "--- " + DateTime.Now.ToString("s") + " " + userName + Environment.NewLine + content);
	}
}
