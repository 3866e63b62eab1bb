/*
 * Keeps a reusable stock of brick instances for each prefab of the current theme, and tracks how
 * many live bricks sit in each of 14 rows so the lowest and highest occupied rows are known. It
 * also moves the whole brick body down under time pressure until the lowest brick reaches a death
 * line set above the pad. In addition, it owns the list of bricks whose hit animations are
 * running. Awake must run first, and ApplyTheme must run before Initialize, Pull or CreateBrick,
 * because those need the prefabs, stacks and material copies that ApplyTheme builds. Each frame,
 * UpdateBrickPoolPosition runs the time-pressure step, then the brick updates, then commits the
 * new position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Titan.Managers;
using Titan.Match.VisualEffects;
using Titan.GameStates;
using Titan.Ui;
using Random = UnityEngine.Random;

namespace Titan.Match
{
    public class BrickPool : MonoBehaviour
    {
        [SerializeField]
        private TutorialTip_DeathLineLaser tutorialTip_DeathLineLaser = null;
        [SerializeField]
        private MeshRenderer lowestLineRenderer = null;

        public BrickTheme CurrentBrickTheme => currentBrickTheme;
        public List<Brick> DestroyedBricks => destroyedBricks;
        public Vector2 MoveVector => moveVector;
        public int[] OnHitScaleAnimatorBrickOffsets => onHitScaleAnimatorBrickOffsets;
        public float[] OnHitScaleAnimatorBrickPropagationWeights => onHitScaleAnimatorBrickPropagationWeights;
        public bool IsLowestBrickOnLowestPoint => isLowestBrickOnLowestPoint;
        public float LowestBrickBottom => lowestBrickBottom;
        public int LowestBrickRow => lowestBrickRow;
        public int HighestBrickRow => highestBrickRow;
        public float HighestBrickTop => highestBrickTop;
        public float LowestPosition => lowestPosition;

        private const float DEATH_LINE_OFFSET_MULTIPLIER_BREAKOUT = 4.2f; // The death line offset is set higher during breakout since speed is much higher
        private const float DEATH_LINE_OFFSET_MULTIPLIER_LEVELTREE = 4.2f; // The death line offset is set higher when bricks are moving since speed increases
        private const float DEATH_LINE_TUTORIAL_PROXIMITY_TRIGGER = 4f; // When the distance between Deathline and the bottom of the lowest brick bottom exceeds DEATH_LINE_OFFSET_MULTIPLIER * DEATH_LINE_TUTORIAL_PROXIMITY_TRIGGER, Tutorial can be triggered

        /// <summary>
        /// World-space y of the death line, written by DeathLinePosition. TimePressureMove compares
        /// it against the lowest brick bottom plus the pool's world y.
        /// </summary>
        private float lowestPosition;

        private static BrickPool instance;

        /// <summary>
        /// One stack of inactive bricks per prefab index of the current theme, built by
        /// InitializeBrickThemePrefabs. Pull pops from it, and Put, ClearLevelBricks and
        /// CreateBrick push onto it.
        /// </summary>
        private Stack<Brick>[] pool;
        private Brick[] prefabs;
        private BrickTheme currentBrickTheme;
        /// <summary>
        /// Per-prefab copies of the prefab materials. CreateBrick assigns the copy as the shared
        /// material of every brick of that index, so a change to one copy reaches all of those
        /// bricks at once.
        /// </summary>
        private Material[] prefabMaterials;


        /// <summary>
        /// Bricks returned through Put without ignoreDestroyed. The list is cleared by ApplyTheme,
        /// ClearPool and ClearLevelBricks.
        /// </summary>
        private List<Brick> destroyedBricks;



        /// <summary>
        /// Target local position of the pool. It reaches the transform in TimePressureMove when a
        /// clamp happens, in UpdateBrickPoolPosition while moving, or directly in
        /// TeleportBrickPoolPosition.
        /// </summary>
        private Vector3 newLocalPosition;
        /// <summary>
        /// Difference between the target and the current local position. It is refreshed only on
        /// frames where UpdateBrickPoolPosition is moving, so it keeps its last value otherwise.
        /// </summary>
        private Vector2 moveVector;

        private MatchLogicController matchLogicController;
        private InfiniteBackgroundController infiniteBackgroundController;


        /// <summary>
        /// The offsets and weights are paired by array position: the first four offsets get 0.8 and
        /// the last four get 0.5.
        /// </summary>
        private int[] onHitScaleAnimatorBrickOffsets;
        private float[] onHitScaleAnimatorBrickPropagationWeights;

        /// <summary>
        /// Bricks with running hit animations, plus a stack of detached nodes that is reused so
        /// adding a brick does not allocate a new node each time.
        /// </summary>
        private LinkedList<Brick> onHitAnimatorBricks;
        /// <summary>
        /// Kept as fields and shared by OnHitAnimatorUpdate and PrewarmAnimatorUpdateUntilEmpty.
        /// The next node is saved before each brick update runs.
        /// </summary>
        private LinkedListNode<Brick> onHitAnimatorBricksIterationNode;
        private LinkedListNode<Brick> onHitAnimatorBricksIterationNodeNext;
        private Stack<LinkedListNode<Brick>> onHitAnimatorNodesStack;


        /// <summary>
        /// Downward speed of the pool in local units per second. Zero disables the movement step in
        /// UpdateBrickPoolPosition.
        /// </summary>
        private float timePressureVelocity;

        /// <summary>
        /// Row 0 is the top row and higher indices lie lower, because each lowestBrickBottoms entry
        /// is one brick height below the previous one.
        /// </summary>
        private int[] numberOfBricksInRow;
        /// <summary>
        /// Largest row index that holds a counted brick, or -1 when no row holds one. In that case
        /// lowestBrickBottom keeps its previous value.
        /// </summary>
        private int lowestBrickRow;
        private float lowestBrickBottom;
        private float[] lowestBrickBottoms;
        private bool isLowestBrickOnLowestPoint;

        private int highestBrickRow;
        private float highestBrickTop;

        public static BrickPool Instance
        {
            get
            {
                return instance;
            }
        }

        private void Awake()
        {
            // Only the first instance sets the singleton and allocates its collections. Any later
            // instance leaves its own fields null.
            if (instance == null)
            {
                instance = this;

                destroyedBricks = new List<Brick>();

                onHitScaleAnimatorBrickOffsets = new int[] { -8, -1, 1, 8, -9, -7, 7, 9 };
                onHitScaleAnimatorBrickPropagationWeights = new float[] { 0.8f, 0.8f, 0.8f, 0.8f, 0.5f, 0.5f, 0.5f, 0.5f };
                onHitAnimatorBricks = new LinkedList<Brick>();
                onHitAnimatorNodesStack = new Stack<LinkedListNode<Brick>>();

                // Both row arrays are fixed at 14 entries, and every row loop and the highest-row
                // scan assume this size.
                numberOfBricksInRow = new int[14];
                lowestBrickBottoms = new float[14];
            }
        }

        public void Initialize(BreakoutModeLevelCleaner breakoutModeLevelCleaner, ref Pad padInstance, float leftBorder, float rightBorder)
        {
            matchLogicController = (MatchLogicController)MatchGameState.Instance.LogicController;
            infiniteBackgroundController = matchLogicController.InfiniteBackgroundController;

            Vector4 brickSizeAndOffset = LevelManager.Instance.CurrentLevel.BrickSizeAndOffset;

            // Bottom edge of row 0, taken as the row's centre offset (w) minus half a brick height
            // (y). For example, w 10 and y 1 give 9.5 for row 0 and 6.5 for row 3.
            float baseLowestBottom = brickSizeAndOffset.w - brickSizeAndOffset.y / 2;
            for (int i = 0; i < 14; ++i)
            {
                lowestBrickBottoms[i] = baseLowestBottom - i * brickSizeAndOffset.y;
            }

            ResetBricksInRowTracker();


            // Only breakout mode pre-creates bricks, sized from every breakout level, before play
            // starts.
            if (LevelManager.Instance.IsBreakoutMode)
            {
				PrefillPool(breakoutModeLevelCleaner,ref padInstance, leftBorder, rightBorder);
            }
        }

        /// <summary>
        /// Hides shields at once by deactivating their objects, without the animated path of
        /// BrickShield.DeactivateShield.
        /// </summary>
        public void DisableBrickShields()
        {
            foreach (Brick b in LevelManager.Instance.CurrentLevel.Bricks)
            {
                if (b != null && b.BrickShield != null)
                {
                    b.BrickShield.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Clears the row counts and sets lowestBrickRow to -1 and highestBrickRow to 0.
        /// lowestBrickBottom and highestBrickTop are left unchanged.
        /// </summary>
        public void ResetBricksInRowTracker()
        {
            lowestBrickRow = -1;

            highestBrickRow = 0;

            isLowestBrickOnLowestPoint = false;

            for (int i = 0; i < 14; ++i)
            {
                numberOfBricksInRow[i] = 0;
            }
        }

        /// <summary>
        /// Initializes each breakout level and takes, for each of 10 color indices, the largest
        /// count any single level needs. It then creates that many inactive bricks per prefab
        /// index. For example, if one level uses color 2 five times and another seven times, seven
        /// bricks of prefab 2 are created.
        /// </summary>
        private void PrefillPool(BreakoutModeLevelCleaner breakoutModeLevelCleaner, ref Pad padInstance, float leftBorder, float rightBorder)
        {
            Level[] breakoutLevels = LevelManager.Instance.BreakoutLevels;
            int[] currentLevelBrickColorUsage = new int[10];
            int[] prefabPrewarmCount = new int[10];

            Level currentLevel;
            for (int i = 0; i < breakoutLevels.Length; ++i)
            {
                currentLevel = breakoutLevels[i];
                currentLevel.InitializeLevel(ref padInstance, leftBorder, rightBorder, false);

                // A byte value of byte.MaxValue is skipped, so it marks a slot without a brick.
                foreach (byte colorIndex in currentLevel.BrickIndices)
                {
                    if (colorIndex < byte.MaxValue)
                    {
                        ++currentLevelBrickColorUsage[colorIndex];
                    }
                }

                // Keeps the per-color maximum and zeroes the count, so the next level is counted
                // from scratch.
                for (int j = 0; j < currentLevelBrickColorUsage.Length; ++j)
                {
                    if (currentLevelBrickColorUsage[j] > prefabPrewarmCount[j])
                    {
                        prefabPrewarmCount[j] = currentLevelBrickColorUsage[j];
                    }

                    currentLevelBrickColorUsage[j] = 0;
                }
            }

            int prewarmBrickCount;
            Brick newBrick = null;

            for (int j = 0; j < prefabPrewarmCount.Length; ++j)
            {
                newBrick = null;
                prewarmBrickCount = prefabPrewarmCount[j];

                for (int i = 0; i < prewarmBrickCount; ++i)
                {
                    newBrick = CreateBrick((byte)j);
                }

                // The cleaner gets the last brick created for this prefab index together with the
                // count. Prefab indices with a count of zero are skipped.
                if (newBrick != null)
                {
                    breakoutModeLevelCleaner.PrefillPool(newBrick, prewarmBrickCount);
                }
            }
        }


        /// <summary>
        /// Moves the pool immediately, bypassing the per-frame step, and re-derives
        /// lowestBrickBottom from the tracked lowest row when there is one.
        /// </summary>
        public void TeleportBrickPoolPosition(Vector2 newPosition)
        {
            newLocalPosition = newPosition;
            transform.localPosition = newPosition;

            if (lowestBrickRow >= 0)
            {
                lowestBrickBottom = lowestBrickBottoms[lowestBrickRow];
            }
        }

        /// <summary>
        /// Only stores the target and the background offset. The transform takes the new value
        /// later, in UpdateBrickPoolPosition, and only while time pressure is moving the pool.
        /// </summary>
        public void SetBrickPoolPosition(Vector2 newLocalPosition, float curveSample)
        {
            this.newLocalPosition = newLocalPosition;
            infiniteBackgroundController.SetNormalizedOffset(curveSample);
        }

        public void TimePressureOFF()
        {
            timePressureVelocity = 0f;
        }

        /// <summary>
        /// The speed comes from the breakout level collection in breakout mode, and from the
        /// current level otherwise.
        /// </summary>
        public void TimePressureON()
        {
            LevelManager levelManager = LevelManager.Instance;
            if (levelManager.IsBreakoutMode)
            {
                timePressureVelocity = BreakoutLevelCollection.Instance.BrickPoolMovingVelocity;
            }
            else
            {
                timePressureVelocity = levelManager.CurrentLevel.MovingBricksVelocity;
            }
        }

        /// <summary>
        /// The line starts at the pad's y. In breakout mode, or on levels with moving bricks, it is
        /// raised by 4.2 ball radii and the line renderer is shown there. For example, a pad at -4
        /// with radius 0.25 gives -2.95. Otherwise the renderer is hidden and the line stays at the
        /// pad's y.
        /// </summary>
        public void DeathLinePosition()
        {
            lowestPosition = Pad.Instance.transform.position.y;

            LevelManager levelManager = LevelManager.Instance;
            if (levelManager.IsBreakoutMode)
            {
                lowestPosition += BallPool.Instance.PrefabRadius * DEATH_LINE_OFFSET_MULTIPLIER_BREAKOUT;

                lowestLineRenderer.gameObject.SetActive(true);
                Vector3 lowestLinePosition = lowestLineRenderer.transform.position;
                lowestLinePosition.y = lowestPosition;
                lowestLineRenderer.transform.position = lowestLinePosition;
            }
            else if (levelManager.CurrentLevel.MovingBricksVelocity > 0)
            {
                lowestPosition += BallPool.Instance.PrefabRadius * DEATH_LINE_OFFSET_MULTIPLIER_LEVELTREE;

                lowestLineRenderer.gameObject.SetActive(true);
                Vector3 lowestLinePosition = lowestLineRenderer.transform.position;
                lowestLinePosition.y = lowestPosition;
                lowestLineRenderer.transform.position = lowestLinePosition;
            }
            else
            {
                lowestLineRenderer.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Moves the target down by deltaTime times the velocity. If that would put the lowest
        /// brick bottom below the death line, the move is clamped so the bottom rests exactly on
        /// the line, and on time-pressure levels the loss conditions are raised. A body already
        /// below the line is pushed back up to it.
        /// </summary>
        private void TimePressureMove()
        {
            // lowestBrickBottom is relative to the pool, so the pool's world y is added to compare
            // it with the world-space death line.
            float lowestBrickBottomprev = lowestBrickBottom + transform.position.y;
            float lowestValue = lowestBrickBottomprev - lowestPosition;

            var levelManager = LevelManager.Instance;
            var currentLevel = levelManager.CurrentLevel;
            bool handleTimePressure = true;
            // On levels that do not move their bricks, the clamp still runs, but the tutorial tip
            // and the loss conditions are skipped.
            if (!levelManager.IsBreakoutMode && currentLevel.MovingBricksVelocity <= 0)
            {
                handleTimePressure = false;
            }


            if (handleTimePressure)
            {
                // The tip is offered once the gap is under four brick heights. For example, with a
                // brick height of 0.5 it appears when the gap drops below 2.
                if (lowestValue < currentLevel.BrickSizeAndOffset.y * DEATH_LINE_TUTORIAL_PROXIMITY_TRIGGER)
                {
                    tutorialTip_DeathLineLaser.TryShow();
                }
            }

            // This is written every call, so the flag tracks whether the tip is shown on each
            // moving frame.
            MatchLogicController.isTouchInteractingWithUi = tutorialTip_DeathLineLaser.IsShown;

            isLowestBrickOnLowestPoint = lowestValue < 0.0f;


            if (!isLowestBrickOnLowestPoint)
            {
                // For example, a velocity of 2 at a deltaTime of 0.2 gives a move of 0.4. With a
                // gap of 0.3 the new gap is -0.1.
                float deltaMove = Time.deltaTime * timePressureVelocity;
                newLocalPosition.y -= deltaMove;

                //  Sometimes it happens that frame rate varies so much that deltaMove overshoots past deathline for a fraction
                //  of a second and then the body resets back satisfying neither Lost condition, nor DeathTouch condition.
                //  Calling the Lost condition handling code here, allows us to catch these cases and set the level as lost.
                //  It also has the added benefit that the brick body can stop moving. Also to be able to reuse the same
                //  flow, we need to use a temporary variable and notify the current brick body emulation of the update
                //  then recalculate the lowestValue which should make isLowestBrickOnLowestPoint true, since our temporary
                //  variable is regressed to what's the current brick body emulation.
                lowestBrickBottomprev -= deltaMove;
                lowestValue = lowestBrickBottomprev - lowestPosition;
                isLowestBrickOnLowestPoint = lowestValue < 0.0f;


                // Continuing the example, subtracting -0.1 takes the total move back to 0.3, which
                // puts the bottom exactly on the line.
                if (isLowestBrickOnLowestPoint)
                {
                    // Commit this update to the current brick body emulation
                    newLocalPosition.y -= lowestValue;
                    transform.localPosition = newLocalPosition;

                    if (handleTimePressure)
                    {
                        matchLogicController.SetLostCondition();
                        matchLogicController.SetDeathLineReachedCondition();
                    }
                }
            }
            else
            {
                // The gap is already negative, so subtracting it raises the pool until the bottom
                // sits on the line.
                newLocalPosition.y -= lowestValue;
                transform.localPosition = newLocalPosition;
            }
        }

        public void HideDeathLineTutorial()
        {
            if (tutorialTip_DeathLineLaser.IsShown)
            {
                tutorialTip_DeathLineLaser.Hide();
            }
        }

        /// <summary>
        /// Runs OnUpdate on every non-null brick of the current level, including bricks that are
        /// not moving.
        /// </summary>
        private void UpdateBricks()
        {
            foreach (Brick b in LevelManager.Instance.CurrentLevel.Bricks)
            {
                if (b != null)
                {
                    b.OnUpdate();
                }
            }
        }

        /// <summary>
        /// Prepares bricks with prerequisites for the physics update. Updates per frame bricks.
        /// </summary>
        public void UpdateBricks_EarlyUpdate()
        {
            foreach (Brick b in LevelManager.Instance.CurrentLevel.Bricks)
            {
                if (b != null)
                {
                    b.OnEarlyUpdate();
                }
            }
        }

        /// <summary>
        /// The time-pressure step runs before the brick updates, so the bricks see this frame's
        /// isLowestBrickOnLowestPoint. The position is committed after the updates.
        /// </summary>
        public void UpdateBrickPoolPosition(Pad padInstance, bool allowTimePressureMove = true)
        {
            // With allowTimePressureMove false, or with a velocity of zero, only the brick updates
            // run.
            bool isMoving = allowTimePressureMove && timePressureVelocity != 0.0f;

            if (isMoving)
            {
                TimePressureMove();
            }

            UpdateBricks();

            if (isMoving)
            {
                // If TimePressureMove already committed a clamp, the difference is zero, so
                // neither the transform nor the background is touched again in this frame.
                moveVector = newLocalPosition - transform.localPosition;
                if (moveVector.y != 0.0f)
                {
                    transform.localPosition = newLocalPosition;

                    if (LevelManager.Instance.IsBreakoutMode)
                    {
                        // The background advances only in breakout mode and only on frames where
                        // the pool actually moved vertically.
                        infiniteBackgroundController.ProgressToNewBackground(padInstance);
                    }
                }
            }
        }


        /// <summary>
        /// The node goes onto the free stack and is unlinked from the active list.
        /// </summary>
        private void PutOnHitAnimatorNode(LinkedListNode<Brick> node)
        {
            onHitAnimatorNodesStack.Push(node);
            onHitAnimatorBricks.Remove(node);
        }

        /// <summary>
        /// A recycled node is given the new brick. The node is appended either way and returned so
        /// the caller can later hand it back to RemoveOnHitAnimatorNode.
        /// </summary>
        private LinkedListNode<Brick> PullOnHitAnimatorNode(Brick brick)
        {
            LinkedListNode<Brick> node;
            if (onHitAnimatorNodesStack.Count > 0)
            {
                node = onHitAnimatorNodesStack.Pop();
                node.Value = brick;
            }
            else
            {
                node = new LinkedListNode<Brick>(brick);
            }

            onHitAnimatorBricks.AddLast(node);

            return node;
        }

        public void RemoveOnHitAnimatorNode(LinkedListNode<Brick> node)
        {
            PutOnHitAnimatorNode(node);
        }

        public LinkedListNode<Brick> AddOnHitAnimatorNode(Brick brick)
        {
            return PullOnHitAnimatorNode(brick);
        }

        /// <summary>
        /// Runs one animation step for each listed brick.
        /// </summary>
        public void OnHitAnimatorUpdate()
        {
            onHitAnimatorBricksIterationNode = onHitAnimatorBricks.First;
            while (onHitAnimatorBricksIterationNode != null)
            {
                // The next node is saved before the update because a brick can remove its own node
                // during the call. A removed node no longer links to the rest of the list.
                onHitAnimatorBricksIterationNodeNext = onHitAnimatorBricksIterationNode.Next;

                onHitAnimatorBricksIterationNode.Value.OnHitAnimatorUpdate();

                onHitAnimatorBricksIterationNode = onHitAnimatorBricksIterationNodeNext;
            }
        }

        /// <summary>
        /// Repeats full passes and returns only once every brick has removed its node from the
        /// list.
        /// </summary>
        public void PrewarmAnimatorUpdateUntilEmpty()
        {
            while (onHitAnimatorBricks.First != null)
            {
                onHitAnimatorBricksIterationNode = onHitAnimatorBricks.First;
                while (onHitAnimatorBricksIterationNode != null)
                {
                    onHitAnimatorBricksIterationNodeNext = onHitAnimatorBricksIterationNode.Next;

                    onHitAnimatorBricksIterationNode.Value.OnHitAnimatorUpdate();

                    onHitAnimatorBricksIterationNode = onHitAnimatorBricksIterationNodeNext;
                }
            }
        }


        /// <summary>
        /// Recolors the per-prefab material copies and the level background through the chosen
        /// scheme. Because bricks share those copies, pooled and active bricks change together.
        /// </summary>
        public void ApplyBrickColorScheme(int brickColorSchemeIndex)
        {
            currentBrickTheme.BrickColorSchemes[brickColorSchemeIndex].ApplyScheme(prefabMaterials, ((MatchLogicController)MatchGameState.Instance.LogicController).LevelBackgroundMaterial);
        }


        /// <summary>
        /// Replaces the prefab array, the stacks and the material copies with new ones sized to the
        /// theme's brick count. A prefab without a shared material leaves a null entry.
        /// </summary>
        private void InitializeBrickThemePrefabs()
        {
            prefabs = currentBrickTheme.Bricks;
            pool = new Stack<Brick>[prefabs.Length];
            prefabMaterials = new Material[prefabs.Length];

            for (int i = 0; i < prefabs.Length; ++i)
            {
                pool[i] = new Stack<Brick>();

                // Instantiate the brick material so that color swap effects the bricks in active gameplay
                // and also bricks that will show up in the future which wasn't visible during that color scheme
                if (prefabs[i].SpriteRenderer.sharedMaterial != null)
                {
                    prefabMaterials[i] = UnityEngine.Object.Instantiate(prefabs[i].SpriteRenderer.sharedMaterial);
                }
            }

            // Index 1 is read here, so the theme must provide at least two brick prefabs.
            BrickStrongerHitVisualEffect.currentStrongerBrickMaterial = prefabMaterials[1];
        }

        /// <summary>
        /// The first call builds the pool. A different theme destroys the pooled bricks and the old
        /// material copies before rebuilding. The same theme keeps the existing pool. In every case
        /// the destroyed list is cleared and the theme is initialized.
        /// </summary>
        public void ApplyTheme(BrickTheme brickTheme)
        {
            if (currentBrickTheme == null)
            {
                currentBrickTheme = brickTheme;
                InitializeBrickThemePrefabs();
            }
            else if (currentBrickTheme != brickTheme)
            {
                ClearPool();
                for (int i = 0; i < prefabMaterials.Length; ++i)
                {
                    if (prefabMaterials[i] != null)
                    {
                        UnityEngine.Object.Destroy(prefabMaterials[i]);
                    }
                }
                currentBrickTheme = brickTheme;
                InitializeBrickThemePrefabs();
            }

            destroyedBricks.Clear();

            brickTheme.Initialize();
        }


        /// <summary>
        /// Counts the brick in its row and moves the lowest row down when the brick sits in a lower
        /// row. For example, with the lowest row at 3, a brick in row 5 makes row 5 the lowest and
        /// takes lowestBrickBottoms[5].
        /// </summary>
        public void TrySetLowestBrick(Brick brick)
        {
            int brickRow = brick.BrickRow;
            ++numberOfBricksInRow[brick.BrickRow];

            if (lowestBrickRow < brickRow)
            {
                lowestBrickRow = brickRow;
                lowestBrickBottom = lowestBrickBottoms[brickRow];
            }
        }

        /// <summary>
        /// Scans from row 0 downward to the first row with a count. If every row is empty, the scan
        /// stops at row 13.
        /// </summary>
        public void SetHighestBrickTop()
        {
            highestBrickRow = 0;

            while (numberOfBricksInRow[highestBrickRow] == 0 && highestBrickRow < 13)
            {
                ++highestBrickRow;
            }

            Vector4 brickSizeAndOffset = LevelManager.Instance.CurrentLevel.BrickSizeAndOffset;
            // The top edge is the row's centre offset plus half a brick height, minus one brick
            // height per row. For example, w 10, y 1 and row 2 give 8.5.
            highestBrickTop = brickSizeAndOffset.w + brickSizeAndOffset.y * 0.5f - highestBrickRow * brickSizeAndOffset.y;
        }

        /// <summary>
        /// The slot is no longer marked empty. When the stack is empty, CreateBrick pushes a new
        /// brick that is popped straight away. Row counting is left to TrySetLowestBrick.
        /// </summary>
        public Brick Pull(byte prefabIndex, int brickIndex)
        {
            LevelManager.Instance.CurrentLevel.EmptyBrickIndices.Remove((byte)brickIndex);

            if (pool[prefabIndex].Count == 0)
            {
                CreateBrick(prefabIndex);
            }

            Brick brick = pool[prefabIndex].Pop();
            brick.ResetBrick(brickIndex);

            brick.gameObject.SetActive(true);

            return brick;
        }

        /// <summary>
        /// Deactivates and stacks the brick and marks its slot empty. A moving brick is also
        /// unlinked from its slot list and, when it spans an extra slot, from the neighbouring slot
        /// list.
        /// </summary>
        public void Put(Brick brick, bool ignoreDestroyed = false)
        {
            brick.gameObject.SetActive(false);
            pool[brick.BrickPrefabIndex].Push(brick);

            LevelManager.Instance.CurrentLevel.EmptyBrickIndices.Add((byte)brick.BrickIndex);


            if (brick.IsMovingBrick)
            {
                List<Brick>[] movingItems = LevelManager.Instance.CurrentLevel.MovingBricks;
                movingItems[brick.BrickIndex].Remove(brick);

                if (brick.MovingBrickExtraSlotColumn >= 0)
                {
                    // An extra column left of the brick's own column means the neighbouring slot
                    // is index-1, and otherwise it is index+1.
                    if (brick.MovingBrickExtraSlotColumn < brick.BrickColumn)
                    {
                        movingItems[brick.BrickIndex - 1].Remove(brick);
                    }
                    else
                    {
                        movingItems[brick.BrickIndex + 1].Remove(brick);
                    }
                }
            }

            // With ignoreDestroyed true, the row counts, the lowest and highest rows and the
            // destroyed list are all left unchanged.
            if (!ignoreDestroyed)
            {
                destroyedBricks.Add(brick);

                int brickRow = brick.BrickRow;
                --numberOfBricksInRow[brickRow];
                if (lowestBrickRow == brickRow)
                {
                    if (numberOfBricksInRow[brickRow] == 0)
                    {
                        // Walks upward to the next row that still has bricks. For example, with
                        // counts row 3 = 2, row 4 = 0 and row 5 = 1, removing the last row-5 brick
                        // makes row 3 the lowest.
                        while (lowestBrickRow >= 0 && numberOfBricksInRow[lowestBrickRow] == 0)
                        {
                            --lowestBrickRow;
                        }

                        if (lowestBrickRow >= 0)
                        {
                            lowestBrickBottom = lowestBrickBottoms[lowestBrickRow];
                        }
                    }
                }

                if (highestBrickRow == brickRow)
                {
                    if (numberOfBricksInRow[highestBrickRow] == 0)
                    {
                        SetHighestBrickTop();
                    }
                }
            }
        }

        /// <summary>
        /// Destroys only the bricks held in the stacks, then returns every active animator node to
        /// the free stack.
        /// </summary>
        public void ClearPool()
        {
            for (int i = 0; i < pool.Length; ++i)
            {
                Stack<Brick> poolStack = pool[i];
                while (poolStack.Count > 0)
                {
                    Brick destroyedBrick = poolStack.Pop();
                    UnityEngine.Object.Destroy(destroyedBrick.gameObject);
                }
            }


            destroyedBricks.Clear();

            while (onHitAnimatorBricks.First != null)
            {
                PutOnHitAnimatorNode(onHitAnimatorBricks.First);
            }
        }

        /// <summary>
        /// Returns every level brick to its stack without the bookkeeping that Put does. Row counts
        /// are not touched here; ResetBricksInRowTracker resets them.
        /// </summary>
        public void ClearLevelBricks(Level level)
        {
            int count = level.Bricks.Length;
            Brick brick;
            for (int i = 0; i < count; ++i)
            {
                brick = level.Bricks[i];
                if (brick != null)
                {
                    brick.PowerUpType = PowerUp.PowerUpType.Undefined;
                    brick.gameObject.SetActive(false);
                    pool[brick.BrickPrefabIndex].Push(brick);
                    level.Bricks[i] = null;
                }
            }

            List<Brick>[] movingBricks = level.MovingBricks;
            // Clears the moving-brick lists for each index below the level's brick count.
            for (int i = 0; i < count; ++i)
            {
                movingBricks[i].Clear();
            }


            destroyedBricks.Clear();

            // Every slot marker is dropped, including those that Put had added.
            level.EmptyBrickIndices.Clear();
        }



        /// <summary>
        /// The new brick is parented to the pool so it moves with it, and it shares the material
        /// copy for its index. It is left inactive on the stack, so callers that need it must pop
        /// it.
        /// </summary>
        private Brick CreateBrick(byte prefabIndex)
        {
            Brick brick = UnityEngine.Object.Instantiate(prefabs[prefabIndex]);
            brick.BrickPrefabIndex = prefabIndex;
            brick.transform.parent = transform;

            brick.SpriteRenderer.sharedMaterial = prefabMaterials[prefabIndex];

            brick.Initialize();
            brick.gameObject.SetActive(false);
            pool[prefabIndex].Push(brick);

            return brick;
        }
    }
}
