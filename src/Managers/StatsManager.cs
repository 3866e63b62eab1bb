/*
 * Keeps lifetime play counters, passes several of them to AchievementManager, and calls
 * GameManager.Instance.SaveGame after every report. Saving writes a leading format id. Loading
 * reads that id and picks the matching version reader, so saves in older layouts still load. Total
 * play time is built up lazily from Time.time differences whenever it is read or serialized, not
 * every frame.
 */
using UnityEngine;
using Titan.Serialization;

namespace Titan.Managers
{
  /// <summary>
  /// Manages local game scores.
  /// </summary>
  public class StatsManager : IBinarySerializable
  {
    /// <summary>
    /// Written first by Serialize; when the field layout changes, raise this and add a matching
    /// reader case.
    /// </summary>
    private const int CURRENT_FORMAT_ID = 3;

    public StatsManager ()
    {
    }

    public static StatsManager Instance
    {
      get
      {
        if(instance == null)
        {
          instance = new StatsManager();
        }
        return instance;
      }
    }

    public int MaxBreakoutLevels
    {
      get
      {
        return maxBreakoutLevels;
      }
    }

    public long MaxBreakoutScore
    {
      get
      {
        return maxBreakoutScore;
      }
    }

    public double TotalTimePlayed
    {
      get {
        // Adds the time since the last refresh before returning, so the value is current without
        // per-frame work.
        RefreshTotalTimePlayed();
        return totalTimePlayed;
      }
    }

    public void ReportMaxBreakoutLevels(int newMaxBreakoutLevels)
    {
      // Overwrites without comparing, so any check against the previous maximum is the caller's
      // job.
      maxBreakoutLevels = newMaxBreakoutLevels;
      GameManager.Instance.SaveGame();
    }

	public void ReportTotalBreakoutLevels(int increment)
	{
		// Running total kept as a long, unlike the int maximum above.
		totalBreakoutLevels = totalBreakoutLevels + increment;
		GameManager.Instance.SaveGame();
	}

    public void ReportMaxBreakoutScore(long newMaxBreakoutScore)
    {
      maxBreakoutScore = newMaxBreakoutScore;
      GameManager.Instance.SaveGame();
    }

    public void ReportBrickDestroyed(int increment)
    {
      numberOfBricksDestroyed += increment;
      AchievementManager.Instance.OnBricksDestroyed(numberOfBricksDestroyed);
      GameManager.Instance.SaveGame();
    }

    public void ReportGemsSpent(long amount)
    {
      // The amount is cast to int before it is added, because gemsSpent is stored as an int.
      gemsSpent += (int)amount;
      AchievementManager.Instance.OnGemsSpent(gemsSpent);
      GameManager.Instance.SaveGame();
    }

    public void ReportBallLost()
    {
      ballsLost ++;
      AchievementManager.Instance.OnBallLost(ballsLost);
      GameManager.Instance.SaveGame();
    }

    public void ReportStartedLevelWithFireball()
    {
      startedWithFireballCount ++;
      AchievementManager.Instance.StartedGameWithPowerup(3, startedWithFireballCount);
      GameManager.Instance.SaveGame();
    }

    public void ReportStartedLevelWithWreckingball()
    {
      startedWithWreckingballCount ++;
      AchievementManager.Instance.StartedGameWithPowerup(2, startedWithWreckingballCount);
      GameManager.Instance.SaveGame();
    }

    public void ReportStartedLevelWithGun()
    {
      startedWithGunCount ++;
      AchievementManager.Instance.StartedGameWithPowerup(1, startedWithGunCount);
      GameManager.Instance.SaveGame();
    }

    private void RefreshTotalTimePlayed()
    {
      // Time.time counts seconds since startup: a refresh at 130 after one at 100 adds 30. The
      // reference starts at 0, so the first refresh counts all time since startup.
      totalTimePlayed += Time.time - timeOfLastTotalTimePlayedRefresh;
      timeOfLastTotalTimePlayedRefresh = Time.time;
    }

    void IBinarySerializable.Serialize(IBinaryWrite bw)
    {
      // Field order here must match Deserialize_Version_3 exactly.
      bw.Write(CURRENT_FORMAT_ID);
      bw.Write(maxBreakoutLevels);
	  bw.Write(totalBreakoutLevels);
      bw.Write(maxBreakoutScore);
      bw.Write(numberOfBricksDestroyed);
      bw.Write(gemsSpent);
      bw.Write(ballsLost);
      bw.Write(startedWithFireballCount);
      bw.Write(startedWithWreckingballCount);
      bw.Write(startedWithGunCount);
      // Refreshing first means the saved total includes the current session up to this moment.
      RefreshTotalTimePlayed();
      bw.Write(totalTimePlayed);      
    }

    void IBinarySerializable.Deserialize(IBinaryRead br)
    {
      int formatVersion = br.ReadInt32();

      switch(formatVersion)
      {
        case 1:
        Deserialize_Version_1(br);
        break;

        case 2:
        Deserialize_Version_2(br);
        break;

        case 3:
        Deserialize_Version_3(br);
        break;

        // An unknown version reads nothing past the id and leaves every field unchanged.
        default:
        break;
      }
    }

	void Deserialize_Version_3(IBinaryRead br)
	{
		maxBreakoutLevels = br.ReadInt32();
		totalBreakoutLevels = br.ReadInt64();
		maxBreakoutScore = br.ReadInt64();
		numberOfBricksDestroyed = br.ReadInt64();
		gemsSpent = br.ReadInt32();
		ballsLost = br.ReadInt32();
		startedWithFireballCount = br.ReadInt32();
		startedWithWreckingballCount = br.ReadInt32();
		startedWithGunCount = br.ReadInt32();
		totalTimePlayed = br.ReadDouble();
	}

    /// <summary>
    /// The version 2 layout has no level or score fields, so those keep their current values.
    /// </summary>
    void Deserialize_Version_2(IBinaryRead br)
    {
      numberOfBricksDestroyed = br.ReadInt64();
      gemsSpent = br.ReadInt32();
      ballsLost = br.ReadInt32();
      startedWithFireballCount = br.ReadInt32();
      startedWithWreckingballCount = br.ReadInt32();
      startedWithGunCount = br.ReadInt32();
      totalTimePlayed = br.ReadDouble();
    }

    void Deserialize_Version_1(IBinaryRead br)
    {
      numberOfBricksDestroyed = br.ReadInt64();
      // These three 64-bit values are read only to move past them; they are discarded.
      br.ReadInt64();
      br.ReadInt64();
      br.ReadInt64();
    }

    int IBinarySerializable.GetCurrentFormatId()
    {
    	return CURRENT_FORMAT_ID;
    }
      
    private static StatsManager instance = null;
    private int maxBreakoutLevels;
	private long totalBreakoutLevels;
    private long maxBreakoutScore;
    private long numberOfBricksDestroyed;
    private int gemsSpent;
    private int ballsLost;
    private int startedWithFireballCount;
    private int startedWithWreckingballCount;
    private int startedWithGunCount;
    private double totalTimePlayed;
    /// <summary>
    /// Time.time reading at the last refresh, the base for the next increment.
    /// </summary>
    private float timeOfLastTotalTimePlayedRefresh;
  }
}
