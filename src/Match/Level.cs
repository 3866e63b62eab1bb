/*
 * Describes one level as a serialized 14 by 8 grid of brick type bytes, along with its goals, star
 * thresholds and power-up setup, and turns that layout into placed bricks during play.
 * InitializeLevel must run first. On its first call it measures the brick size, computes the grid
 * offset and builds the per-category index lists that PlaceBricks_StandardGrid,
 * ResetNumberOfBricks and FlipHorizontal rely on. DisplayLevel and DisplayBreakoutLevel then fill
 * the shared bricks array from BrickPool and assign fixed, random and helper power-ups. They also
 * mark fading and moving bricks, swap gems the player already collected, link border portals and
 * pull goal instances from PowerUpPool. UpdateLevelGoals is then polled to fire each achieved goal
 * and remove it.
 */
using System;

namespace Titan.Match
{
    using Levels;
    using Managers;
    using UnityEngine;
    using GameStates;
    using System.Collections.Generic;

    /// <summary>
    /// Holds all the informations about the level.
    /// Each Level can be constructed in the editor and initialized as game starts.
    /// </summary>
    
    public class Level : EditorFriendlyScriptableObject
    {
        [SerializeField] private Texture2D levelBackground;
        /// <summary>
        /// The grid is stored row-major, so a cell index is row * LEVEL_COLUMNS + col and the grid
        /// has 14 * 8 = 112 cells. The largest index, 111, fits the byte-typed index lists used
        /// below.
        /// </summary>
        public const int LEVEL_ROWS = 14;
        public const int LEVEL_COLUMNS = 8;

        /// <summary>
        /// Helper power-up settings read in PlaceBricks_StandardGrid. A repetition of 0 turns the
        /// feature off. Otherwise an ElectricBall brick is added on specific replays, counted from
        /// levelHelpPowerupFirstActivation, until the level is first completed.
        /// </summary>
        [SerializeField] private int levelHelpPowerupRepetition = 0;
        [SerializeField] private int levelHelpPowerupFirstActivation = 1;
        private const PowerUp.PowerUpType LEVEL_HELPER_POWERUP_TYPE = PowerUp.PowerUpType.ElectricBall;
        
        [SerializeField]
        private LevelType levelType;

        /// <summary>
        /// The bucket represents a difficulty group for a breakout level. The used prefabs for this level come from one single bucket, 
        /// which helps to have all of them in the same palette representing a certain difficulty. 
        /// </summary>
        [SerializeField] private byte breakoutModeBucket;

        /// <summary>
        /// Prefabs for all the goals of this level.
        /// Only one should be active per level.
        /// </summary>
        [SerializeField]
        private LevelGoal[] levelGoalPrefabs;

        /// <summary>
        /// index which one of the brick color scheme will be used
        /// </summary>
        [SerializeField]
        private int brickColorSchemeIndex;

        /// <summary>
        /// Type of brick which will be spawned by the spawners
        /// </summary>
        [SerializeField]
        private BrickType spawningBrickType;

        /// <summary>
        /// InitializeBrickData divides WALL_PADDING_PX by PPU to get levelPadding: 40 / 192 ≈
        /// 0.208. BRICKS_TOP_OFFSET then moves row 0 further down by 0.4.
        /// </summary>
        public const float BRICKS_TOP_OFFSET = 0.4f;
        private const float PPU = 192;
        private const float WALL_PADDING_PX = 40;

        /// <summary>
        /// Packed as (brick width, brick height, x of column 0, y of row 0). A cell's centre is
        /// therefore (col * x + z, w - row * y).
        /// </summary>
        private Vector4 brickSizeAndOffset;

        private float levelPadding;

        /// <summary>
        /// One byte per cell in row-major order. Each byte holds a BrickType value, and
        /// byte.MaxValue (255) marks an empty cell. The array must have at least LEVEL_ROWS *
        /// LEVEL_COLUMNS entries.
        /// </summary>
        [SerializeField]
        private byte[] brickIndices;

        /// <summary>
        /// Fixed power-ups keyed by cell index. PlaceBricks_StandardGrid reads
        /// bricks[brickIndex].Type for each entry, so every listed cell must hold a brick.
        /// </summary>
        [SerializeField]
        private List<PowerUpTypeAndBrickIndex> powerUps;

        /// <summary>
        /// Number of extra bricks that get PowerUpType.Random. They are drawn from destroyable
        /// cells that carry neither a fixed power-up nor a gem, and the count is capped by how many
        /// such candidates remain.
        /// </summary>
        [SerializeField]
        private int numberOfRandomPowerUps;

        [SerializeField]
        private List<PowerUp.PowerUpType> selectedRandomPowerUps;

        // -------------------------------------------------------- LEVEL GOALS -------------------------------------------------------- //
        [SerializeField]
        private int maxStars = 3;

        // Total score of the level
        [SerializeField]
        private int maxStarScore;

