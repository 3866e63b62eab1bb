/* Stand-in for Firebase App and Analytics: the dependencies are always available; analytics calls (user id, user properties, events with their parameters) are appended to firebase_analytics.log under persistentDataPath. */
using System;
using System.Globalization;
using System.Linq;

namespace Firebase
{
	/// <summary>
	/// Only Available exists here, and CheckDependencies always returns it; the SDK's status can
	/// also report missing, disabled or outdated dependencies.
	/// </summary>
	public enum DependencyStatus { Available }

	public class FirebaseApp
	{
		public static DependencyStatus CheckDependencies() { return DependencyStatus.Available; }
	}
}

namespace Firebase.Analytics
{
	public class Parameter
	{
		internal readonly string Text;

		public Parameter(string parameterName, long parameterValue) { Text = parameterName + "=" + parameterValue; }
		public Parameter(string parameterName, double parameterValue) { Text = parameterName + "=" + parameterValue.ToString(CultureInfo.InvariantCulture); }
		public Parameter(string parameterName, string parameterValue) { Text = parameterName + "=" + parameterValue; }
	}

	public static class FirebaseAnalytics
	{
		public static void SetUserId(string userId) { Write("user_id " + userId); }
		public static void SetUserProperty(string name, string property) { Write("user_property " + name + "=" + property); }
		public static void LogEvent(string name) { Write("event " + name); }
		public static void LogEvent(string name, params Parameter[] parameters) { Write("event " + name + " " + string.Join(" ", parameters.Select(p => p.Text))); }

		static void Write(string line) { PluginState.Append("firebase_analytics.log", DateTime.Now.ToString("s") + " " + line); }
	}
}
