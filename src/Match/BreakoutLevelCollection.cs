/*
 * Holds endless-mode tuning values and chooses the breakout levels for a run. A fixed leading
 * sequence comes from a configured bucket order, and the remaining slots come from the last two
 * buckets. Each bucket keeps a pool of level numbers not yet drawn, so every level in a bucket is
 * used before any repeats. The pool is refilled once it is exhausted. Levels load from Resources
 * by bucket and level number. GetRandomPlaymodeLevels starts each run by clearing the
 * last-two-bucket alternation flags and restarting the score threshold sequence.
 */
namespace Titan.Match
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	public class BreakoutLevelCollection : EditorFriendlyScriptableObject
	{
		const float SCORE_THRESHOLD_MULTIPLIER = 1.5f;
		const string BREAKOUT_LEVEL_COLLECTION_ASSET_NAME = "Levels/Endless/BreakoutLevelCollection";

		[SerializeField]
		private float ballMaximumVelocity = 10f;

		[SerializeField]
		private float ballAccelerationOnBreakout = 0.2f;

		[SerializeField]
		private float brickPoolMovingVelocity = 0.2f;

		/// <summary>
		/// Entry i is the level count of bucket i+1: buckets are numbered from 1, and so are the
		/// levels within each bucket, matching the resource names.
		/// </summary>
		[SerializeField]
		private List<int> numberOfLevelsInBucket;

		/// <summary>
		/// Bucket numbers, counted from 1, that fill the leading slots of a run in play order.
		/// </summary>
		[SerializeField]
		private List<byte> playmodeBucketOrderList;

		[SerializeField]
		private float ballStartingVelocity = 5f;

		[SerializeField]
		private List<int> powerupDensityList;

		private static BreakoutLevelCollection instance;

		/// <summary>
		/// Built on the first draw; slot bucket-1 holds the level numbers of that bucket not yet
		/// drawn since its last refill.
		/// </summary>
		private List<int>[] availableLevelIndicesPerBucket;
		/// <summary>
		/// Level number last drawn at random from each bucket, so that the first pick after a
		/// refill can avoid repeating it.
		/// </summary>
		private int[] lastUsedLevelIdInBucket;

		// The currently selected level for playmode from the bucket orders.
		private Level[] playmodeLevels;

		private int currentScoreThresholdIndex;
		private float currentScoreThresholdMultiplier;
		/// <summary>
		/// When set, the next last-two-bucket pick is forced to the last bucket and the flag is
		/// cleared.
		/// </summary>
		private bool forceUseBucketMax;
		/// <summary>
		/// When set, the next last-two-bucket pick is forced to the second-last bucket and the flag
		/// is cleared.
		/// </summary>
		private bool forceUseBucketMaxMinusOne;

		/// <summary>
		/// Nonzero with the debug menu enabled makes every pick come from this bucket.
		/// </summary>
		private byte debugBucket;
		/// <summary>
		/// 0 disables the flip override; 1 means flip; any other value means no flip.
		/// </summary>
		private int debugFlip;

		public static BreakoutLevelCollection Instance
		{
			get
			{
				if (instance == null)
				{
					// Loaded once and kept; if no asset exists at the path, the field stays null
					// and the load is retried on the next access.
					instance = Resources.Load<BreakoutLevelCollection>(BREAKOUT_LEVEL_COLLECTION_ASSET_NAME);
				}
				return instance;
			}
		}

		public List<int> NumberOfLevelsInBucket
		{
			get { return numberOfLevelsInBucket; }
		}

		public List<byte> PlaymodeBucketOrderList
		{
			get { return playmodeBucketOrderList; }
		}

		public float BallStartingVelocity
		{
			get { return ballStartingVelocity; }
		}

		public float BallMaximumVelocity
		{
			get { return ballMaximumVelocity; }
		}

		public float BallAccelerationOnBreakout
		{
			get { return ballAccelerationOnBreakout; }
		}

		public float BrickPoolMovingVelocity
		{
			get { return brickPoolMovingVelocity; }
		}

		public List<int> PowerupDensityList
		{
			get { return powerupDensityList; }
		}

		private void OnPowerupTypeChanges()
		{
			Debug.LogError("Powerup count has changed ... it may have affected the stored densities of random powerups");
		}

		/// <summary>
		/// Appends level numbers 1 to n for the bucket, counted from 1, without clearing the list;
		/// for a bucket with 3 levels, an empty list becomes [1, 2, 3].
		/// </summary>
		private void RefillIndicesAvailable(int bucket)
		{
			List<int> indicesList = availableLevelIndicesPerBucket[bucket - 1];
			int levelCountInBucket = numberOfLevelsInBucket[bucket - 1];
			for (int i = 1; i <= levelCountInBucket; i++)
			{
				indicesList.Add(i);
			}
		}

		private bool IsBucketEmpty(int bucket)
		{
			return availableLevelIndicesPerBucket[bucket - 1].Count == 0;
		}

		/// <summary>
		/// Draws one level number without replacement from the bucket's pool; with a nonempty pool,
		/// the pick is uniform and the number is recorded as last used.
		/// </summary>
		private int GetRandomLevelIndexInBucket(byte bucket)
		{
			// The first call sizes both arrays to the bucket count and fills every pool with all
			// of its levels.
			if (availableLevelIndicesPerBucket == null)
			{
				lastUsedLevelIdInBucket = new int[numberOfLevelsInBucket.Count];
				availableLevelIndicesPerBucket = new List<int>[numberOfLevelsInBucket.Count];
				for (int i = 0; i < availableLevelIndicesPerBucket.Length; i++)
				{
					availableLevelIndicesPerBucket[i] = new List<int>(numberOfLevelsInBucket[i]);
					
					RefillIndicesAvailable(i+1);
				}
			}
			List<int> availableLevelIndicesForTargetBucket = availableLevelIndicesPerBucket[bucket - 1];
			int count = availableLevelIndicesForTargetBucket.Count;
			// An emptied pool is refilled and the first entry is taken, unless that entry is the
			// last level drawn. For example, with 3 levels and last draw 1, the pool refills to
			// [1, 2, 3], returns 2 and leaves [1, 3].
			if (count == 0)
			{
				RefillIndicesAvailable(bucket);
				int lastLevelInThisBucket = availableLevelIndicesForTargetBucket.IndexOf(lastUsedLevelIdInBucket[bucket - 1]);
				int selectedId = 0;
				if (lastLevelInThisBucket == 0 && availableLevelIndicesForTargetBucket.Count > 1)
				{
					selectedId = 1;
				}
				int returnId = availableLevelIndicesForTargetBucket[selectedId];
				availableLevelIndicesForTargetBucket.RemoveAt(selectedId);
				return returnId;
			}
			else
			{
				int index = UnityEngine.Random.Range(0, count);
				int returnId = availableLevelIndicesForTargetBucket[index];
				availableLevelIndicesForTargetBucket.RemoveAt(index);
				lastUsedLevelIdInBucket[bucket - 1] = returnId;
				return returnId;
			}
		}

		/// <summary>
		/// Totals the order entries that name a bucket other than the last two, plus every level in
		/// the last two buckets. For example, with 5 buckets, order [1, 2, 3, 4, 5] and counts 8
		/// and 10 for buckets 4 and 5, the result is 3 + 10 + 8 = 21. Needs at least two buckets.
		/// </summary>
		public int GetPlaymodeLevelCount()
		{
			int playmodeLevelCount = 0;
			int lastBucketNumber = numberOfLevelsInBucket.Count;
			int playmodeBucketOrderCount = playmodeBucketOrderList.Count;
			for (int i = 0; i < playmodeBucketOrderCount; i++)
			{
				if(playmodeBucketOrderList[i]<lastBucketNumber-1){
					playmodeLevelCount ++;
				}
			}
			playmodeLevelCount += numberOfLevelsInBucket[lastBucketNumber - 1];
			playmodeLevelCount += numberOfLevelsInBucket[lastBucketNumber - 2];
			return playmodeLevelCount;
		}

		// Gets a random level from each bucket for playmode
		public Level[] GetRandomPlaymodeLevels()
		{

			forceUseBucketMax = false;
			forceUseBucketMaxMinusOne = false;
			ResetScoreThreshold();

			// Debug mode sizes the run to the debug bucket's level count and draws every slot from
			// that bucket.
			if (BuildInfo.IsDebugMenuEnabled() && debugBucket > 0)
			{
				playmodeLevels = new Level[numberOfLevelsInBucket[debugBucket - 1]];
				for (int i = 0; i < playmodeLevels.Length; i++)
				{
					int randomLevelIndexInBucket = this.GetRandomLevelIndexInBucket(debugBucket);
					playmodeLevels[i] = Resources.Load<Level>("Levels/Endless/Level-Breakout-" + debugBucket + "-" + (randomLevelIndexInBucket));
				}
			}
			else
			{
				int playmodeLevelCount = GetPlaymodeLevelCount();
				// The array is reused when its length already matches, so an earlier result is
				// overwritten by later calls.
				if (playmodeLevels == null || playmodeLevels.Length != playmodeLevelCount)
				{
					playmodeLevels = new Level[playmodeLevelCount];
				}

				int playmodeBucketOrderCount = playmodeBucketOrderList.Count;

				for (int i = 0; i < playmodeBucketOrderCount; i++)
				{
					byte bucket = playmodeBucketOrderList[i];
					int randomLevelIndexInBucket = GetRandomLevelIndexInBucket(bucket);
					// Resource name is the bucket then the level number; for example, bucket 2
					// level 7 loads "Levels/Endless/Level-Breakout-2-7".
					playmodeLevels[i] = Resources.Load<Level>("Levels/Endless/Level-Breakout-" + bucket + "-" + (randomLevelIndexInBucket));
				}
				// Slots after the fixed order are filled from the last two buckets.
				for (int i = playmodeBucketOrderCount; i < playmodeLevelCount; i++)
				{
					playmodeLevels[i] = GetRandomLevelFromLastTwoBucket();
				}
			}
			return playmodeLevels;
		}

		// set debug bucket
		public void SetDebugBucket(byte bucket)
		{
			debugBucket = bucket;
		}

		public void SetDebugFlip(int flip)
		{
			debugFlip = flip;
		}

		/// <summary>
		/// Returns whether the override is on and reports flip only for 1; for example, debugFlip 2
		/// returns true with flip false.
		/// </summary>
		public bool GetDebugFlip(out bool flip)
		{
			bool enabled = debugFlip != 0;
			flip = debugFlip == 1;
			return enabled;
		}

		// Gets a random level from one of the last two buckets
		public Level GetRandomLevelFromLastTwoBucket()
		{
			if (BuildInfo.IsDebugMenuEnabled() && debugBucket > 0)
			{
				int randomLevelIndexInBucket = this.GetRandomLevelIndexInBucket(debugBucket);
				return Resources.Load<Level>("Levels/Endless/Level-Breakout-" + debugBucket + "-" + (randomLevelIndexInBucket));
			}

			// Defaults to the last bucket, the one numbered with the bucket count.
			byte totalBucketNumber = (byte) numberOfLevelsInBucket.Count;
			byte selectedBucket = totalBucketNumber;

			// Emptiness is checked before drawing, because drawing from an empty bucket refills
			// it.
			bool isLastBucketEmpty = IsBucketEmpty(totalBucketNumber);
			bool isSecondLastBucketEmpty = IsBucketEmpty(totalBucketNumber-1);
			bool flip = UnityEngine.Random.value<0.5f;

			// With only the last bucket empty, the second-last is used; with neither empty, a coin
			// flip decides. With both empty, the flip picks one, and a flag sends the next call to
			// the other. For example, if flip is true, this call takes the second-last and the
			// next takes the last. With only the second-last empty, the last is used.
			if (!forceUseBucketMax)
			{
				if (forceUseBucketMaxMinusOne)
				{
					selectedBucket = (byte)(totalBucketNumber - 1);
					forceUseBucketMaxMinusOne = false;
				}
				else if (isLastBucketEmpty && !isSecondLastBucketEmpty)
				{
					selectedBucket = (byte)(totalBucketNumber - 1);
				}
				else if (!isLastBucketEmpty && !isSecondLastBucketEmpty && flip)
				{
					selectedBucket = (byte)(totalBucketNumber - 1);
				}
				else if (isLastBucketEmpty && isSecondLastBucketEmpty)
				{
					if (flip)
					{
						selectedBucket = (byte)(totalBucketNumber - 1);
						forceUseBucketMax = true;
					}
					else
					{
						forceUseBucketMaxMinusOne = true;
					}
				}
			}
			else
			{
				forceUseBucketMax = false;
			}
			
			int selectedLevelIndex = this.GetRandomLevelIndexInBucket(selectedBucket);
			
			return Resources.Load<Level>("Levels/Endless/Level-Breakout-" + selectedBucket + "-" + (selectedLevelIndex));
		}

		/// <summary>
		/// Thresholds are returned in this order before the geometric growth below begins.
		/// </summary>
		static int[] scoreThresholds = new int[] { 10000, 20000, 30000, 50000, 70000, 90000, 120000, 150000, 200000, 250000 };

		public void ResetScoreThreshold()
		{
			currentScoreThresholdIndex = 0;
			currentScoreThresholdMultiplier = SCORE_THRESHOLD_MULTIPLIER;
		}

		/// <summary>
		/// Past the table, returns 250000 times a multiplier that grows by 1.5 each call: 375000,
		/// then 562500, then 843750; the cast truncates.
		/// </summary>
		public int GetNextScoreThreshold()
		{
			int returnValue;
			if (currentScoreThresholdIndex < scoreThresholds.Length)
			{
				returnValue = scoreThresholds[currentScoreThresholdIndex];
				currentScoreThresholdIndex++;
			}
			else
			{
				int lastScoreThreshold = scoreThresholds[scoreThresholds.Length - 1];
				returnValue = (int)(lastScoreThreshold * currentScoreThresholdMultiplier);
				currentScoreThresholdMultiplier *= SCORE_THRESHOLD_MULTIPLIER;
			}
			return returnValue;
		}
	}
}