        // 3 star bonus time
        [SerializeField]
        private float maxStarTime;

        /// <summary>
        /// Points needed to get 3, 2, 1, 0 stars
        /// </summary>
        [SerializeField]
        private int[] starScoreThresholds;

        [SerializeField]
        private int[] starRewards;

        /// <summary>
        /// [3 star boundary, 1 star boundary] in seconds
        /// </summary>
        [SerializeField]
        private float[] starTimeThresholds;

        /// <summary>
        /// Velocity the ball starts with in this level
        /// </summary>
        [SerializeField]
        private float startingBallVelocity = 5;

        /// <summary>
        /// CreateLinkBetweenPortals consumes these cells in pairs. With an odd count, the last
        /// entry is paired with entry 0.
        /// </summary>
        [SerializeField]
        private List<byte> borderPortalIndices;

        [SerializeField]
        private float movingBricksVelocity;

        /// <summary>
        /// How much will the velocity of the ball change after each paddle hit
        /// </summary>
        [SerializeField]
        private float ballAcceleration;

        /// <summary>
        /// Cells whose bricks get MarkAsFading after placement, so each listed cell must hold a
        /// brick.
        /// </summary>
        [SerializeField]
        private List<int> fadingBrickIndices;

        /// <summary>
        /// Cells whose bricks get MarkAsMoving. Each brick is also added to the movingBricks list
        /// for its cell, so each listed cell must hold a brick.
        /// </summary>
        [SerializeField]
        private List<int> movingBrickIndices;

        /// <summary>
        /// A fixed total taken from the layout, unlike NumberOfDestroyableBricks, which callers can
        /// change during play. It is available only after InitializeBrickData has created the list.
        /// </summary>
        public int StartingNumberOfDestroyableBricks
        {
            get { return destroyableBricksIndices.Count; }
        }

        /// <summary>
        /// Grid of placed bricks indexed by cell. Each placement overwrites the cells that hold a
        /// brick, and FlipHorizontal swaps entries in place.
        /// </summary>
        private Brick[] bricks;

        /// <summary>
        /// Runs parallel to levelGoalPrefabs. An entry is set to null once its goal has been
        /// achieved or deactivated.
        /// </summary>
        private LevelGoal[] activeLevelGoals;

        /// <summary>
        /// Built once in InitializeBrickData from brickIndices. Destroyable covers every non-empty
        /// type except Unbreakable, Dummy and BorderPortal, so unstable bricks appear in both the
        /// destroyable and the unstable lists.
        /// </summary>
        private List<byte> destroyableBricksIndices;
        private List<byte> unbreakableBricksIndices;
        private List<byte> unstableBrickIndices;

        /// <summary>
        /// PlaceBricks_StandardGrid refills this with every cell index in order, whether or not a
        /// brick is placed there. Other code can replace the list through the EmptyBrickIndices
        /// setter.
        /// </summary>
        private List<byte> emptyBrickIndices;

        /// <summary>
        /// Live counts. ResetNumberOfBricks restores them from the index lists on each
        /// InitializeLevel call and each placement.
        /// </summary>
        private int numberOfDestroyableBricks,
                    numberOfUnbreakableBricks,
                    numberOfUnstableBricks;

        /// <summary>
        /// Assigned only by DisplayLevel outside breakout mode; in breakout mode it keeps its
        /// previous value. UpdateLevelGoals passes it to every goal check.
        /// </summary>
        private LevelData currentLevelData;
        /// <summary>
        /// Candidate cells for random and helper power-ups. Each placement rebuilds the list, and
        /// it is remapped when the grid is flipped.
        /// </summary>
        private List<byte> bricksAvailableForPowerUp;
        /// <summary>
        /// Limits the theme setup and InitializeBrickData to the first InitializeLevel call on this
        /// instance.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// One list per cell holding the bricks marked as moving from that cell. Each placement
        /// clears the lists, and FlipHorizontal swaps them along with the bricks.
        /// </summary>
        private List<Brick>[] movingBricks;

        /// <summary>
        /// Shader property id for _MainTex, cached by the first InitializeLevel call.
        /// SetLevelBackgroundTextureAndColor therefore needs InitializeLevel to have run.
        /// </summary>
        private int levelBackgroundTexture_propId;

        public Brick[] Bricks
        {
            get { return bricks; }
            set { bricks = value; }
        }

        public List<Brick>[] MovingBricks
        {
            get { return movingBricks; }
        }

        public LevelGoal[] ActiveLevelGoals
        {
            get { return activeLevelGoals; }
            set { activeLevelGoals = value; }
        }

        public Vector4 BrickSizeAndOffset
        {
            get { return brickSizeAndOffset; }
        }

        public float LevelPadding
        {
            get { return levelPadding; }
        }

        public int NumberOfDestroyableBricks
        {
            get { return numberOfDestroyableBricks; }
            set { numberOfDestroyableBricks = value; }
        }

