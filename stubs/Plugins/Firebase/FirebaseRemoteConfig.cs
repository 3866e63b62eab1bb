/* Stand-in for Firebase Remote Config (the static API): the game's defaults, and a fetch that reads the "server" values from remote_config.json under persistentDataPath (an object of key to value; none fetched when the file is missing); activation makes the fetched values the answers. */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Firebase.RemoteConfig
{
	public struct ConfigValue
	{
		readonly string text;

		internal ConfigValue(string text) { this.text = text; }

		public string StringValue { get { return text ?? ""; } }
		public long LongValue { get { return long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long value) ? value : 0; } }
	}

	public class ConfigSettings
	{
		public bool IsDeveloperMode { get; set; }
	}

	public static class FirebaseRemoteConfig
	{
		static readonly object sync = new object();
		static Dictionary<string, string> defaults = new Dictionary<string, string>(), active = new Dictionary<string, string>(), fetched;

		public static ConfigSettings Settings { get; set; } = new ConfigSettings();

		public static void SetDefaults(IDictionary<string, object> defaults)
		{
			lock (sync)
				FirebaseRemoteConfig.defaults = defaults.ToDictionary(p => p.Key, p => Convert.ToString(p.Value, CultureInfo.InvariantCulture));
		}

		public static ConfigValue GetValue(string key)
		{
			lock (sync)
				return new ConfigValue(active.TryGetValue(key, out string value) || defaults.TryGetValue(key, out value) ? value : null);
		}

		public static Task FetchAsync(TimeSpan cacheExpiration)
		{
			return Task.Run(() =>
			{
				string file = PluginState.PathOf("remote_config.json");
				if (!File.Exists(file))
					return;
				Dictionary<string, JsonElement> values = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file));
				lock (sync)
					fetched = values.ToDictionary(p => p.Key, p => p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText());
			});
		}

		public static bool ActivateFetched()
		{
			lock (sync)
			{
				if (fetched == null)
					return false;
				active = fetched;
				fetched = null;
				return true;
			}
		}
	}
}
