/* Stand-in for the Firebase Realtime Database: one JSON tree in firebase_database.json under persistentDataPath, read and written by path. Reads answer as the SDK does: whole numbers boxed as long, objects as Dictionary<string,object>, a missing node as null; tasks complete on a thread-pool thread, in the order they were asked, as the SDK keeps a client's reads after its own writes. */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Firebase.Database
{
	public class FirebaseDatabase
	{
		static FirebaseDatabase instance;

		public static FirebaseDatabase DefaultInstance { get { return instance ??= new FirebaseDatabase(); } }

		public DatabaseReference RootReference { get { return new DatabaseReference(new string[0]); } }
	}

	public class DataSnapshot
	{
		internal DataSnapshot(object value) { Value = value; }
		public object Value { get; private set; }
	}

	public class DatabaseReference
	{
		const string File = "firebase_database.json";
		static readonly object order = new object();
		static Task last = Task.CompletedTask;
		readonly string[] path;

		internal DatabaseReference(string[] path) { this.path = path; }

		public DatabaseReference Child(string pathString)
		{
			// Segments are not checked in this stub, while the SDK throws on a path that holds
			// '.', '#', '$', '[' or ']'.
			return new DatabaseReference(path.Concat(pathString.Split('/', System.StringSplitOptions.RemoveEmptyEntries)).ToArray());
		}

		static Task<T> InOrder<T>(Func<T> work)
		{
			lock (order)
			{
				Task<T> next = last.ContinueWith(_ => work(), TaskScheduler.Default);
				last = next;
				return next;
			}
		}

		public Task<DataSnapshot> GetValueAsync()
		{
			return InOrder(() =>
			{
				lock (PluginState.Sync)
				{
					JsonNode node = Load();
					foreach (string key in path)
						node = (node as JsonObject)?[key];
					return new DataSnapshot(ToValue(node));
				}
			});
		}

		/// <summary>
		/// Any object is serialized by System.Text.Json from its public properties, while the SDK
		/// accepts only strings, numbers, booleans, dictionaries and lists.
		/// </summary>
		public Task SetValueAsync(object value)
		{
			return InOrder(() =>
			{
				lock (PluginState.Sync)
				{
					JsonObject root = Load(), node = root;
					for (int i = 0; i < path.Length - 1; i++)
					{
						if (!(node[path[i]] is JsonObject next))
							node[path[i]] = next = new JsonObject();
						node = next;
					}
					if (value == null)
						node.Remove(path[^1]);
					else
						node[path[^1]] = JsonSerializer.SerializeToNode(value);
					System.IO.File.WriteAllText(PluginState.PathOf(File), root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
					return true;
				}
			});
		}

		static JsonObject Load()
		{
			string file = PluginState.PathOf(File);
			return System.IO.File.Exists(file) ? JsonNode.Parse(System.IO.File.ReadAllText(file)) as JsonObject ?? new JsonObject() : new JsonObject();
		}

		static object ToValue(JsonNode node)
		{
			if (node is JsonObject o)
				return o.ToDictionary(p => p.Key, p => ToValue(p.Value));
			if (node is JsonArray a)
				return a.Select(ToValue).ToList();
			if (node == null)
				return null;
			switch (node.GetValueKind())
			{
				case JsonValueKind.String: return node.GetValue<string>();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				case JsonValueKind.Number: return long.TryParse(node.ToJsonString(), out long whole) ? whole : (object)node.GetValue<double>();
				default: return null;
			}
		}
	}
}