        public int NumberOfUnbreakableBricks
        {
            get { return numberOfUnbreakableBricks; }
        }

        public int NumberOfUnstableBricks
        {
            get { return numberOfUnstableBricks; }
        }

        public byte BreakoutModeBucket
        {
            get { return breakoutModeBucket; }
        }

        public int BrickColorSchemeIndex
        {
            get { return brickColorSchemeIndex; }
        }

        public BrickType SpawningBrickType
        {
            get { return spawningBrickType; }
        }

        public int LevelHelpPowerupFirstActivation
        {
            get { return levelHelpPowerupFirstActivation; }
        }

        public int LevelHelpPowerupRepetition
        {
            get { return levelHelpPowerupRepetition; }
        }

        public Texture2D LevelBackground
        {
            get { return levelBackground; }
        }

        public LevelType LevelType
        {
            get { return levelType; }
        }

        public int MaxStars
        {
            get { return maxStars; }
        }

        public int MaxStarScore
        {
            get { return maxStarScore; }
        }

        public int[] StarScoreThresholds
        {
            get { return starScoreThresholds; }
        }

        public float MaxStarTime
        {
            get { return maxStarTime; }
        }

        public float[] StarTimeThresholds
        {
            get { return starTimeThresholds; }
        }

        public List<PowerUpTypeAndBrickIndex> PowerUps
        {
            get { return powerUps; }
        }

        public List<byte> BorderPortalIndices
        {
            get { return borderPortalIndices; }
        }

        public byte[] BrickIndices
        {
            get { return brickIndices; }
        }

        public int[] StarRewards
        {
            get { return starRewards; }
        }

        public float MovingBricksVelocity
        {
            get { return movingBricksVelocity; }
        }

        public float StartingBallVelocity
        {
            get { return startingBallVelocity; }
        }

        public float BallAcceleration
        {
            get { return ballAcceleration; }
        }

        public List<int> FadingBrickIndices
        {
            get { return fadingBrickIndices; }
        }

        public List<int> MovingBrickIndices
        {
            get { return movingBrickIndices; }
        }

        public LevelGoal[] LevelGoalPrefabs
        {
            get
            {
                return levelGoalPrefabs;
            }
        }

        public List<PowerUp.PowerUpType> SelectedRandomPowerUps
        {
            get { return selectedRandomPowerUps; }
        }

        public List<byte> EmptyBrickIndices
        {
            get { return emptyBrickIndices; }
            set { emptyBrickIndices = value; }
        }

        /// <summary>
        /// Initialize the pools for the bricks and balls which appear in the level stage
        /// Only gets called once per Session.
        /// </summary>
        public void InitializeLevel( ref Pad padInstance, float leftBorder, float rightBorder, bool applyPadSkin = true )
        {
            // The brick size is measured from the player's current theme, and this measurement and
            // the theme setup happen only on the first call. Later calls only reapply the pad
            // skin, reset the fading state and restore the brick counts for a new attempt.
            Player currentPlayer = PlayerManager.Instance.CurrentPlayer;
            if (!isInitialized)
            {
                BallPool.Instance.ApplyTheme( currentPlayer.PadSkinPrefab );
                BrickPool.Instance.ApplyTheme( currentPlayer.BrickThemePrefab );

                // Builds the index lists and grid arrays that every later placement, flip and
                // count reset reads.
                InitializeBrickData();
                levelBackgroundTexture_propId = Shader.PropertyToID( "_MainTex" );
                isInitialized = true;
            }

            // Set correct pad prefab
            if (applyPadSkin)
                Pad.ApplyPadSkin( currentPlayer.PadSkinPrefab, currentPlayer.EquippedPadColorId, ref padInstance, leftBorder, rightBorder );

            // Set fading brick state
            Brick.ResetFadingBrickState( false );

            // Restores the live brick counts to the layout totals, so an attempt never starts with
            // counts left over from the previous one.
            ResetNumberOfBricks();
        }

        public void SetLevelBackgroundTextureAndColor( Material material, Color color )
        {
            // Uses the id cached by InitializeLevel. The _Color id, in contrast, is looked up on
            // every call.
            material.SetTexture( levelBackgroundTexture_propId, levelBackground );
            material.SetColor( Shader.PropertyToID( "_Color" ), color );
        }

        /// <summary>
        /// Standard-mode entry point. It places the grid, pulls fresh goals, and then loads the
        /// player's saved data for the current level so UpdateLevelGoals can hand it to the goals.
        /// </summary>
        public void DisplayLevel()
        {
            PlaceBricks_StandardGrid();
            InitializeLevelGoals();

            if (LevelManager.Instance.IsBreakoutMode)
            {
                // No current level data yet exists for breakout mode
            }
            else
            {
                // Get current level data
                currentLevelData = PlayerManager.Instance.CurrentPlayer.GetLevelData( LevelManager.Instance.CurrentLevelId );
            }
        }

