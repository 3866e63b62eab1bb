/*
 * A brick that spawns up to two bricks of the level's spawning type into empty neighbouring cells
 * on a random 8–10 second cooldown, pulsing its scale through an animation curve as each spawn
 * happens. The level is an 8-column grid addressed by a flat index, so neighbours are found by
 * adding fixed offsets and dropping any that fall outside the array or wrap across a row edge.
 * ResetBrick must run before OnUpdate, because it creates the index lists, reads the current level
 * and fills the neighbour list. Each frame, a shader property receives the fraction of the
 * cooldown that has elapsed.
 */
using System.Collections.Generic;
using UnityEngine;
using Titan.Audio;
using Titan.Managers;
using Titan.Localization;
using Titan.Match.VisualEffects;

namespace Titan.Match
{
    public class Brick_Spawning : Brick
    {
        #region Polymorphic private variables
        [SerializeField]
        private AnimationCurve spawnAnimationCurve = default;
        #endregion

        #region Constants
        /// <summary>
        /// Length of the scale pulse; the pulse starts this many seconds before the cooldown ends.
        /// </summary>
        private const float ANIMATION_TIME = 0.35f;
        private const float MIN_SPAWN_COOLDOWN = 8f;
        private const float MAX_SPAWN_COOLDOWN = 10f;
        private const int BRICKS_SPAWNED_PER_COOLDOWN = 2;
        #endregion

        #region Private variables
        private float spawnCooldown;

        private float timer;
        private float startAnimationTime;
        private bool areFading;

        private bool hasSpawned;
        private int currentCooldownBrickCounter;
        private int spawnProgress_propId;
        private float oneOverAnimationTime = (1.0f / ANIMATION_TIME);
        /// <summary>
        /// Shared by every spawning brick: the eight flat-index steps to neighbours in a grid eight
        /// wide (±8 vertical, ±1 horizontal, the rest diagonal).
        /// </summary>
        private static int[] offsets;

        private List<int> availableIndices;
        private List<int> surroundingIndices;
        private Level currentLevel;
        private BrickType spawningBrickType;
        #endregion

        #region Override methods
        protected override void OnInitialize()
        {
            // Caches the shader property id once, so ResetBrick and OnUpdate can set it without a
            // string lookup.
            spawnProgress_propId = Shader.PropertyToID("_SpawnProgress");
        } // OnInitialize

        public override void ResetBrick(int brickIndex)
        {
            base.ResetBrick(brickIndex);
            currentCooldownBrickCounter = BRICKS_SPAWNED_PER_COOLDOWN;
            availableIndices = new List<int>(8);
            surroundingIndices = new List<int>(8);
            currentLevel = LevelManager.Instance.CurrentLevel;
            spawningBrickType = currentLevel.SpawningBrickType;

            timer = 0f;
            // Example: a cooldown of 9 s puts the start of the animation at 8.65 s.
            spawnCooldown = Random.Range(MIN_SPAWN_COOLDOWN, MAX_SPAWN_COOLDOWN);
            startAnimationTime = spawnCooldown - ANIMATION_TIME;
            hasSpawned = false;
            if (offsets == null)
                offsets = new int[] { -8, -1, 1, 8, -9, -7, 7, 9 };
            RefreshSurroundingIndices();
            // Because sharedMaterial is used, the progress value goes to the material shared by
            // every renderer that uses it, not to a per-brick copy.
            spriteRenderer.sharedMaterial.SetFloat(spawnProgress_propId, 0);
        } // ResetBrick

        public void RefreshSurroundingIndices()
        {
            surroundingIndices.Clear();

            for (int i = 0; i < offsets.Length; i++)
            {
                int index = (brickIndex + offsets[i]);
                if (index < 0 || index >= currentLevel.Bricks.Length)
                    continue;
                // Example: for a brick in column 0 at index 16, offset -1 gives 15 (column 7), so
                // the step wrapped to the previous row and is dropped; offset 7 gives 23 (column
                // 7) and is dropped too.
                int column = index % 8;
                if (Mathf.Abs(column - brickColumn) > 1)
                    continue;
                surroundingIndices.Add(index);
            }
        } // RefreshSurroundingIndices

        public override void OnUpdate()
        {
            base.OnUpdate();
            // Nothing happens until the timer passes startAnimationTime. After that, each frame
            // either plays the pulse or, once past the full cooldown, rolls the next cooldown.
            if (timer > startAnimationTime)
            {
                if (timer > spawnCooldown)
                {
                    // Subtracting rather than zeroing keeps the overshoot, so the next cycle
                    // starts slightly ahead.
                    timer -= spawnCooldown;
                    hasSpawned = false;
                    spawnCooldown = Random.Range(MIN_SPAWN_COOLDOWN, MAX_SPAWN_COOLDOWN);
                    startAnimationTime = spawnCooldown - ANIMATION_TIME;
                    transform.localScale = Vector3.one;
                }
                else
                {
                    // Maps the last 0.35 s of the cooldown onto 0–1. For example, 0.245 s into the
                    // pulse gives 0.7, the point where spawning happens, once per cycle.
                    float time = (timer - startAnimationTime) * oneOverAnimationTime;

                    float scale = spawnAnimationCurve.Evaluate(time);
                    transform.localScale = Vector3.one * scale;
                    if (time >= 0.7f && hasSpawned == false)
                    {
                        SpawnBricksAround();
                        hasSpawned = true;
                    }
                }
            }
            timer += Time.deltaTime;
            spriteRenderer.sharedMaterial.SetFloat(spawnProgress_propId, timer / spawnCooldown);
        } // OnUpdate

