/*
 * Wraps the Firebase Realtime Database for the game's social data and stores each player under
 * users/<facebookId> with firebase_id, level_max, stars and level_scores/<level>. One lazily
 * created instance holds the root reference. AuthenticateWithFacebook signs in to Firebase with
 * the Facebook token, creates the user record on first sign-in and uploads all stats, then asks
 * FacebookManager for friends. The readers pass -1 to their callback when a node is missing and
 * never call it when the read fails.
 */
using Facebook.Unity;
using Firebase.Database;
using UnityEngine;

using System;

namespace Titan.Managers
{
	public class FirebaseRealtimeDatabaseManager
	{
		public FirebaseRealtimeDatabaseManager()
		{
			// DefaultInstance is read only once, when Instance is first used.
			rootReference = FirebaseDatabase.DefaultInstance.RootReference;
		}

		public static FirebaseRealtimeDatabaseManager Instance
		{
			get
			{
				if(instance == null)
				{
					instance = new FirebaseRealtimeDatabaseManager();
				}
				return instance;
			}
		}

		public void AuthenticateWithFacebook(string facebookToken)
		{
			Firebase.Auth.FirebaseAuth auth = Firebase.Auth.FirebaseAuth.DefaultInstance;
			Firebase.Auth.Credential credential = Firebase.Auth.FacebookAuthProvider.GetCredential(facebookToken);
			// Runs after sign-in ends; a canceled or failed sign-in stops here, so no record is
			// made and no friends are requested.
			auth.SignInWithCredentialAsync(credential).ContinueWith(task => {
				if (task.IsCanceled) {
					return;
				}
				if (task.IsFaulted) {
					return;
				}

				Firebase.Auth.FirebaseUser newUser = null;
				if (task.IsCompleted) {
					//Firebase user has been created remotely and locally.
					newUser = task.Result;
				}

				// The record is keyed by the Facebook id, and the Firebase user id is stored
				// inside it.
				InitializeUserDatabaseIfNeeded(FacebookManager.Instance.CurrentUser.FacebookId, task.Result.UserId);

				FacebookManager.Instance.GetFriendsPlayingThisGame();
			});
		}

		public void SetAllUserStats()
		{
			DateTime timeNow = DateTime.Now;
			// Uploads at most once every 5 minutes; timeOfLastStatsSet starts at
			// DateTime.MinValue, so the first call that meets the login checks always goes
			// through.
			if((timeNow - timeOfLastStatsSet).TotalMinutes > 5 && FB.IsInitialized && FB.IsLoggedIn && FacebookManager.Instance.CurrentUser != null)
			{
				UploadAllUserStats();
				timeOfLastStatsSet = timeNow;
			}
		}

		void UploadAllUserStats()
		{
			Player player = PlayerManager.Instance.CurrentPlayer;
			FacebookUser user = FacebookManager.Instance.CurrentUser;

			int maxLevel = player.MaxLevelCompleted;
			user.SetMaxLevel(maxLevel);

			// Scores are uploaded for levels 1 through maxLevel, so maxLevel 3 writes levels 1, 2
			// and 3, and 0 writes none.
			for(var i = 0; i < maxLevel; i++)
			{
				int level = i + 1;
				user.SetLevelScore(level, player.GetLevelData(level).highScore);
			}

			user.SetStars();
		}

		//PRIVATE
		void InitializeUserDatabaseIfNeeded(string facebookUserId, string firebaseUserId)
		{
			rootReference.Child("users").Child(facebookUserId).Child("firebase_id").GetValueAsync().ContinueWith(task => {
				if (task.IsFaulted) 
				{
					Debug.LogError("Could not read user record for " + facebookUserId + ": " + task.Exception);
				}
				else if (task.IsCompleted) 
				{
					DataSnapshot snapshot = task.Result;

					// A missing firebase_id means a first sign-in, so the id is written and, if
					// that write succeeds, every stat is uploaded; existing users are left
					// untouched here.
					if(snapshot.Value == null)
					{
						//User in firebase database doesn't exist, must initialize the user.
						rootReference.Child("users").Child(facebookUserId).Child("firebase_id").SetValueAsync(firebaseUserId).ContinueWith(writeTask => { 
							if(!writeTask.IsFaulted)
							{
								UploadAllUserStats();
							}
						});
					}
				}
			});
		}

		public void SetUserMaxLevel(string facebookUserId, int maxLevel)
		{
			rootReference.Child("users").Child(facebookUserId).Child("level_max").SetValueAsync(maxLevel);
		}

		public void SetUserStars(string facebookUserId, int stars)
		{
			rootReference.Child("users").Child(facebookUserId).Child("stars").SetValueAsync(stars);
		}

		public void SetUserLevelScore(string facebookUserId, int level, long score)
		{
			rootReference.Child("users").Child(facebookUserId).Child("level_scores").Child(level.ToString()).SetValueAsync(score);
		}

		public void GetUserMaxLevel(string facebookUserId, Action<int> resultCallback)
		{
			rootReference.Child("users").Child(facebookUserId).Child("level_max").GetValueAsync().ContinueWith(task => {
				if (task.IsFaulted)
				{
				}
				else if (task.IsCompleted)
				{
					DataSnapshot snapshot = task.Result;

					if(snapshot.Value == null)
					{
						resultCallback(-1);
					}
					else
					{
						// Whole numbers come back boxed as long, so the value is unboxed as long
						// and then narrowed to int.
						resultCallback((int)(long)snapshot.Value);
					}
				}
			});
		}

		public void GetUserStars(string facebookUserId, Action<int> resultCallback)
		{
			rootReference.Child("users").Child(facebookUserId).Child("stars").GetValueAsync().ContinueWith(task => {
				if (task.IsFaulted)
				{
				}
				else if (task.IsCompleted)
				{
					DataSnapshot snapshot = task.Result;

					if(snapshot.Value == null)
					{
						resultCallback(-1);
					}
					else
					{
						resultCallback((int)(long)snapshot.Value);
					}
				}
			});
		}

		public void GetUserLevelScore(string facebookUserId, int level, Action<int, int> resultCallback)
		{
			rootReference.Child("users").Child(facebookUserId).Child("level_scores").Child(level.ToString()).GetValueAsync().ContinueWith(task => {
				if (task.IsFaulted)
				{
				}
				else if (task.IsCompleted)
				{
					DataSnapshot snapshot = task.Result;

					if(snapshot.Value == null)
					{
						// The level is passed back so callers can tell which level a reply belongs
						// to.
						resultCallback(level, -1);
					}
					else
					{
						resultCallback(level, (int)(long)snapshot.Value);
					}
				}
			});
		}

		private DateTime timeOfLastStatsSet = DateTime.MinValue;

		static FirebaseRealtimeDatabaseManager instance = null;

		DatabaseReference rootReference;
	}
}