        /// <summary>
        /// Deactivates and clears every active goal, then returns this level's bricks to BrickPool.
        /// The goal array itself is kept, so InitializeLevelGoals later reuses it.
        /// </summary>
        public void HideBreakoutLevel()
        {
            // Remove old level goal
            if (activeLevelGoals != null)
            {
                for (int i = 0; i < activeLevelGoals.Length; i++)
                {
                    if (activeLevelGoals[i] != null)
                    {
                        activeLevelGoals[i].Deactivate();
                        activeLevelGoals[i] = null;
                    }
                }
            }

            BrickPool.Instance.ClearLevelBricks( this );
        }

        /// <summary>
        /// Breakout-mode entry point. It places the grid and then, with a 50% chance, mirrors it
        /// left to right before pulling goals. The flip has to come after placement because it
        /// moves bricks that are already placed and remaps their indices.
        /// </summary>
        public void DisplayBreakoutLevel()
        {
            PlaceBricks_StandardGrid();

            // Random flip
            bool flipHorizontal = Random.value < 0.5f;
            bool debugFlipValue;
            // When the debug menu is enabled and the collection supplies a flip value, that value
            // replaces the random choice.
            if (BuildInfo.IsDebugMenuEnabled() && BreakoutLevelCollection.Instance.GetDebugFlip( out debugFlipValue ))
                flipHorizontal = debugFlipValue;

            if (flipHorizontal)
                FlipHorizontal();

            // Level Goal
            InitializeLevelGoals();
        }

        /// <summary>
        /// Pulls a fresh goal from PowerUpPool into this slot, overwriting the previous entry as it
        /// is. index must be valid for both arrays.
        /// </summary>
        public LevelGoal ReinitializeLevelGoal( int index )
        {
            activeLevelGoals[index] = PowerUpPool.Instance.PullLevelGoal( levelGoalPrefabs[index] );
            return activeLevelGoals[index];
        }

        /// <summary>
        /// If the goal array already exists, it is reused and leftover goals are deactivated; its
        /// length stays as first allocated. Otherwise the array is allocated once with
        /// levelGoalPrefabs.Length slots.
        /// </summary>
        private void InitializeLevelGoals()
        {
            if (activeLevelGoals != null)
            {
                // Cleanup already active goals
                for (int i = 0; i < activeLevelGoals.Length; i++)
                {
                    if (activeLevelGoals[i] != null)
                    {
                        activeLevelGoals[i].Deactivate();
                        activeLevelGoals[i] = null;
                    }
                }
            }
            else
            {
                activeLevelGoals = new LevelGoal[levelGoalPrefabs.Length];
            }

            // Just initialize all the goals..
            for (int i = 0; i < activeLevelGoals.Length; i++)
            {
                activeLevelGoals[i] = PowerUpPool.Instance.PullLevelGoal( levelGoalPrefabs[i] );
            }
        }

        /// <summary>
        /// Polls each goal in turn, so activeLevelGoals must already exist. An achieved goal runs
        /// OnAchived, and the slot is then read again in case that call changed it. Whatever goal
        /// now occupies the slot is deactivated and the slot is set to null.
        /// </summary>
        public void UpdateLevelGoals()
        {
            for (int i = 0; i < activeLevelGoals.Length; i++)
            {
                LevelGoal lg = activeLevelGoals[i];
                if (lg != null && lg.IsAchived( currentLevelData ))
                {
                    lg.OnAchived( currentLevelData );
                    lg = activeLevelGoals[i];
                    if (lg != null)
                    {
                        lg.Deactivate();
                        activeLevelGoals[i] = null;
                    }
                }
            }
        }

        public void Clear()
        {
        }

        /// <summary>
        /// Requires the lists built by InitializeBrickData. Calling it before the first
        /// InitializeLevel would dereference null lists.
        /// </summary>
        public void ResetNumberOfBricks()
        {
            numberOfDestroyableBricks = destroyableBricksIndices.Count;
            numberOfUnbreakableBricks = unbreakableBricksIndices.Count;
            numberOfUnstableBricks = unstableBrickIndices.Count;
        }

