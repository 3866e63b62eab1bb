/* Stand-in for what the native SDKs do for every service: keep each one's state in a JSON file under Application.persistentDataPath, and hand their answers back to the game on the main thread one frame later (PluginCallbacks), as the native-to-Unity bridge does. */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.Json;
using UnityEngine;

[assembly: InternalsVisibleTo("Titan.Tests")]

static class PluginState
{
	static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

	/* Held while a state file is read, changed and written, since answers are made on several threads. */
	internal static readonly object Sync = new object();

	internal static string PathOf(string file)
	{
		string path = Path.Combine(Application.persistentDataPath, file);
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		return path;
	}

	internal static T Load<T>(string file) where T : new()
	{
		string path = PathOf(file);
		/* A state that the save folder does not hold yet starts from the one shipped beside the game, if any. */
		if (!File.Exists(path))
			path = Path.Combine(AppContext.BaseDirectory, file);
		return File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path), options) ?? new T() : new T();
	}

	internal static void Save(string file, object state)
	{
		File.WriteAllText(PathOf(file), JsonSerializer.Serialize(state, options));
	}

	internal static void Append(string file, string line)
	{
		lock (Sync)
			File.AppendAllText(PathOf(file), line + Environment.NewLine);
	}
}

/* Runs posted SDK answers in its Update, on the main thread, the frame after they were posted. */
class PluginCallbacks : MonoBehaviour
{
	static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
	static PluginCallbacks pump;

	internal static void Post(Action answer)
	{
		if (pump == null)
		{
			GameObject go = new GameObject("PluginCallbacks");
			DontDestroyOnLoad(go);
			pump = go.AddComponent<PluginCallbacks>();
		}
		queue.Enqueue(answer);
	}

	void Update()
	{
		for (int n = queue.Count; n > 0 && queue.TryDequeue(out Action answer); n--)
			answer();
	}
}
