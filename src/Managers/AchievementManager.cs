/*
 * Turns gameplay totals and events into Google Play achievement unlocks through
 * GooglePlayManager.Instance.UnlockAchievement. Each entry point compares a number against
 * ascending thresholds that are nested inside one another, so reaching a tier also requests every
 * lower tier of the same chain on that call. Nothing is stored here. Callers pass running totals,
 * and the flawless-victory check reads star counts from PlayerManager's current player. As a
 * result, the same unlock requests repeat on every call whose values still meet the thresholds.
 */
using Titan.DialogStates;

namespace Titan.Managers
{
	public class AchievementManager
	{
		/// <summary>
		/// Instance creates this lazily on first access, but the constructor is public, so other
		/// instances can still be made with new.
		/// </summary>
		private static AchievementManager instance = null;
		public static AchievementManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new AchievementManager();
				}

				return instance;
			}
		}

		public AchievementManager()
		{
			
		}

		/// <summary>
		/// Runs the flawless-victory scan first, then the level chain, then the close-finish check.
		/// The level chain requests every tier at or below the level passed in: level 57 requests
		/// the 1, 10, 20 and 50 tiers but not 100 or 200, and level 0 or below requests none.
		/// </summary>
		public void OnLevelCompleted(int level, float timeLeft)
		{
			OnLevelWonEvaluateFlawlessVictories();

			if (level >= 1)
			{
				GooglePlayManager.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_WIN_1_LEVEL");

				if(level >= 10)
				{
					GooglePlayManager.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_WIN_10_LEVELS");

					if(level >= 20)
					{
						GooglePlayManager.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_WIN_20_LEVELS");

						if(level >= 50)
						{
							GooglePlayManager.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_WIN_50_LEVELS");

							if(level >= 100)
							{
								GooglePlayManager.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_WIN_100_LEVELS");

								if(level >= 200)
								{
									GooglePlayManager.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_WIN_200_LEVELS");
								}
							}
						}
					}
				}
			}

			// The close-finish achievement needs 0 <= timeLeft < 1. A value of 0.4 unlocks it, 1.0
			// does not, and any negative value skips it.
			if(timeLeft >= 0)
			{
				if(timeLeft < 1)
				{
					GooglePlayManager.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_WIN_UNDER_1_SECOND_LEFT");
				}
			}
		}

		// next time you win, see how many of  your previous victories were flawless, and award achievements if not leveled yet
		private void OnLevelWonEvaluateFlawlessVictories()
		{
			// Counts every level from 1 through MaxLevelCompleted whose stored starsCount is
			// exactly 3, so the whole range is rescanned on each win and the work grows with the
			// player's progress. With 12 three-star levels, only the 10 tier is requested.
			int maxLevelCompleted = PlayerManager.Instance.CurrentPlayer.MaxLevelCompleted;
			int flawlessVictories = 0;

			for(int i = 1; i <= maxLevelCompleted; i++)
			{
				if(PlayerManager.Instance.CurrentPlayer.GetLevelData(i).starsCount == 3)
				{
					flawlessVictories++;
				}
			}

			if(flawlessVictories >= 10)
			{
				GooglePlayManager.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_10_FLAWLESS_VICTORIES");
				if(flawlessVictories >= 50)
				{
					GooglePlayManager.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_50_FLAWLESS_VICTORIES");
					if(flawlessVictories >= 100)
					{
						GooglePlayManager.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_100_FLAWLESS_VICTORIES");
						if(flawlessVictories >= 200)
						{
							GooglePlayManager.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_200_FLAWLESS_VICTORIES");
						}
					}
				}
			}
		}

		/// <summary>
		/// The thresholds 500, 5000 and 50000 apply to the running total passed in, not to one
		/// level's count; a total of 6000 requests the 500 and 5000 tiers.
		/// </summary>
		public void OnBricksDestroyed(long totalBricksDestroyed)
		{
			if(totalBricksDestroyed >= 500)
			{
				GooglePlayManager.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_BREAK_500_BRICKS");

				if(totalBricksDestroyed >= 5000)
				{
					GooglePlayManager.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_BREAK_5000_BRICKS");
					if(totalBricksDestroyed >= 50000)
					{
						GooglePlayManager.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_BREAK_50000_BRICKS");
					}
				}
			}
		}

		/// <summary>
		/// Only ids 1, 2 and 3 map to an achievement; any other id does nothing.
		/// </summary>
		public void OnPowerupUnlocked(int id)
		{
			if(id == 1)
			{
				GooglePlayManager.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_UNLOCK_POWERUP_1");
			}
			else if(id == 2)
			{
				GooglePlayManager.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_UNLOCK_POWERUP_2");
			}
			else if(id == 3)
			{
				GooglePlayManager.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_UNLOCK_POWERUP_3");
			}
		}

		/// <summary>
		/// A count from 1 to 9 requests only the once tier, and 10 or more requests both tiers; ids
		/// outside 1 to 3 request nothing.
		/// </summary>
		public void StartedGameWithPowerup(int id, int count)
		{
			if(id == 1)
			{
				if(count >= 1)
				{
					GooglePlayManager.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_START_WITH_POWERUP_1_ONCE");
					if(count >= 10)
					{
						GooglePlayManager.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_START_WITH_POWERUP_1_10_TIMES");
					}
				}
			}
			else if(id == 2)
			{
				if(count >= 1)
				{
					GooglePlayManager.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_START_WITH_POWERUP_2_ONCE");
					if(count >= 10)
					{
						GooglePlayManager.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_START_WITH_POWERUP_2_10_TIMES");
					}
				}
			}
			else if(id == 3)
			{
				if(count >= 1)
				{
					GooglePlayManager.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_START_WITH_POWERUP_3_ONCE");
					if(count >= 10)
					{
						GooglePlayManager.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_START_WITH_POWERUP_3_10_TIMES");
					}
				}
			}
		}

		public void OnBallLost(int totalBallsLost)
		{
			if(totalBallsLost >= 10)
			{
				GooglePlayManager.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_LOSE_10_BALLS");
				if(totalBallsLost >= 100)
				{
					GooglePlayManager.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_LOSE_100_BALLS");
				}
			}
		}

		/// <summary>
		/// A total of 250 spent requests the 50 and 200 tiers.
		/// </summary>
		public void OnGemsSpent(int totalGemsSpent)
		{
			if(totalGemsSpent >= 50)
			{
				GooglePlayManager.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_SPEND_50_GEMS");

				if(totalGemsSpent >= 200)
				{
					GooglePlayManager.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_SPEND_200_GEMS");

					if(totalGemsSpent >= 500)
					{
						GooglePlayManager.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID_SPEND_500_GEMS");
					}
				}
			}
		}
	}
}
