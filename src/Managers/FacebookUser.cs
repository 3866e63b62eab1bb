/*
 * Represents one social-network user, the signed-in player or a friend, with name, profile
 * picture, highest level, stars and per-level scores. Reads and writes go through
 * FirebaseRealtimeDatabaseManager keyed by facebookId, and the On...Updated callbacks store the
 * replies and redraw the level tree and, when it is open, the friends leaderboard. Pictures are
 * downloaded once from the Graph API, saved as PNG and read from disk after that. Level scores
 * live in LevelScoreCache entries that refetch at most once an hour.
 */
using Titan.DialogStates;
using Titan.GameStates;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;

using System;
using System.Collections.Generic;
using Titan.Localization;
using System.IO;

namespace Titan.Managers
{
	public class FacebookUser
	{
		public FacebookUser(string facebookId, string first_name)
		{
			this.facebookId = facebookId;
			this.first_name = first_name;
			levelScores = new Dictionary<int, LevelScoreCache>();
		}

		public Texture ProfileImage { get { return profileImage; } }

		public int Stars 
		{
			get { return stars; }
			set { stars = value; }
		}

		public string FacebookId 
		{
			get { return facebookId; }
			set { facebookId = value; }
		}

		public int MaxLevel 
		{ 
			get { return maxLevel; }
			// Clamps to the level count, so 120 with 100 levels stores 100.
			set { maxLevel = Mathf.Min(value, LevelManager.Instance.NumberOfLevels); }
		}

		public bool WasRefreshed 
		{
			get { return wasRefreshed; }
			set { wasRefreshed = value; }
		}

		public string GetUserNameLocalized()
		{
			if(FacebookManager.Instance.CurrentUser == this)
			{
				return LocalizationManager.Get("GENERIC_YOU");	
			}

			return first_name;
		}

		public void GetAndSetUserNameLocalized(Text usernameText)
		{
			string nameToSet;
			// Compared by reference, so only the instance FacebookManager holds as CurrentUser is
			// shown as GENERIC_YOU.
			if(FacebookManager.Instance.CurrentUser == this)
			{
				nameToSet = LocalizationManager.Get("GENERIC_YOU");	
			}
			else
			{
				nameToSet = first_name;
			}

			usernameText.text = nameToSet;
			// The font is set together with the text so the name renders in the current language's
			// font.
			usernameText.font = LocalizationManager.Get(LocalizationFontType.Font_2);
		}

		public void GetProfileImage()
		{
			// Without an id there is no cache file name and no Graph request to make.
			if(String.IsNullOrEmpty(facebookId))
			{
				return;
			}

			// A file on disk wins, so once saved the picture is never downloaded again, and the
			// disk is read only if no texture is in memory yet.
			if(IsProfileImageCachedOnDisk())
			{
				//set texture from disk
				if(profileImage == null)
				{
					profileImage = GetCachedProfileImage();
				}
			}
			else
			{
				//set texture from Facebook
				FB.API(facebookId + "/picture?type=" + "normal", HttpMethod.GET, OnProfilePhotoDownloaded);
			}
		}

		void RefreshImageRelatedMethods()
		{
			if(HomeGameState.Instance != null)
			{
				((HomeUiController)HomeGameState.Instance.UiController).RefreshLevelTreeCapsules();
			}

			if(GameManager.Instance != null)
			{
				DialogState curDialogState = GameManager.Instance.CurrentDialogState;

				if(curDialogState != null)
				{
					if(curDialogState.thisDialogStateEnum == DialogStateEnum.DialogState_FacebookLeaderboard)
					{
						((DialogState_FacebookLeaderboard)curDialogState).RefreshFacebookFriends();
					}
				}
			}
		}

		public void OnProfilePhotoDownloaded(IGraphResult result)
		{
			// Failed or empty replies are dropped, leaving the old texture and no cache file, so
			// the next GetProfileImage asks again.
			if(string.IsNullOrEmpty(result.Error) && result.Texture != null)
			{
				profileImage = result.Texture;
				SaveProfileImageToDisk();
				RefreshImageRelatedMethods();
			}
		}

		public void TryToGetUserMaxLevel()
		{
			FirebaseRealtimeDatabaseManager.Instance.GetUserMaxLevel(facebookId, OnMaxLevelUpdated);
		}

		public void TryToGetUserStars()
		{
			FirebaseRealtimeDatabaseManager.Instance.GetUserStars(facebookId, OnStarsUpdated);
		}

		/// <summary>
		/// Creates a level's cache entry on first request; the entry then either queries the
		/// database or answers from memory, calling slotCallback with level and score either way.
		/// </summary>
		public void GetLevelScore(int level, Action<int, int> slotCallback)
		{
			LevelScoreCache levelScoreCache = null;

			if(levelScores.ContainsKey(level))
			{
				levelScoreCache = levelScores[level];
			}
			else
			{
				levelScoreCache = new LevelScoreCache(this);
				levelScores.Add(level, levelScoreCache);
			}

			levelScoreCache.TryRefresh(level, slotCallback);
		}