        private void InitializeBrickData()
        {
            // 40 / 192 ≈ 0.2083 world units of wall padding.
            levelPadding = WALL_PADDING_PX / PPU;
            // Store the brick size, starting offset and level size to simpify lookup in the game
            Player p = PlayerManager.Instance.CurrentPlayer;
            var brickThemeBricks = p.BrickThemePrefab.Bricks;
            // Every cell is sized from the first brick of the player's theme, so all bricks share
            // one cell size.
            Vector3 brickSize = brickThemeBricks[0].SpriteRenderer.bounds.size;
            Vector4 screenBorders = ( (MatchLogicController) MatchGameState.Instance.LogicController ).ScreenBorders;
            // Example with a brick width of 0.5: column 0 sits at -0.5 * 7 / 2 = -1.75 and column
            // 7 at +1.75, which centres the 8 columns on x = 0. Row 0's centre is screenBorders.w
            // minus the padding, half a brick height and BRICKS_TOP_OFFSET.
            brickSizeAndOffset = new Vector4(
                brickSize.x,
                brickSize.y,
                -brickSize.x * ( LEVEL_COLUMNS - 1 ) / 2,
                screenBorders.w - levelPadding - brickSize.y / 2 - BRICKS_TOP_OFFSET
            );

            // Find out some stuff about the brick indices and initialize the lists
            destroyableBricksIndices = new List<byte>( 32 );
            unbreakableBricksIndices = new List<byte>( 8 );
            unstableBrickIndices = new List<byte>( 16 );
            emptyBrickIndices = new List<byte>( 64 );
            // 112 cells. Entries stay null until PlaceBricks_StandardGrid pulls a brick for the
            // cell.
            bricks = new Brick[LEVEL_ROWS * LEVEL_COLUMNS];
            movingBricks = new List<Brick>[bricks.Length];
            int brickIndex = 0;
            numberOfDestroyableBricks = 0;
            numberOfUnbreakableBricks = 0;
            numberOfUnstableBricks = 0;

            for (int row = 0; row < LEVEL_ROWS; row++)
            {
                for (int col = 0; col < LEVEL_COLUMNS; col++)
                {
                    movingBricks[brickIndex] = new List<Brick>();
                    // 255 marks an empty cell; every other byte is cast to BrickType.
                    if (brickIndices[brickIndex] < byte.MaxValue)
                    {
                        BrickType type = (BrickType) brickIndices[brickIndex];
                        if (type == BrickType.Unbreakable)
                        {
                            // The (byte) casts keep every value, because cell indices never exceed
                            // 111.
                            unbreakableBricksIndices.Add( (byte) brickIndex );
                        }
                        else if (type != BrickType.Dummy && type != BrickType.BorderPortal)
                        {
                            destroyableBricksIndices.Add( (byte) brickIndex );
                        }

                        // This is a separate if, not an else-if, so an unstable brick is counted
                        // both here and in the destroyable list.
                        if (type == BrickType.Unstable)
                        {
                            unstableBrickIndices.Add( (byte) brickIndex );
                        }
                    }
                    brickIndex++;
                }
            }

            // Other stuff
            bricksAvailableForPowerUp = new List<byte>( 32 );
        }