        private void SpawnBricksAround()
        {
            currentCooldownBrickCounter = BRICKS_SPAWNED_PER_COOLDOWN;
            availableIndices.Clear();

            // Neighbours were computed at reset; for a moving brick they are recomputed here so
            // they match its current index.
            if (IsMovingBrick)
                RefreshSurroundingIndices();

            for (int i = 0; i < surroundingIndices.Count; i++)
            {
                int tmpIndex = surroundingIndices[i];
                // A cell counts as free only when it holds no brick and no moving brick is listed
                // for it.
                if (currentLevel.Bricks[tmpIndex] == null && currentLevel.MovingBricks[tmpIndex].Count == 0)
                    availableIndices.Add(tmpIndex);
            }

            // Picks random free cells without repeats until two are placed or none remain, so with
            // one free cell only one brick spawns.
            while (currentCooldownBrickCounter > 0 && availableIndices.Count > 0)
            {
                currentCooldownBrickCounter--;
                int currentIndex = availableIndices[Random.Range(0, availableIndices.Count)];
                availableIndices.Remove(currentIndex);
                Brick brickReference = BrickPool.Instance.Pull((byte)spawningBrickType, currentIndex);

                Vector3 brickPosition = Vector3.zero;
                // Grid to world: x = column * BrickSizeAndOffset.x + .z and y = .w - row * .y, so
                // rows grow downward from the top offset.
                brickPosition.x = brickReference.BrickColumn * currentLevel.BrickSizeAndOffset.x + currentLevel.BrickSizeAndOffset.z;
                brickPosition.y = currentLevel.BrickSizeAndOffset.w - brickReference.BrickRow * currentLevel.BrickSizeAndOffset.y;

                brickReference.Place(brickPosition, true);

                if (brickReference.BrickShield != null)
                    brickReference.BrickShield.gameObject.SetActive(false);

                brickReference.MarkAsSpawning(areFading);
                currentLevel.Bricks[currentIndex] = brickReference;
                currentLevel.NumberOfDestroyableBricks++;

                // A smaller row number is higher up, so a brick placed above the current highest
                // row moves the top marker.
                if (brickReference.BrickRow < (BrickPool.Instance.HighestBrickRow))
                    BrickPool.Instance.SetHighestBrickTop();
            }
        } // SpawnBricksAround

        #endregion

        #region Private methods
        private void SpawnBrick()
        {
            Level currentLevel = LevelManager.Instance.CurrentLevel;
            if (currentLevel.EmptyBrickIndices.Count > 0)
            {
                // Only empty indices before the pool's lowest row are eligible. After sorting,
                // FindIndex gives how many indices lie below that limit, and that count is the
                // exclusive bound of the random pick; for example, LowestBrickRow 5 allows indices
                // up to 39.
                int lastAllowedIndex = BrickPool.Instance.LowestBrickRow * 8 - 1;
                currentLevel.EmptyBrickIndices.Sort();
                int lastIndex = currentLevel.EmptyBrickIndices.FindIndex(x => x > lastAllowedIndex);
                int emptyIndex = currentLevel.EmptyBrickIndices[Random.Range(0, lastIndex)];

                Brick brickReference = BrickPool.Instance.Pull((byte)spawningBrickType, emptyIndex);

                Vector3 brickPosition = Vector3.zero;
                brickPosition.x = brickReference.BrickColumn * currentLevel.BrickSizeAndOffset.x + currentLevel.BrickSizeAndOffset.z;
                brickPosition.y = currentLevel.BrickSizeAndOffset.w - brickReference.BrickRow * currentLevel.BrickSizeAndOffset.y;

                brickReference.Place(brickPosition, true);
                brickReference.MarkAsSpawning(areFading);

                if (brickReference.BrickShield != null)
                    brickReference.BrickShield.gameObject.SetActive(false);

                currentLevel.Bricks[emptyIndex] = brickReference;
                currentLevel.NumberOfDestroyableBricks++;

                if (brickReference.BrickRow < (BrickPool.Instance.HighestBrickRow))
                    BrickPool.Instance.SetHighestBrickTop();
            }
        } // SpawnBrick
        #endregion
    } // Brick_Spawning
}
