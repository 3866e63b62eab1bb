/* Stand-in for the Facebook SDK (Facebook.Unity): a local graph in facebook_graph.json under persistentDataPath holds the device's user, the users, their friends, app requests and invites; it can be edited to add friends and requests as other players would. Login is accepted or cancelled as the graph's "login_accepted" says. Graph answers are List<object>/Dictionary<string,object>, delivered on the main thread a frame later. */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	/// <summary>
	/// Only GET and DELETE exist in this stub; the SDK's HttpMethod also has POST.
	/// </summary>
	public enum HttpMethod { GET, DELETE }

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
		string RawResult { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}

	public interface IGraphResult : IResult { Texture2D Texture { get; } }

	public interface ILoginResult : IResult { AccessToken AccessToken { get; } }

	public interface IAppRequestResult : IResult { }

	public interface IAppInviteResult : IResult { }

	public class AccessToken
	{
		internal AccessToken(string userId)
		{
			UserId = userId;
			// The token is built from the user id, so every login of that user gets the same
			// string, unlike the SDK, whose tokens are issued by the server.
			TokenString = "fb-token-" + userId;
		}

		public string TokenString { get; private set; }
		public string UserId { get; private set; }
		public static AccessToken CurrentAccessToken { get; internal set; }
	}

	class Result : IGraphResult, ILoginResult, IAppRequestResult, IAppInviteResult
	{
		Texture2D texture;

		internal Result(Dictionary<string, object> answer)
		{
			ResultDictionary = answer;
			RawResult = JsonSerializer.Serialize(answer);
		}

		internal Result(string error, bool cancelled)
		{
			Error = error;
			Cancelled = cancelled;
			ResultDictionary = new Dictionary<string, object>();
		}

		public string Error { get; private set; }
		public bool Cancelled { get; private set; }
		public string RawResult { get; private set; }
		public IDictionary<string, object> ResultDictionary { get; private set; }
		public AccessToken AccessToken { get; internal set; }
		/* A picture is a blank texture named after its user, made when read (on the main thread). */
		internal string PictureOf;
		public Texture2D Texture { get { return PictureOf == null ? null : texture ??= new Texture2D(100, 100) { name = PictureOf }; } }
	}

	class Graph
	{
		public const string File = "facebook_graph.json";
		public string device_user;
		public bool login_accepted = true;
		public bool logged_in;
		public int next_request = 1;
		public Dictionary<string, GraphUser> users = new Dictionary<string, GraphUser>();
		public List<GraphRequest> requests = new List<GraphRequest>();
		public List<GraphInvite> invites = new List<GraphInvite>();

		public static Graph Load()
		{
			Graph g = PluginState.Load<Graph>(File);
			if (g.device_user == null)
			{
				g.device_user = (100001 + g.users.Count).ToString();
				g.users[g.device_user] = new GraphUser { first_name = Environment.UserName };
				PluginState.Save(File, g);
			}
			return g;
		}

		public List<string> FriendsOf(string id)
		{
			GraphUser me = users.GetValueOrDefault(id);
			return users.Keys.Where(u => u != id && ((me != null && me.friends.Contains(u)) || users[u].friends.Contains(id))).ToList();
		}

		public Dictionary<string, object> Person(string id)
		{
			return new Dictionary<string, object> { { "id", id }, { "name", users.TryGetValue(id, out GraphUser u) ? u.first_name : id } };
		}
	}

	class GraphUser
	{
		public string first_name;
		public List<string> friends = new List<string>();
	}

	class GraphRequest
	{
		public string id, from, to, data, message, title, created_time;
	}

	class GraphInvite
	{
		public string from, app_link, preview_image, created_time;
	}

	public static class FB
	{
		static bool initialized, loggedIn;

		public static bool IsInitialized { get { return initialized; } }
		public static bool IsLoggedIn { get { return loggedIn; } }

		public static void Init(InitDelegate onInitComplete)
		{
			PluginCallbacks.Post(() =>
			{
				lock (PluginState.Sync)
				{
					Graph g = Graph.Load();
					SetSession(g.logged_in, g.device_user);
				}
				initialized = true;
				if (onInitComplete != null)
					onInitComplete();
			});
		}

		/* App activation is an app event, which the stand-in does not keep. */
		public static void ActivateApp() { }

		/* The login dialog answers a frame later; the session starts only then, as the SDK's does. */
		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			// Every requested permission is reported as granted, whereas with the SDK the user can
			// decline some of them.
			List<object> granted = permissions.Cast<object>().ToList();
			PluginCallbacks.Post(() =>
			{
				Result result;
				lock (PluginState.Sync)
				{
					Graph g = Graph.Load();
					g.logged_in = g.login_accepted;
					PluginState.Save(Graph.File, g);
					SetSession(g.logged_in, g.device_user);
					result = !g.logged_in ? new Result(null, true) : new Result(new Dictionary<string, object>
					{
						{ "user_id", g.device_user }, { "access_token", AccessToken.CurrentAccessToken.TokenString }, { "granted_permissions", granted }
					}) { AccessToken = AccessToken.CurrentAccessToken };
				}
				if (callback != null)
					callback(result);
			});
		}

		public static void LogOut()
		{
			lock (PluginState.Sync)
			{
				Graph g = Graph.Load();
				g.logged_in = false;
				PluginState.Save(Graph.File, g);
				SetSession(false, null);
			}
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			Result result;
			lock (PluginState.Sync)
			{
				Graph g = Graph.Load();
				result = loggedIn ? Query(g, query, method) : new Result("The user is not logged in", false);
				if (method == HttpMethod.DELETE)
					PluginState.Save(Graph.File, g);
			}
			Answer(callback, result);
		}

		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null,
			int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			Result result;
			lock (PluginState.Sync)
			{
				Graph g = Graph.Load();
				// filters, excludeIds and maxRecipients are ignored here, and an empty or null
				// recipient list cancels at once, where the SDK lets the user pick friends in its
				// dialog.
				List<string> recipients = to == null ? new List<string>() : to.ToList();
				if (!loggedIn)
					result = new Result("The user is not logged in", false);
				else if (recipients.Count == 0)
					result = new Result(null, true);
				else
				{
					string requestObject = (g.next_request++).ToString();
					foreach (string id in recipients)
						g.requests.Add(new GraphRequest { id = requestObject + "_" + id, from = g.device_user, to = id, data = data, message = message, title = title, created_time = DateTime.UtcNow.ToString("s") });
					PluginState.Save(Graph.File, g);
					result = new Result(new Dictionary<string, object> { { "request", requestObject }, { "to", recipients.Cast<object>().ToList() } });
				}
			}
			Answer(callback, result);
		}

		public static class Mobile
		{
			public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
			{
				lock (PluginState.Sync)
				{
					Graph g = Graph.Load();
					g.invites.Add(new GraphInvite { from = loggedIn ? g.device_user : null, app_link = appLinkUrl.ToString(), preview_image = previewImageUrl?.ToString(), created_time = DateTime.UtcNow.ToString("s") });
					PluginState.Save(Graph.File, g);
				}
				Answer(callback, new Result(new Dictionary<string, object> { { "didComplete", true } }));
			}
		}

		static void SetSession(bool on, string userId)
		{
			loggedIn = on;
			AccessToken.CurrentAccessToken = on ? new AccessToken(userId) : null;
		}

		static void Answer<T>(FacebookDelegate<T> callback, T result) where T : IResult
		{
			if (callback != null)
				PluginCallbacks.Post(() => callback(result));
		}

		/* The Graph paths the game sends: me/friends, me/apprequests, <id>/picture, and <id> (a request or a user) by GET or DELETE. */
		static Result Query(Graph g, string query, HttpMethod method)
		{
			// Everything after '?' is dropped, so query parameters such as fields or limit have no
			// effect, unlike the Graph API, which applies them.
			string[] parts = query.Split('?')[0].Trim('/').Split('/');
			string id = parts[0] == "me" ? g.device_user : parts[0];
			string edge = parts.Length > 1 ? parts[1] : null;
			GraphRequest request = g.requests.Find(r => r.id == id);
			if (method == HttpMethod.GET && edge == "friends")
				return List(g.FriendsOf(id).Select(f => (object)new Dictionary<string, object> { { "first_name", g.users[f].first_name }, { "id", f } }));
			if (method == HttpMethod.GET && edge == "apprequests")
				return List(g.requests.Where(r => r.to == id).Select(r => (object)Request(g, r)));
			if (method == HttpMethod.GET && edge == "picture" && g.users.ContainsKey(id))
				return new Result(new Dictionary<string, object> { { "id", id } }) { PictureOf = id };
			if (edge == null && request != null && method == HttpMethod.GET)
				return new Result(Request(g, request));
			if (edge == null && request != null && method == HttpMethod.DELETE)
			{
				g.requests.Remove(request);
				return new Result(new Dictionary<string, object> { { "success", true } });
			}
			if (edge == null && method == HttpMethod.GET && g.users.ContainsKey(id))
				return new Result(new Dictionary<string, object> { { "id", id }, { "first_name", g.users[id].first_name } });
			return new Result("No object or edge for " + method + " " + query, false);
		}

		static Result List(IEnumerable<object> items)
		{
			return new Result(new Dictionary<string, object> { { "data", items.ToList() } });
		}

		static Dictionary<string, object> Request(Graph g, GraphRequest r)
		{
			return new Dictionary<string, object>
			{
				{ "id", r.id }, { "from", g.Person(r.from) }, { "to", g.Person(r.to) }, { "data", r.data },
				{ "message", r.message }, { "created_time", r.created_time }
			};
		}
	}
}