        /// <summary>
        /// Builds the level in stages. It resets candidates and counts, then pulls and positions a
        /// brick for each non-empty cell. It then assigns fixed power-ups, draws random ones and
        /// possibly adds the helper power-up. Finally it marks fading and moving bricks, replaces
        /// already collected gems and links portals. It needs InitializeBrickData to have run.
        /// </summary>
        private void PlaceBricks_StandardGrid()
        {
            if (BuildInfo.IsDebugMenuEnabled())
            {
                DebugManager.Instance.DisplayLevelName( this );
            }

            // Apply color scheme
            if (!LevelManager.Instance.IsBreakoutMode)
                BrickPool.Instance.ApplyBrickColorScheme( brickColorSchemeIndex );

            Ball.ClearExternalBallForces();

            bricksAvailableForPowerUp.Clear();

            // Candidates start as every destroyable cell, minus the cells that have a fixed
            // power-up. Remove drops only the first match, which is enough because each cell
            // appears once.
            for (int i = 0; i < destroyableBricksIndices.Count; i++)
            {
                bricksAvailableForPowerUp.Add( destroyableBricksIndices[i] );
            }

            for (int i = 0; i < powerUps.Count; i++)
            {
                bricksAvailableForPowerUp.Remove( powerUps[i].brickIndex );
            }

            emptyBrickIndices.Clear();

            ResetNumberOfBricks();

            // Go through the indices and place the bricks accordingly
            int index = 0;
            Brick brick;
            Vector3 pos = Vector3.zero;

            for (int row = 0; row < LEVEL_ROWS; row++)
            {
                for (int col = 0; col < LEVEL_COLUMNS; col++)
                {
                    // Clears this cell's moving bricks from the previous placement, before any new
                    // ones are added.
                    movingBricks[index].Clear();
                    emptyBrickIndices.Add( (byte) index );
                    if (brickIndices[index] < byte.MaxValue)
                    {
                        brick = BrickPool.Instance.Pull( brickIndices[index], index );
                        // A gem brick always carries the Gem power-up, so it is taken out of the
                        // candidates and can never receive a random or helper power-up.
                        if (brick.Type == BrickType.Gem)
                        {
                            brick.PowerUpType = PowerUp.PowerUpType.Gem;
                            int bricksAvailableIndex = bricksAvailableForPowerUp.IndexOf( (byte) index );
                            if (bricksAvailableIndex >= 0)
                            {
                                bricksAvailableForPowerUp.RemoveAt( bricksAvailableIndex );
                            }
                        }

                        // Example: cell 19 is row 2, column 3, so x = 3 * width + z and y = w - 2
                        // * height.
                        pos.x = col * brickSizeAndOffset.x + brickSizeAndOffset.z;
                        pos.y = brickSizeAndOffset.w - row * brickSizeAndOffset.y;

                        brick.Place( pos, true );
                        bricks[index] = brick;
                    }

                    index++;
                }
            }

            // Called once, after every brick has been placed.
            BrickPool.Instance.SetHighestBrickTop();

            // Generate power up bricks
            {
                int size = powerUps.Count;
                PowerUpTypeAndBrickIndex powerUpTypeAndIndex;
                for (int i = 0; i < size; i++)
                {
                    powerUpTypeAndIndex = powerUps[i];
                    brick = bricks[powerUpTypeAndIndex.brickIndex];
                    // Gem bricks keep their Gem power-up even when the fixed list names their
                    // cell.
                    if (brick.Type != BrickType.Gem)
                    {
                        brick.PowerUpType = powerUpTypeAndIndex.powerUpType;

                        if (BuildInfo.IsDebugMenuEnabled())
                        {
                            brick.ActivateDebugPowerupIndicator();
                        }
                    }
                }
            }

            int candidatesCount = bricksAvailableForPowerUp.Count;

            // Each draw takes a random position among the remaining candidates and removes that
            // cell, so no brick is chosen twice. The loop stops early when candidates run out; for
            // example, 3 random power-ups with 2 candidates yields only 2.
            for (int i = 0, num = numberOfRandomPowerUps; i < num; i++)
            {
                if (candidatesCount > 0)
                {
                    int randomIndex = Utility.Random.Next( 0, candidatesCount );
                    int randomBrickIndex = bricksAvailableForPowerUp[randomIndex];
                    bricks[randomBrickIndex].PowerUpType = PowerUp.PowerUpType.Random;
                    bricksAvailableForPowerUp.RemoveAt( randomIndex );
                    candidatesCount--;

                    if (BuildInfo.IsDebugMenuEnabled())
                    {
                        bricks[randomBrickIndex].ActivateDebugPowerupIndicator();
                    }
                }
                else
                    break;
            }

            // RANDOM POWER UP REWARD
            if (candidatesCount > 0 && levelHelpPowerupRepetition > 0)
            {
                LevelData levelData = PlayerManager.Instance.CurrentPlayer.GetLevelData( LevelManager.Instance.CurrentLevelId );
                // Applies only while the player has never completed this level.
                if (!levelData.levelCompleted)
                {
                    // Example with levelHelpPowerupFirstActivation = 2 and
                    // levelHelpPowerupRepetition = 3. After 0 replays the value is -1, so nothing
                    // is given. After 1 replay it is 0, so a power-up is given. After 2 and 3
                    // replays it is 1 and 2 (no power-up), and after 4 replays it is 3 % 3 = 0, so
                    // one is given again.
                    int replaysUntilFirstVictory = levelData.Analytics_replaysUntilFirstVictory + 1 - levelHelpPowerupFirstActivation;
                    if (replaysUntilFirstVictory >= 0)
                    {
                        replaysUntilFirstVictory = replaysUntilFirstVictory % levelHelpPowerupRepetition;
                        bool giveRandomPowerUpReward = ( replaysUntilFirstVictory == 0 );
                        if (giveRandomPowerUpReward)
                        {
                            // Drawn from the candidates left after the random draws, so it never
                            // lands on a brick that already carries a power-up.
                            int randomIndex = Utility.Random.Next( 0, candidatesCount );
                            int randomBrickIndex = bricksAvailableForPowerUp[randomIndex];
                            bricks[randomBrickIndex].PowerUpType = LEVEL_HELPER_POWERUP_TYPE;
                            bricksAvailableForPowerUp.RemoveAt( randomIndex );
                            candidatesCount--;
                        }
                    }
                }
            }

            // Mark as fading/moving
            int count = fadingBrickIndices.Count;
            for (int i = 0; i < count; i++)
            {
                bricks[fadingBrickIndices[i]].MarkAsFading();
            }

            count = movingBrickIndices.Count;
            int index2;
            for (int i = 0; i < count; i++)
            {
                index2 = movingBrickIndices[i];
                brick = bricks[index2];
                brick.MarkAsMoving();
                movingBricks[index2].Add( brick );
            }

            // Gem bricks
            if (!LevelManager.Instance.IsBreakoutMode)
            {
                // Outside breakout mode, each gem the player already collected is swapped for a
                // brick of type 0 at the same cell. If a saved index no longer points at a gem,
                // HandleLevelWithCollectedGemChange moves that entry to an uncollected gem.
                var brickPool = BrickPool.Instance;
                LevelData levelData = PlayerManager.Instance.CurrentPlayer.GetLevelData( LevelManager.Instance.CurrentLevelId );
                List<int> gemBricksCollected = levelData.gemBricksCollected;
                for (int i = 0; i < gemBricksCollected.Count; i++)
                {
                    int indexToGem = gemBricksCollected[i];
                    brick = bricks[indexToGem];
                    if (brick == null || brick.Type != BrickType.Gem)
                    {
                        int collectedIndex = HandleLevelWithCollectedGemChange( levelData, indexToGem, i );
                        if (collectedIndex != -1)
                        {
                            indexToGem = collectedIndex;
                            brick = bricks[indexToGem];
                        }
                        else
                        {
                            // Removes the saved entry because no uncollected gem remains. The i--
                            // makes the loop revisit the entry that slid into this position.
                            gemBricksCollected.RemoveAt( i );
                            i--;
                            brick = null;
                        }
                    }

                    if (brick != null && brick.Type == BrickType.Gem)
                    {
                        bool isFading = brick.IsFadingBrick;
                        bool isMoving = brick.IsMovingBrick;
                        pos.x = brick.BrickColumn * brickSizeAndOffset.x + brickSizeAndOffset.z;
                        pos.y = brickSizeAndOffset.w - brick.BrickRow * brickSizeAndOffset.y;
                        // The position is computed from the gem's own row and column before it
                        // goes back to the pool. The replacement starts without the fading and
                        // moving flags, so they are copied over from the gem.
                        brickPool.Put( brick, true );
                        brick = brickPool.Pull( 0, indexToGem );
                        brick.Place( pos, false );
                        if (isFading) brick.MarkAsFading();
                        if (isMoving) brick.MarkAsMoving();
                        bricks[indexToGem] = brick;
                    }
                }
            }

            // Create link between portals
            CreateLinkBetweenPortals();
        }

