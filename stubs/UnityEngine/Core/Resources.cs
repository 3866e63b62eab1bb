/* Stand-in for UnityEngine's Resources: Load reads Resources/<path>.json (a prefab or an asset) or, for a TextAsset, <path>.txt beside the game assembly; the same path gives the same asset until UnloadAsset. */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// Load checks the cache first and skips an entry that has been destroyed, then reads the file;
	/// Serialization.LoadAsset puts a built asset into the cache before it fills the asset's
	/// fields.
	/// </summary>
	public static class Resources
	{
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
		static readonly JsonDocumentOptions options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path, Type type)
		{
			Object asset = LoadAsset(path, type == typeof(TextAsset));
			if (asset is GameObject go && typeof(Component).IsAssignableFrom(type))
				return go.GetComponent(type);
			return type.IsInstanceOfType(asset) ? asset : null;
		}

		static Object LoadAsset(string path, bool text)
		{
			string key = (text ? "text:" : "") + path;
			if (cache.TryGetValue(key, out Object asset) && asset)
				return asset;
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path), name = Path.GetFileName(path);
			if (text)
			{
				string found = File.Exists(file + ".txt") ? file + ".txt" : File.Exists(file + ".json") ? file + ".json" : null;
				return found == null ? null : cache[key] = new TextAsset(File.ReadAllText(found)) { name = name };
			}
			if (!File.Exists(file + ".json"))
				return null;
			using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file + ".json"), options))
				return Serialization.LoadAsset(doc.RootElement, name, o => cache[key] = o);
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (KeyValuePair<string, Object> p in new List<KeyValuePair<string, Object>>(cache))
				if (ReferenceEquals(p.Value, assetToUnload))
					cache.Remove(p.Key);
		}
	}
}