		public void SetMaxLevel(int maxLevel)
		{
			// Clamped before both the local copy and the database write.
			maxLevel = Mathf.Min(maxLevel, LevelManager.Instance.NumberOfLevels);
			this.maxLevel = maxLevel;
			FirebaseRealtimeDatabaseManager.Instance.SetUserMaxLevel(facebookId, maxLevel);
		}

		public void SetLevelScore(int level, int levelScore)
		{
			FirebaseRealtimeDatabaseManager.Instance.SetUserLevelScore(facebookId, level, levelScore);
		}

		public void SetStars()
		{
			int starsCount = PlayerManager.Instance.CurrentPlayer.CountStars();
			stars = starsCount;
			FirebaseRealtimeDatabaseManager.Instance.SetUserStars(facebookId, starsCount);
		}

		public void OnMaxLevelUpdated(int userMaxLevel)
		{
			// A negative value is the database's -1 for a missing node and keeps the current
			// value, so a user never written stays at -2.
			if(userMaxLevel >= 0)
			{
				maxLevel = userMaxLevel;

				if(HomeGameState.Instance != null)
				{
					((HomeUiController)HomeGameState.Instance.UiController).RefreshLevelTreeCapsules();
				}
			}

			// The leaderboard refreshes whether or not a value arrived.
			if(GameManager.Instance != null)
			{
				DialogState curDialogState = GameManager.Instance.CurrentDialogState;

				if(curDialogState != null)
				{
					if(curDialogState.thisDialogStateEnum == DialogStateEnum.DialogState_FacebookLeaderboard)
					{
						((DialogState_FacebookLeaderboard)curDialogState).RefreshFacebookFriends();
					}
				}
			}
		}

		public void OnStarsUpdated(int numberOfStars)
		{
			if(numberOfStars >= 0)
			{
				stars = numberOfStars;
			}

			if(GameManager.Instance != null)
			{
				DialogState curDialogState = GameManager.Instance.CurrentDialogState;

				if(curDialogState != null)
				{
					if(curDialogState.thisDialogStateEnum == DialogStateEnum.DialogState_FacebookLeaderboard)
					{
						((DialogState_FacebookLeaderboard)curDialogState).RefreshFacebookFriends();
					}
				}
			}
		}

		//
		// -------- Helper methods
		//

		string GetTexturePath()
		{
			// One file per id, for example fb_img_cache/123.png, overwritten by each successful
			// download.
			return Application.persistentDataPath + "/fb_img_cache/" + facebookId + ".png";
		}

		string GetTextureDirectory()
		{
			return Application.persistentDataPath + "/fb_img_cache";
		}

		//PRIVATE
		//Handling profile image
		void SaveProfileImageToDisk()
		{
			if(String.IsNullOrEmpty(facebookId))
			{
				return;
			}

			byte[] bytes = profileImage.EncodeToPNG();
			string path = GetTexturePath();
			string directory = GetTextureDirectory();

			// File.WriteAllBytes does not create missing folders, so the cache folder is made on
			// first save.
			if (!Directory.Exists(directory))
			{
				Directory.CreateDirectory(directory);
			}
			File.WriteAllBytes(path, bytes);
		}

		bool IsProfileImageCachedOnDisk()
		{
			string path = GetTexturePath();
			return File.Exists(path);
		}

		Texture2D GetCachedProfileImage()
		{
			string path = GetTexturePath();

			byte[] fileData = File.ReadAllBytes(path);
			// The 2x2 size is only a placeholder, because LoadImage resizes the texture to the
			// decoded PNG.
			Texture2D tex = new Texture2D(2, 2);
			tex.LoadImage(fileData);
			return tex;
		}

		private string facebookId;

		private readonly string first_name;

		private Texture2D profileImage;

		private Dictionary<int, LevelScoreCache> levelScores;

		/// <summary>
		/// -2 marks a value never loaded, since the update callbacks ignore the database's -1 for a
		/// missing value.
		/// </summary>
		private int maxLevel = -2;

		private int stars = -2;

		private bool wasRefreshed = true;

		public class LevelScoreCache
		{
			public LevelScoreCache(FacebookUser user)
			{
				score = -1;
				dateModified = DateTime.MinValue;
				fbUser = user;
			}

			public int Score { get { return score; } }

			public void TryRefresh(int levelId, Action<int, int> slotCallback)
			{
				// The time is stamped before the reply returns, so calls within the hour answer at
				// once from score, which is still -1 until the first fetch returns.
				if((DateTime.Now - dateModified).TotalHours > VALID_CACHE_DURATION_HOURS)
				{
					dateModified = DateTime.Now;
					this.slotCallback = slotCallback;
					FirebaseRealtimeDatabaseManager.Instance.GetUserLevelScore(fbUser.facebookId, levelId, OnScoreRefreshCallback);
				}
				else
				{
					slotCallback(levelId, score);
				}
			}

			void OnScoreRefreshCallback(int levelId, int score)
			{
				this.score = score;
				// Stores the result, -1 included, and passes it on to the callback of the call
				// that fetched it.
				slotCallback(levelId, score);
			}

			private const int VALID_CACHE_DURATION_HOURS = 1;

			private int score;

			private DateTime dateModified;

			private Action<int, int> slotCallback;

			private FacebookUser fbUser;
		}
	}
}