        /// <summary>
        /// Mirrors a cell across the vertical centre line within its row. Example: index 19 is row
        /// 2, column 3; the mirrored column is 4, giving 2 * 8 + 4 = 20.
        /// </summary>
        private int FlipColumnIndex( int index )
        {
            int column = index % LEVEL_COLUMNS;
            int flippedIndex = ( LEVEL_COLUMNS - 1 ) - column;
            int row = ( index / LEVEL_COLUMNS );
            int flippedCellIndex = row * LEVEL_COLUMNS + flippedIndex;
            return flippedCellIndex;
        }

        /// <summary>
        /// Same mirroring as above, but also returns the original column and the mirrored column
        /// through the out parameters.
        /// </summary>
        private int FlipColumnIndex( int index, out int column, out int flippedIndex )
        {
            column = index % LEVEL_COLUMNS;
            flippedIndex = LEVEL_COLUMNS - 1 - column;
            int row = ( index / LEVEL_COLUMNS );
            int flippedCellIndex = row * LEVEL_COLUMNS + flippedIndex;
            return flippedCellIndex;
        }

        /// <summary>
        /// Mirrors the placed layout in place. In each row, the first four cells swap with their
        /// mirrors, and each moved brick gets its new index, column and x position before
        /// position-dependent data is refreshed. The moving-brick lists and the candidate and empty
        /// index lists are remapped too, so later lookups by cell still match.
        /// </summary>
        private void FlipHorizontal()
        {
            int idx = 0;
            int flippedIdx = 0;
            int column, flippedColumn;
            Vector3 pos = Vector3.zero;

            for (int row = 0; row < LEVEL_ROWS; row++)
            {
                idx = row * LEVEL_COLUMNS;

                pos.y = brickSizeAndOffset.w - row * brickSizeAndOffset.y;

                // Loops over only half the columns, because each step swaps a pair; looping over
                // all 8 would swap every pair back.
                for (int col = 0; col < LEVEL_COLUMNS / 2; col++)
                {
                    flippedIdx = FlipColumnIndex( idx, out column, out flippedColumn );

                    Brick last = bricks[idx];
                    Brick current = bricks[flippedIdx];

                    bricks[flippedIdx] = last;
                    bricks[idx] = current;

                    // current moves from flippedIdx to idx, so it takes idx and the original
                    // column. pos.y is shared because both bricks stay in the same row.
                    if (current != null)
                    {
                        // Flip the brick
                        current.SetFlippedIndex( idx, column );
                        pos.x = column * brickSizeAndOffset.x + brickSizeAndOffset.z;
                        current.transform.localPosition = pos;
                        HandleBrickDataFlipping( current );
                    }

                    if (last != null)
                    {
                        // Flip the brick
                        last.SetFlippedIndex( flippedIdx, flippedColumn );
                        pos.x = flippedColumn * brickSizeAndOffset.x + brickSizeAndOffset.z;
                        last.transform.localPosition = pos;
                        HandleBrickDataFlipping( last );
                    }

                    idx++;
                }
            }

            for (int row = 0; row < LEVEL_ROWS; row++)
            {
                idx = row * LEVEL_COLUMNS;

                for (int col = 0; col < LEVEL_COLUMNS / 2; col++)
                {
                    flippedIdx = FlipColumnIndex( idx );
                    List<Brick> last = movingBricks[idx];
                    List<Brick> current = movingBricks[flippedIdx];

                    movingBricks[idx] = current;
                    movingBricks[flippedIdx] = last;

                    idx++;
                }
            }

            // These lists store cell numbers rather than bricks, so they are remapped with the
            // same mirroring.
            FlipIndices( bricksAvailableForPowerUp );
            FlipIndices( emptyBrickIndices );
        }

