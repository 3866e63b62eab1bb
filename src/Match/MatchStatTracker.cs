/*
 * Accumulates one match's statistics (score, time left, levels cleared, currency and brick counts)
 * and turns them into a star rating and a currency reward. The Score setter and OnBrickDestroyed
 * report progress to QuestManager only in breakout mode, while OnLevelBreakout always checks the
 * ReachLevel quest. Reset reads LevelManager's current level to seed the time, so that level must
 * be set first. GetNumberOfStars and GetPrimaryCurrencyReward also read the current level, and the
 * reward compares the new star count with the player's stored one.
 */
using UnityEngine;
using Titan.Levels;
using Titan.Managers;

namespace Titan.Match
{
public class MatchStatTracker
{
	/// <summary>
	/// Backing field; Reset writes it directly, so zeroing the score triggers no quest check.
	/// </summary>
	int score;
	public int Score
	{
		get { return score; }
		set 
		{
			// Every assignment, including the += in OnLevelBreakout, reports the new total.
			score = value;
			if(LevelManager.Instance.IsBreakoutMode)
				QuestManager.Instance.CheckForCompletedQuest(Quest.QuestType_ENUM.ScorePoints, score);
		}
	}

	float timeLeft;
	public float TimeLeft
	{
		get { return timeLeft; }
		set 
		{
			// Changes smaller than 0.1 are dropped and TimeLeftChanged is left false, so 10.0
			// followed by 9.95 is ignored while 9.9 is stored.
			timeLeftChanged = Mathf.Abs(timeLeft - value) >= TIME_LEFT_EPSILON;
			
			if(timeLeftChanged)
			{
				timeLeft = value;
			}
			else if(value <= 0)
			{
				// A small step that reaches zero or below still lands, clamped to exactly 0; for
				// example, 0.05 followed by -0.01 gives 0.
				timeLeftChanged = true;
				timeLeft = 0;
			}
		}
	}

	bool timeLeftChanged;
	public bool TimeLeftChanged
	{
		get{return timeLeftChanged;}
	}

	public int levelsCleared;
	public long coinsCollected;
	public long gemsCollected;

	public int bricksDestroyed;
	public int destroyableBricksDestroyed;
	public int unbreakableBricksDestroyed;
	public int unstableBricksDestroyed;

	const float TIME_LEFT_EPSILON = 0.1f;
	
	public void OnBrickDestroyed(Brick brick)
	{
		bricksDestroyed++;
		if(brick.Type == BrickType.Unbreakable)
		{
			unbreakableBricksDestroyed++;
		}
		else
		{
			// Unstable bricks count as destroyable and also in their own counter.
			destroyableBricksDestroyed++;

			if(brick.Type == BrickType.Unstable)
				unstableBricksDestroyed++;
		}
		
        if(LevelManager.Instance.IsBreakoutMode)
            QuestManager.Instance.IncrementAndCheckForCompletedQuest(Quest.QuestType_ENUM.DestroyBricks, 1);
			
	}

	public void OnLevelBreakout(int levelScore)
	{
		levelsCleared++;
		this.Score += levelScore;

		// levelsCleared + 1 is the level now being reached.
		QuestManager.Instance.CheckForCompletedQuest(Quest.QuestType_ENUM.ReachLevel, levelsCleared + 1);
			
		// The per-type counters restart for each level, while bricksDestroyed keeps the total for
		// the match.
		destroyableBricksDestroyed = 0;
		unbreakableBricksDestroyed = 0;
		unstableBricksDestroyed = 0;
	}

    public void Reset()
    {
        score = 0;
		levelsCleared = 0;
		coinsCollected = 0;
		gemsCollected = 0;

        var level = LevelManager.Instance.CurrentLevel;
        if (level.LevelType == LevelType.BreakOut || level.LevelType == LevelType.Breakout)
        {
            // Breakout levels have no countdown and use -1; other levels start at MaxStarTime.
            timeLeft = -1f;
        }
        else
            timeLeft = level.MaxStarTime ;
        timeLeftChanged = true;

        bricksDestroyed = 0;
        destroyableBricksDestroyed = 0;
        unbreakableBricksDestroyed = 0;
        unstableBricksDestroyed = 0;
    }

    public int GetNumberOfStars()
	{
		int numberOfStars = 0;
		var level = LevelManager.Instance.CurrentLevel;
		
		if(level.LevelType == LevelType.TimeLimit)
		{
			var starScoreTimeThresholds = level.StarTimeThresholds;
			// Counting stops at the first unmet threshold, so a later, lower threshold is never
			// counted.
			for (int i = 0; i < starScoreTimeThresholds.Length; i++)
            {
                if (timeLeft >= starScoreTimeThresholds[i])
                {
                    numberOfStars = numberOfStars + 1;
                }
                else
                {
                    break;
                }
            }
		}
		else
		{
			var starScoreThresholds = level.StarScoreThresholds;
			for (int i = 0; i < starScoreThresholds.Length; i++)
			{
				// Thresholds {100, 200, 300} with a score of 250 give 2 stars.
				if(score >= starScoreThresholds[i])
				{
					numberOfStars = numberOfStars + 1;
				}
				else
				{
					break;
				}
			}
		}

		return numberOfStars;
	}

	public int GetPrimaryCurrencyReward(int numberOfCurrentStars)
	{
		
		int[] rewards = LevelManager.Instance.CurrentLevel.StarRewards;
		
		LevelData levelData = PlayerManager.Instance.CurrentPlayer.GetLevelData(LevelManager.Instance.CurrentLevelId);

		int numberOfPreviousStars = levelData.starsCount;

		// Only the difference between star tiers is paid: going from 1 to 3 stars gives rewards[2]
		// - rewards[0], and equal or fewer stars give 0.
		int primaryCurrencyReward = 0;

		// INCREASED IN STARS
		if(numberOfCurrentStars > numberOfPreviousStars)
		{
			// SUBTRACT PREVIOUS REWARDS
			if(numberOfPreviousStars > 0)
				primaryCurrencyReward -= rewards[numberOfPreviousStars - 1];

			// ADD NEW REWARDS
			primaryCurrencyReward += rewards[numberOfCurrentStars - 1];
		}

		return primaryCurrencyReward;
	}
}
}
