/*
 * Loads playable levels and tracks which mode is active: a numbered level from the level tree, or
 * breakout mode, which runs endlessly over a random set of levels. Every level asset that is
 * loaded is recorded, so UnloadAllLevels can release them together. In breakout mode, each level
 * advance picks a new brick colour scheme from a shuffled pool that avoids the previous one, and
 * the reported level id becomes 0. The localized description helpers read the current level, so a
 * level must be loaded before they are called.
 */
using System.Collections.Generic;
using Titan.DialogStates;
using Titan.GameStates;
using Titan.Localization;
using Titan.Match;
using Titan.Ui;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Titan.Managers
{
	public class LevelManager
	{
		#region singleton

		private static LevelManager instance = null;
		public static LevelManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new LevelManager();
				}
				return instance;
			}
		}

		#endregion

		private Level currentLevel;
		private Level[] breakoutLevels;
		private bool isBreakoutMode;
		private int currentBreakoutLevelIndex;
		private MatchStatTracker matchStatTracker;
		private int numberOfLevels;
		private bool startingLevelCompleted;
		private int currentBreakoutColorShemeIndex;
		private List<Level> loadedLevels;

		private List<int> colorSchemeIndicesAvailable;

		public LevelManager()
		{
			// The tree size is read only once, at construction, from a resource asset.
			numberOfLevels = Resources.Load<Titan.LevelTree.LevelTreeSize>("Match/LevelTree/LevelTreeSize").Size;
			loadedLevels = new List<Level>();
		}

		public Level CurrentLevel { get { return currentLevel; } set { currentLevel = value; } }
		public Level[] BreakoutLevels { get { return breakoutLevels; } set { breakoutLevels = value; } }

		/// <summary>
		/// Index of the currently loaded level.
		/// Returns 0 if in breakout mode
		/// </summary>
		private int currentLevelId = -1;
		public int CurrentLevelId
		{
			// Breakout mode always reports 0. The stored tree id is kept underneath and is
			// reported again once breakout mode ends.
			get { return instance.isBreakoutMode ? BREAKOUT_LEVEL_ID : currentLevelId; }
			set { currentLevelId = value; }
		}

		public bool IsBreakoutMode { get { return isBreakoutMode; } }
		public MatchStatTracker MatchStatTracker { get { return matchStatTracker; } }
		public int NumberOfLevels { get { return numberOfLevels; } }
		public bool StartingLevelCompleted { get { return startingLevelCompleted; } }
		public int CurrentBreakoutColorShemeIndex { get { return currentBreakoutColorShemeIndex; } }

		#region Constants

		public int BREAKOUT_LEVEL_ID { get { return 0; } }

		#endregion

		#region Public Methods

		public void UnloadAllLevels()
		{
			// Each recorded asset is unloaded and the list is then emptied, so a second call does
			// nothing.
			for (int i = loadedLevels.Count - 1; i >= 0; i--)
			{
				Resources.UnloadAsset(loadedLevels[i]);
			}
			loadedLevels.Clear();
		}

		public void LoadLevel(int levelIndex)
		{
			PlayerManager.Instance.CurrentPlayer.FocusedLevelId = levelIndex;
			isBreakoutMode = false;

			// initialize statistics tracker for a new match
			if (matchStatTracker == null)
				matchStatTracker = new MatchStatTracker();

			// Once level 1 is seen as completed, the flag stays true and the player data is no
			// longer checked.
			if (!startingLevelCompleted)
				startingLevelCompleted = PlayerManager.Instance.CurrentPlayer.GetLevelData(1).levelCompleted;

			currentLevelId = levelIndex;
			// The resource path is built from the index; for example, 7 gives
			// Levels/LevelTree/Level-7.
			currentLevel = Resources.Load<Level>("Levels/LevelTree/Level-" + levelIndex);
			loadedLevels.Add(currentLevel);

			GameManager.Instance.SwitchGameState(GameStateEnum.Match);
			//on the first level, skip the regular game start screen and start the match music
			if (levelIndex == 1 && !startingLevelCompleted)
			{
				AudioManager.Instance.globalAudioObjects.mainMenuMusicAO.Stop();
				AudioManager.Instance.globalAudioObjects.matchMusicAO.Play();
			}
			else
			{
				// With zero or negative energy, the refill dialog opens unless the refill check
				// succeeds; otherwise the pre-match dialog opens.
				if(PlayerManager.Instance.CurrentPlayer.Energy <= 0 && !Ui.EnergyController.CheckEnergyRefill()) 
				{
					GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_EnergyRefill);
				}
				else
				{
					GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_PreMatch);
				}
			}
			DialogState_SaveMe.ResetSaveMeCount();
		}

		/// <summary>
		/// Load the breakout levels and go to the game
		/// </summary>
		public void LoadBreakoutLevelCollection(bool skipPreMatchAndPlay = false)
		{
			isBreakoutMode = true;

			currentBreakoutLevelIndex = 0;

			if (matchStatTracker == null)
			{
				matchStatTracker = new MatchStatTracker();
			}
			else
			{
				// Stats restart for each breakout run. Tree levels reuse the same tracker without
				// a reset.
				matchStatTracker.Reset();
			}
			breakoutLevels = BreakoutLevelCollection.Instance.GetRandomPlaymodeLevels();

			for (int i = 0; i < breakoutLevels.Length; i++)
				loadedLevels.Add(breakoutLevels[i]);

			// Starts at the first random level, and GoToNextBreakoutLevel walks through the rest.
			currentLevel = breakoutLevels[0];

			DialogState_SaveMe.ResetSaveMeCount();

			GameManager.Instance.SwitchGameState(GameStateEnum.Match);

			if (colorSchemeIndicesAvailable == null)
			{
				colorSchemeIndicesAvailable = new List<int>();
			}
			// The index to avoid is random within the pool's size. On the first run the pool is
			// empty, so Random.Range(0, 0) returns 0 and the picker refills the pool.
			currentBreakoutColorShemeIndex = GetRandomColorShemeIndex(Random.Range(0, colorSchemeIndicesAvailable.Count));
			BrickPool.Instance.ApplyBrickColorScheme(currentBreakoutColorShemeIndex);

			GameManager.Instance.OpenDialog(DialogStateEnum.DialogState_Breakout_PreMatch);
			if (skipPreMatchAndPlay)
			{
				// Starts play at once after the pre-match dialog is opened.
				DialogState_Breakout_PreMatch.OnPlayLogic();
			}
		}

		#endregion

		#region Private Methods

		private void RefillColorSchemeIndicesAvailable()
		{
			// Appends one entry per colour scheme of the current brick theme; for example, 4
			// schemes give 0, 1, 2 and 3.
			for (int i = 0, count = BrickPool.Instance.CurrentBrickTheme.BrickColorSchemes.Count; i < count; i++)
			{
				colorSchemeIndicesAvailable.Add(i);
			}
		}

		/// <summary>
		/// If colorSchemeIndicesAvailable.Count == 0, it will automatically refill before picking
		/// </summary>
		/// <param name="indexToIgnore">color scheme index to ignore if it is possible in this instance</param>
		/// <returns></returns>
		private int GetRandomColorShemeIndex(int indexToIgnore)
		{
			// Draws without replacement, so each scheme is used once before the pool refills.
			int count = colorSchemeIndicesAvailable.Count;
			if (count == 0)
			{
				RefillColorSchemeIndicesAvailable();
				count = colorSchemeIndicesAvailable.Count;
			}

			int randomListIndex = Random.Range(0, count);
			int colorSchemeIndexPicked = colorSchemeIndicesAvailable[randomListIndex];
			// A clash with indexToIgnore moves on to the next entry, wrapping at the end. With
			// pool [0,2,3], list index 2 picks 3; if 3 must be avoided, (2+1)%3 picks 0 instead. A
			// pool of one entry may still return the ignored index.
			if (colorSchemeIndexPicked == indexToIgnore && count > 1)
			{
				randomListIndex = (randomListIndex + 1) % count;
				colorSchemeIndexPicked = colorSchemeIndicesAvailable[randomListIndex];
			}
			colorSchemeIndicesAvailable.RemoveAt(randomListIndex);

			return colorSchemeIndexPicked;
		}

		public void GoToNextBreakoutLevel()
		{
			currentLevel.HideBreakoutLevel();
			BrickPool.Instance.ResetBricksInRowTracker();

			// After the last collection level the index stays where it is, so every later advance
			// draws a random level from the last-two bucket.
			if (currentBreakoutLevelIndex < breakoutLevels.Length - 1)
			{
				currentBreakoutLevelIndex++;
				currentLevel = breakoutLevels[currentBreakoutLevelIndex];
			}
			else
			{
				currentLevel = BreakoutLevelCollection.Instance.GetRandomLevelFromLastTwoBucket();
			}

			currentLevel.DisplayBreakoutLevel();
			((MatchLogicController)MatchGameState.Instance.LogicController).SetCurrentBreakoutLevel(currentLevel);

			// Passing the current scheme avoids the same colours on two levels in a row, unless
			// only that scheme remains in the pool.
			currentBreakoutColorShemeIndex = GetRandomColorShemeIndex(currentBreakoutColorShemeIndex);
			BrickPool.Instance.ApplyBrickColorScheme(currentBreakoutColorShemeIndex);
		}

		#endregion

		#region Get Level Info Methods

		private string GetTimeStringSeconds(float time)
		{
			// Truncates toward zero; for example, 45.9 seconds gives "45".
			return ((int)time).ToString();
		}

		private const int BREAKOUT_LEVEL_id = 0;
		private const string LEVEL_ID = "LEVEL_ID";
		private const string LEVEL_DESCRIPTION_REGULAR = "LEVEL_DESCRIPTION_REGULAR";
		private const string LEVEL_DESCRIPTION_TIME = "LEVEL_DESCRIPTION_TIME";
		/// <summary>
		/// Call this before displaying the level type to hit objective
		/// </summary>
		/// <returns>Level type code mixed with score</returns>
		public string GetLevelTypeDescription()
		{
			// StarHunt shows the time text, and unknown level types return null.
			switch (currentLevel.LevelType)
			{
				case LevelType.Regular:
					return LocalizationManager.Get(LEVEL_DESCRIPTION_REGULAR);
				case LevelType.StarHunt:
					return LocalizationParser_LevelDescription_Time();
				case LevelType.TimeLimit://this one is no more, its the same as starhunt, but with a visible time limit
					return "OBSOLETE LEVEL TYPE - TIME LIMIT";
				default:
					return null;
			}
		}

		public string LocalizationParser_LevelId()
		{
			string target = LocalizationManager.Get(LEVEL_ID);
			// The shared builder is emptied first. The <n> marker is replaced by the stored tree
			// id, not by the breakout value of 0.
			Utility.StringBuilder.Length = 0;
			Utility.StringBuilder
				.Append(target)
				.Replace("<n>", currentLevelId.ToString());
			return Utility.StringBuilder.ToString();
		}

		private string LocalizationParser_LevelDescription_Time()
		{
			string target = LocalizationManager.Get(LEVEL_DESCRIPTION_TIME);
			Utility.StringBuilder.Length = 0;
			Utility.StringBuilder
				.Append(target)
				.Replace("<n>", GetTimeStringSeconds(currentLevel.MaxStarTime));
			return Utility.StringBuilder.ToString();
		}

		#endregion
	}
}