        private void FlipIndices( List<byte> list )
        {
            int size = list.Count;
            for (int i = 0; i < size; i++)
            {
                int idx = list[i];
                int flippedIdx = FlipColumnIndex( idx );
                list[i] = (byte) flippedIdx;
            }
        }

        /// <summary>
        /// Must run after SetFlippedIndex so that BrickIndex already holds the new cell. A moving
        /// brick re-anchors its origin there, a spawning brick recomputes its surrounding cells and
        /// a border portal recomputes its side.
        /// </summary>
        private void HandleBrickDataFlipping( Brick brick )
        {
            if (brick.IsMovingBrick)
            {
                brick.SetMovingBrickOriginBrickIndex( brick.BrickIndex );
            }

            switch (brick.Type)
            {
                case BrickType.Spawning:
                {
                    ( (Brick_Spawning) brick ).RefreshSurroundingIndices();
                    break;
                }
                case BrickType.BorderPortal:
                {
                    ( (Brick_BorderPortal) brick ).RefreshPortalSide();
                    break;
                }
            }
        }

        /// <summary>
        /// Scans cells in order for the first gem that is not yet in the saved collected list and
        /// writes that cell into slot i, then saves. It returns that cell, or saves and returns -1
        /// when every gem on the grid is already listed.
        /// </summary>
        private int HandleLevelWithCollectedGemChange( LevelData levelData, int collectedIndex, int i )
        {
            int cellCounter = 0;
            for (int r = 0; r < LEVEL_ROWS; r++)
            {
                for (int c = 0; c < LEVEL_COLUMNS; c++)
                {
                    Brick b = bricks[cellCounter];
                    if (b != null && b.Type == BrickType.Gem && !levelData.gemBricksCollected.Contains( cellCounter ))
                    {
                        levelData.gemBricksCollected[i] = cellCounter;
                        GameManager.Instance.SaveGame();
                        return cellCounter;
                    }
                    cellCounter++;
                }
            }
            GameManager.Instance.SaveGame();
            return -1;
        }

        /// <summary>
        /// Links portals two by two in listed order: entries 0 and 1, then 2 and 3, and so on. With
        /// 3 entries, entry 2 pairs with entry 0, so entry 0's OutputPortal ends up as entry 2
        /// while entry 1 still points to entry 0. This runs before any breakout flip, and the links
        /// are object references, so they follow the bricks when they move.
        /// </summary>
        private void CreateLinkBetweenPortals()
        {
            int numPortals = borderPortalIndices.Count;
            if (numPortals > 0)
            {
                for (int i = 0; i < numPortals; i += 2)
                {
                    int indexA = borderPortalIndices[i];
                    int indexB = 0;

                    if (i + 1 < numPortals)
                    {
                        indexB = borderPortalIndices[i + 1];
                    }
                    else
                    {
                        indexB = borderPortalIndices[0];
                    }

                    Brick_BorderPortal a = (Brick_BorderPortal) bricks[indexA];
                    Brick_BorderPortal b = (Brick_BorderPortal) bricks[indexB];
                    a.OutputPortal = b;
                    b.OutputPortal = a;

                    ( (Brick_Dummy) bricks[indexA - LEVEL_COLUMNS] ).BrickPointer = a;
                    ( (Brick_Dummy) bricks[indexA + LEVEL_COLUMNS] ).BrickPointer = a;
                    ( (Brick_Dummy) bricks[indexB - LEVEL_COLUMNS] ).BrickPointer = b;
                    ( (Brick_Dummy) bricks[indexB + LEVEL_COLUMNS] ).BrickPointer = b;
                }
            }
        }

        /// <summary>
        /// Serializable pair, so a fixed power-up placement can be stored in the level asset and
        /// edited in the list above.
        /// </summary>
        [Serializable]
        public class PowerUpTypeAndBrickIndex
        {
            public PowerUp.PowerUpType powerUpType;
            public byte brickIndex;

            public PowerUpTypeAndBrickIndex( PowerUp.PowerUpType type, byte index )
            {
                this.powerUpType = type;
                this.brickIndex = index;
            }
        }
    }
}
