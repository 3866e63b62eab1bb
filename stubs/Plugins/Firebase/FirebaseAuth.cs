/* Stand-in for Firebase Auth: signing in with a Facebook token gives the one Firebase user of that token (made on its first sign-in); the users and the signed-in one are kept in firebase_auth.json under persistentDataPath. The sign-in task completes on a thread-pool thread, as the SDK's does. */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Firebase.Auth
{
	public class Credential
	{
		internal readonly string Token;
		internal Credential(string token) { Token = token; }
	}

	public static class FacebookAuthProvider
	{
		public static Credential GetCredential(string accessToken) { return new Credential(accessToken); }
	}

	public class FirebaseUser
	{
		internal FirebaseUser(string userId) { UserId = userId; }
		public string UserId { get; private set; }
	}

	public class FirebaseAuth
	{
		class State
		{
			public Dictionary<string, string> users_by_token = new Dictionary<string, string>();
			public string current;
		}

		const string File = "firebase_auth.json";
		static FirebaseAuth instance;

		public static FirebaseAuth DefaultInstance { get { return instance ??= new FirebaseAuth(); } }

		public FirebaseUser CurrentUser
		{
			get
			{
				lock (PluginState.Sync)
				{
					string id = PluginState.Load<State>(File).current;
					return id == null ? null : new FirebaseUser(id);
				}
			}
		}

		public Task<FirebaseUser> SignInWithCredentialAsync(Credential credential)
		{
			return Task.Run(() =>
			{
				if (string.IsNullOrEmpty(credential.Token))
					throw new ArgumentException("The Facebook access token is empty.");
				lock (PluginState.Sync)
				{
					State s = PluginState.Load<State>(File);
					if (!s.users_by_token.TryGetValue(credential.Token, out string id))
						s.users_by_token[credential.Token] = id = Guid.NewGuid().ToString("N").Substring(0, 28);
					s.current = id;
					PluginState.Save(File, s);
					return new FirebaseUser(id);
				}
			});
		}
	}
}
