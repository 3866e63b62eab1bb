/*
 * Holds one pooled brick in a grid of rows 8 columns wide, with its hit points, score value,
 * power-up and visual state, and lets subclasses extend it through virtual hooks. Initialize must
 * run before ResetBrick, TakeDamage or any update, because it caches the pool, logic controller
 * and animation helper they use. ResetBrick then places the brick in a slot. TakeDamage removes a
 * destroyed brick from level.Bricks and returns it to BrickPool. A hit starts a scale animation
 * that spreads breadth-first to neighbouring bricks through a shared node pool and static visited
 * flags. Each frame OnEarlyUpdate drives the spawn pop, a fade cycle shared by all fading bricks
 * and the sliding of moving bricks, which rewrites level.Bricks and level.MovingBricks; LateUpdate
 * clears the per-frame guards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Titan.Match
{
    public abstract class Brick : MonoBehaviour
    {
        /// <summary>
        /// With the default startingHp of 2, a critical hit of 3 takes hp to -1, so one call
        /// destroys any brick whose hp is 3 or less.
        /// </summary>
        public const int CRITICAL_DAMAGE = 3;

        [SerializeField]
        protected BrickType type;
        
        [SerializeField]
        protected int startingHp = 2;
        
        [SerializeField]
        private int brickValue = 1;

        [SerializeField]
        protected SpriteRenderer spriteRenderer;

        [SerializeField]
        protected SpriteRenderer shadowSpriteRenderer;

        /// <summary>
        /// Restored to startingHp by ResetBrick and lowered by TakeDamage; zero or below means
        /// destroyed, and OnHitEffect reads it to decide whether to play hit sound and effect.
        /// </summary>
        protected int hp;
        /// <summary>
        /// Slot in level.Bricks laid out row by row with 8 columns, so index = row * 8 + column; a
        /// sliding brick rewrites it when it takes over another cell, while movingBrickOriginIndex
        /// keeps the slot given at reset.
        /// </summary>
        protected int brickIndex;
        protected int brickRow;
        protected int brickColumn;
        byte brickPrefabIndex;
        PowerUp.PowerUpType powerUpType;
        /// <summary>
        /// Lets OnUpdate run its body at most once per frame; LateUpdate clears it.
        /// </summary>
        bool hasUpdateBeenRunThisFrame;

        protected bool ignoreCollision;

        private const float ON_HIT_PROPAGATION_THRESHOLD = 0.01f;

        [SerializeField]
        protected float onHitAnimationStrength = 1f;

        [SerializeField]
        protected float onHitAnimationScaleDuration;

        [SerializeField]
        protected AnimationCurve onHitAnimationScaleCurve;

        [SerializeField, Range(0f, 1f)]
        protected float onHitPropagationNormalizedDelay = 0.3f;

        [SerializeField, Range(0f, 1f)]
        protected float onHitPropagationMultiplier = 1f;
        /// <summary>
        /// Strength last applied to this brick's on-hit animation; neighbours queued from this
        /// brick get strengths scaled from it.
        /// </summary>
        float propagationStrength;

        Vector3 brickOriginalScale;
        /// <summary>
        /// Node in the BrickPool list of animating bricks, or null while not registered;
        /// AddOnHitAnimatorNode and ResetBrick test it for null.
        /// </summary>
        LinkedListNode<Brick> onHitAnimatorBricksNode = null;

        /// <summary>
        /// Sets bricks thet are linked to the current brick so that OnHitAnimator can run on them
        /// This is a BFS algorithm
        /// </summary>
        List<OnHitPropagationData> onHitPropagationQueue_BFS;
        /// <summary>
        /// Shared by all bricks and indexed by brickIndex, so brick indices must stay below its
        /// length of 112; a slot is marked when its brick is queued during one propagation pass,
        /// which keeps a brick from being queued twice, and ClearAllBFSNodes wipes the marks.
        /// </summary>
        static bool[] isContainedInPropagationQueue;

        BrickPool brickPool;

        [SerializeField]
        protected Audio.AudioObject OnHitAudioObject;
        [SerializeField]
        protected Audio.AudioObject onDestroyedAudioObject;
        [SerializeField]
        protected VisualEffects.VisualEffect brickHitVisualEffect;
        [SerializeField]
        VisualEffects.VisualEffect brickDestroyedVisualEffect;
        protected Vector3 destroyEffectPos;

        [SerializeField]
        protected BrickShield brickShield;
        bool isFadingBrick;
        /// <summary>
        /// These statics give every fading brick one shared phase, so they all blink together; the
        /// first fading brick updated in a frame advances the cycle and the others only copy
        /// fadeValue into their sprites.
        /// </summary>
        static BrickFadeState brickFadeState;
        static bool hasFadingBrickUpdatedThisFrame;
        static float fadingBrickTime;
        /// <summary>
        /// Alpha of the shared fade cycle, 1 when solid and 0 when ghosted; a spawning brick that
        /// should also fade waits for it to be exactly 1 before joining the cycle.
        /// </summary>
        protected static float fadeValue;

        /// <summary>
        /// One full cycle lasts 2.5 + 0.4 + 1.2 + 0.4 = 4.5 seconds: solid, fading out, ghost,
        /// fading in.
        /// </summary>
        private const float FADING_BRICK_SOLID_DURATION = 2.5f;
        private const float FADING_BRICK_FADE_DURATION = 0.4f;
        private const float FADING_BRICK_GHOST_DURATION = 1.2f;

        private const int FADING_BRICK_VALUE_MULTIPLIER = 2;

        bool isMovingBrick;
        bool isMovingRight;
        float brickHalfWidth;
        float brickHalfHeight;
        /// <summary>
        /// Horizontal distance from the brick's position to the centre of its current column; its
        /// sign tells which neighbouring column the brick overlaps.
        /// </summary>
        float movingBrickOffset;
        /// <summary>
        /// Second column in the same row that a sliding brick overlaps, or -1 for none; the brick
        /// is also listed in level.MovingBricks for that slot.
        /// </summary>
        int movingBrickExtraSlotColumn;
        protected int movingBrickOriginIndex;

        private const float MOVING_BRICK_VELOCITY = 1f;

        bool isSpawningBrick;
        bool isSpawningAndFading;
        /// <summary>
        /// Set when the spawn animation ends; until then IsSolidState reports a spawning brick as
        /// not solid.
        /// </summary>
        bool spawningCollision;
        private float spawningFadeValue;
        float spawningFadeInTime;

        private const float SPAWNING_BRICK_FADEIN_DURATION = 0.18f;

        /// <summary>
        /// Turns elapsed spawn time into the 0..1 input of popingAnimationCurve, e.g. 0.09 s into
        /// the 0.18 s pop gives 0.5.
        /// </summary>
        float oneOverSpawnDuration = 1f / SPAWNING_BRICK_FADEIN_DURATION;
        [SerializeField]
        AnimationCurve popingAnimationCurve;

        protected Titan.GameStates.MatchLogicController matchLogicController;

        OnHitScalePropagationAnimation onHitScalePropagationAnimation;

        [SerializeField] GameObject debug_powerupIndicator;

        public bool IsFadingBrick { get { return isFadingBrick; } }
        public bool IsMovingBrick { get { return isMovingBrick; } }
        public bool IsMovingRight { get { return isMovingRight; } set { isMovingRight = value; } }
        public BrickType Type { get { return type; } }
        public int BrickIndex { get { return brickIndex; } }
        public int BrickRow { get { return brickRow; } }
        public int BrickColumn { get { return brickColumn; } }
        public byte BrickPrefabIndex { get { return brickPrefabIndex; } set { brickPrefabIndex = value; } }
        public SpriteRenderer SpriteRenderer { get { return spriteRenderer; } }
        public SpriteRenderer ShadowSpriteRenderer { get { return shadowSpriteRenderer; } }

        public PowerUp.PowerUpType PowerUpType { get { return powerUpType; } set { powerUpType = value; } }

        /// <summary>
        /// brick value * brick multiplier
        /// </summary>
        public int BrickValue { get { return isFadingBrick ? brickValue * FADING_BRICK_VALUE_MULTIPLIER : brickValue; } }

        public BrickShield BrickShield { get { return brickShield; } }
        public float MovingBrickOffset { get { return movingBrickOffset; } }
        public int MovingBrickExtraSlotColumn { get { return movingBrickExtraSlotColumn; } }
        public Vector3 BrickOriginalScale { get { return brickOriginalScale; } }

        /// <summary>
        /// Only index and column change and brickRow is kept, so the flipped index must lie in the
        /// same row for row * 8 + column to stay consistent.
        /// </summary>
        public void SetFlippedIndex(int flippedBrickIndex, int flippedColumn)
        {
            brickIndex = flippedBrickIndex;
            brickColumn = flippedColumn;
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this reads: collision not ignored, and either
        /// (not spawning, and non-fading or the shared phase is Solid) or (spawning with
        /// spawningCollision set); a fading brick in FadeOut, Ghost or FadeIn is therefore not
        /// solid.
        /// </summary>
        public virtual bool IsSolidState()
        {
            //check if brick is in solid state (not fading out or it's spawned during the match)
            return !ignoreCollision && ((!isFadingBrick || brickFadeState == BrickFadeState.Solid) && !isSpawningBrick || spawningCollision && isSpawningBrick);
        }

        public void Place(Vector3 position, bool trySetLowestBrick = true)
        {
            transform.localPosition = position;

            // Dummy and BorderPortal bricks are placed without being offered to
            // BrickPool.TrySetLowestBrick.
            if (trySetLowestBrick && type != BrickType.Dummy && type != BrickType.BorderPortal)
            {
                brickPool.TrySetLowestBrick(this);
            }
        }

        public void MarkAsFading()
        {
            isFadingBrick = true;
        }

        public void MarkAsMoving()
        {
            isMovingBrick = true;

            // Half sizes come from the current level's brick size and feed the edge and column
            // math of the sliding steps, so CurrentLevel must already be set.
            Vector2 bounds = Titan.Managers.LevelManager.Instance.CurrentLevel.BrickSizeAndOffset;

            brickHalfWidth = bounds.x / 2f;
            brickHalfHeight = bounds.y / 2f;
        }

        public void MarkAsSpawning(bool isAlsoFading)
        {
            isSpawningBrick = true;
            spawningFadeInTime = 0;
            // Zero scale hides the brick until PopingAnimationStep grows it.
            transform.localScale = Vector3.zero;

            if (isAlsoFading)
            {
                isSpawningAndFading = true;
            }
        }

        /// <summary>
        /// Affects every fading brick at once: with resetTime the next cycle starts with the full
        /// 2.5 s solid period, while without it fadingBrickTime is 0, so the first
        /// FadingAnimationStep leaves Solid at once and starts fading out.
        /// </summary>
        public static void ResetFadingBrickState(bool resetTime = false)
        {
            brickFadeState = BrickFadeState.Solid;

            if (resetTime)
            {
                fadingBrickTime = FADING_BRICK_SOLID_DURATION;
            }
            else
            {
                fadingBrickTime = 0;
            }
        }

        public void Initialize()
        {
            destroyEffectPos = Vector3.zero;
            ignoreCollision = false;
            isFadingBrick = false;
            isMovingBrick = false;
            isMovingRight = true;
            movingBrickExtraSlotColumn = -1;
            isSpawningBrick = false;
            isSpawningAndFading = false;
            spawningCollision = false;
            powerUpType = PowerUp.PowerUpType.Undefined;
            // The scale held at this moment is the one ResetBrick restores later, so it must be
            // the authored scale.
            brickOriginalScale = transform.localScale;
            brickPool = BrickPool.Instance;

            if (brickShield != null)
                brickShield.Initialize();

            matchLogicController = (GameStates.MatchLogicController)GameStates.MatchGameState.Instance.LogicController;

            onHitScalePropagationAnimation = new OnHitScalePropagationAnimation(onHitAnimationScaleCurve, onHitAnimationScaleDuration);

            // On a repeat call, leftover propagation nodes go back to the OnHitPropagationData
            // pool before the list is cleared rather than being dropped.
            if (onHitPropagationQueue_BFS == null)
            {
                onHitPropagationQueue_BFS = new List<OnHitPropagationData>(112);
            }
            else
            {
                for (int i = onHitPropagationQueue_BFS.Count, j = 0; j < i; j++)
                {
                    OnHitPropagationData.Put(onHitPropagationQueue_BFS[j]);
                }
                onHitPropagationQueue_BFS.Clear();
            }

            // The node pool and the shared flag array are created once, by the first brick to
            // initialize.
            if (!OnHitPropagationData.IsInitialized)
            {
                OnHitPropagationData.Initialize();
                isContainedInPropagationQueue = new bool[112];
            }

            OnInitialize();
        }

        protected virtual void OnInitialize()
        {

        }

        /// <summary>
        /// Brick hit, returns true if brick is destroyed.
        /// </summary>
        public virtual bool TakeDamage(int damage, Level level)
        {
            // During a breakout level change hits are ignored and reported as not destroying.
            // Otherwise hp drops by damage: hp 2 hit for 1 leaves 1 and returns false, and a
            // further hit for 1 reaches 0 and runs the destroy path.
            if (Titan.Managers.LevelManager.Instance.IsBreakoutMode && matchLogicController.BreakoutLevelChangeInProgress)
                return false;

            hp -= damage;
            if (hp <= 0)
            {
                // Saved before the brick goes back to the pool, because OnDestroyEffect plays its
                // effect at this point.
                destroyEffectPos = transform.position;

                Managers.LevelManager.Instance.MatchStatTracker.OnBrickDestroyed(this);

                matchLogicController.ComboController.AddCombo(type, BrickValue);

                // The brick's world position goes to screen space through the game camera and back
                // to world space through the UI camera, so the score popup appears over the brick
                // in the UI layer.
                Vector3 worldPos = GameStates.MatchGameState.Instance.LogicController.GameCamera.WorldToScreenPoint(transform.position);
                worldPos = GameStates.MatchGameState.Instance.UiController.UiCamera.ScreenToWorldPoint(worldPos);
                matchLogicController.ScoreController.StartNewScoreAnimation(worldPos, BrickValue);

                // The slot is cleared with the current brickIndex, which for a sliding brick is
                // the last cell it took over.
                brickPool.Put(this, false);
                level.Bricks[brickIndex] = null;

                // A carried power-up spawns at the brick's position; gems get
                // movingBrickOriginIndex and other types get -1. The type is then reset so the
                // pooled brick does not drop it again.
                if (powerUpType != PowerUp.PowerUpType.Undefined)
                {
                    if (powerUpType == PowerUp.PowerUpType.Coin)
                    {
                        for (int i = 0; i < 1; i++)
                        {
                            PowerUpPool.Instance.Pull(powerUpType, transform.position, -1);
                        }
                    }
                    else if(powerUpType == PowerUp.PowerUpType.Gem)
                    {
                        PowerUpPool.Instance.Pull(powerUpType, transform.position, movingBrickOriginIndex);
                    }
                    else
                    {
                        PowerUpPool.Instance.Pull(powerUpType, transform.position, -1);
                    }
                    powerUpType = PowerUp.PowerUpType.Undefined;
                }
                return true;
            }

            // A hit that leaves the brick alive still feeds the combo, with a fixed 20 in place of
            // BrickValue.
            matchLogicController.ComboController.AddCombo(type, 20);

            return false;
        }

        /// <summary>
        /// This is the index handed to the power-up pool when a gem drops; ResetBrick sets it to
        /// the starting slot.
        /// </summary>
        public void SetMovingBrickOriginBrickIndex(int brickIndex)
        {
            movingBrickOriginIndex = brickIndex;
        }

        public void ActivateDebugPowerupIndicator()
        {
            // The indicator shows only when a power-up is assigned.
            debug_powerupIndicator.SetActive(powerUpType == PowerUp.PowerUpType.Undefined ? false : true);
        }
        public void DeactivateDebugPowerupIndicator()
        {
            debug_powerupIndicator.SetActive(false);
        }
        /// <summary>
        /// Prepares a pooled brick for a new slot: it clears flags and the power-up, restores hp
        /// and scale, and derives row and column, e.g. index 19 gives row 19 / 8 = 2 and column 19
        /// - 16 = 3.
        /// </summary>
        public virtual void ResetBrick(int brickIndex)
        {
            powerUpType = PowerUp.PowerUpType.Undefined;
            if (BuildInfo.IsDebugMenuEnabled())
            {
                DeactivateDebugPowerupIndicator();
            }

            movingBrickOriginIndex = brickIndex;
            ignoreCollision = false;
            isFadingBrick = false;

            isMovingBrick = false;
            isMovingRight = true;
            movingBrickExtraSlotColumn = -1;

            isSpawningBrick = false;
            isSpawningAndFading = false;
            spawningCollision = false;

            hp = startingHp;
            this.brickIndex = brickIndex;

            brickRow = brickIndex / 8;
            brickColumn = brickIndex - brickRow * 8;

            // Stores the slot index in the red channel as index / 255 with full alpha; fading and
            // spawning later rewrite only alpha, so red keeps this value.
            spriteRenderer.color = new Color(brickIndex / 255f, 0, 0, 1);

            if (shadowSpriteRenderer != null)
                shadowSpriteRenderer.color = Color.white;

            // A brick still animating has its scale animation reset and leaves the BrickPool
            // update list, so a reused brick does not carry an old animation.
            if (onHitAnimatorBricksNode != null)
            {
                onHitScalePropagationAnimation.ResetAnimation(this);

                brickPool.RemoveOnHitAnimatorNode(onHitAnimatorBricksNode);

                onHitAnimatorBricksNode = null;
            }

            // Restores the scale captured in Initialize, undoing both the hit animation and the
            // zero scale of spawning.
            transform.localScale = brickOriginalScale;

            spriteRenderer.sortingOrder = 1;

            if (brickShield != null)
                brickShield.ResetShield();
        }

        /// <param name="collisionPointAndNormal">xy - collision point, zw - normal</param>
        public virtual void OnHitEffect(Vector4 collisionPointAndNormal,bool playSound =true)
        {
            // The scale animation always runs and spreads to neighbours; sound and the hit effect
            // play only while hp is above zero, so a brick whose hp has reached zero gets just the
            // animation here.
            OnHitEffectInitialize();

            if (hp > 0)
            {
                if (OnHitAudioObject != null && playSound)
                {
                    OnHitAudioObject.Play();
                }
                
                if (brickHitVisualEffect != null)
                {
                    // The effect uses the collision point's x and y but the brick's own z.
                    brickHitVisualEffect.Play(new Vector3(collisionPointAndNormal.x, collisionPointAndNormal.y, transform.position.z));
                }
            }
        }

        /// <summary>
        /// Spreads breadth-first. The hit brick starts at full onHitAnimationStrength with offset 0
        /// and appends its neighbours. The loop re-reads Count, so nodes appended during it are
        /// handled in the same loop and each adds its own unmarked neighbours. This continues until
        /// strengths drop below the threshold or no new bricks are found. Nodes and flags are then
        /// cleared for the next hit.
        /// </summary>
        public virtual void OnHitEffectInitialize()
        {
            OnHitAnimatorInitialize(onHitAnimationStrength, 0, onHitPropagationQueue_BFS);

            if (onHitPropagationQueue_BFS.Count > 0)
            {
                for (int i = 0; i < onHitPropagationQueue_BFS.Count; i++)
                {
                    OnHitPropagationData data = onHitPropagationQueue_BFS[i];
                    data.brick.OnHitAnimatorInitialize(data.propagationStrengthWeight, data.normalizedTimeOffset, onHitPropagationQueue_BFS);
                }

                ClearAllBFSNodes();
            }
        }

        /// <summary>
        /// Uses destroyEffectPos saved by TakeDamage, since the brick has been returned to the pool
        /// by then.
        /// </summary>
        public virtual void OnDestroyEffect()
        {
            //destruction
            if (onDestroyedAudioObject != null)
            {
                onDestroyedAudioObject.Play();
            }
            if (brickDestroyedVisualEffect != null)
            {
                brickDestroyedVisualEffect.Play(destroyEffectPos);
            }
        }

        public void OnHitAnimatorUpdate()
        {
            onHitScalePropagationAnimation.UpdateAnimation(this);
        }

        /// <summary>
        /// A strength below 0.01 stops the spread at this brick. Otherwise the brick's animation
        /// gets this strength and offset, and its neighbours are queued with the offset lowered by
        /// onHitPropagationNormalizedDelay: with the default 0.3, ring one gets -0.3 and ring two
        /// -0.6.
        /// </summary>
        protected virtual void OnHitAnimatorInitialize(float propagationStrength, float normalizedTimeOffset, List<OnHitPropagationData> queueList)
        {
            if (propagationStrength < ON_HIT_PROPAGATION_THRESHOLD)
                return;

            this.propagationStrength = propagationStrength;

            onHitScalePropagationAnimation.AddAnimationValues(normalizedTimeOffset, propagationStrength, this);

            OnHitAnimatorPropagateToNeighbours_BFS(normalizedTimeOffset - onHitPropagationNormalizedDelay, queueList);
        }

        /// <summary>
        /// Adds brick to be updated by the OnHitAnimator manager
        /// </summary>
        public void AddOnHitAnimatorNode()
        {
            // The null check keeps a brick from being added to the pool's list twice.
            if (onHitAnimatorBricksNode == null)
                onHitAnimatorBricksNode = brickPool.AddOnHitAnimatorNode(this);
        }

        /// <summary>
        /// Removes brick from being updated by the OnHitAnimator manager
        /// </summary>
        public void RemoveOnHitAnimatorNode()
        {
            brickPool.RemoveOnHitAnimatorNode(onHitAnimatorBricksNode);
            onHitAnimatorBricksNode = null;
        }

        /// <summary>
        /// BFS
        /// </summary>
        protected virtual void OnHitAnimatorPropagateToNeighbours_BFS(float propagationNormalizedTimeOffset, List<OnHitPropagationData> queueList)
        {
            // Looks up each neighbour offset from BrickPool, paired with a weight, relative to
            // this slot. Slots outside the array are skipped, and so are bricks more than one
            // column away, which drops offsets that wrap to the far end of an adjacent row. A
            // queued neighbour's strength is multiplier * this strength * weight, e.g. 1 * 0.5 *
            // 0.6 = 0.3.
            Brick brick;

            Brick[] bricks = Titan.Managers.LevelManager.Instance.CurrentLevel.Bricks;

            int[] offsets = brickPool.OnHitScaleAnimatorBrickOffsets;
            float[] propagationWeights = brickPool.OnHitScaleAnimatorBrickPropagationWeights;

            // Sliding bricks can sit in neighbouring cells while being far apart on screen, so a
            // pair in different columns where either slides must be within 1.15 brick widths in x.
            float xDistanceThreshold = Titan.Managers.LevelManager.Instance.CurrentLevel.BrickSizeAndOffset.x * 1.15f;

            for (int offIndex = 0; offIndex < offsets.Length; offIndex++)
            {
                int index = brickIndex + offsets[offIndex];

                if (index < 0 || index >= bricks.Length)
                    continue;

                brick = bricks[index];

                if (brick != null)
                {
                    int otherBrickColumn = brick.brickColumn;
                    if (Mathf.Abs(otherBrickColumn - brickColumn) <= 1)
                    {
                        bool areMovingBricksOnDifferentColumns = brickColumn != brick.brickColumn && (isMovingBrick || brick.isMovingBrick);
                        if (areMovingBricksOnDifferentColumns)
                        {
                            float xDistance = Mathf.Abs(transform.position.x - brick.transform.position.x);
                            if (xDistance > xDistanceThreshold)
                            {
                                continue;
                            }
                        }

                        // Only unmarked slots are queued, so a brick reached from several
                        // neighbours is animated once per pass, with the values of the first
                        // neighbour that reached it.
                        if (!isContainedInPropagationQueue[brick.brickIndex])
                        {
                            OnHitPropagationData BFSNode = OnHitPropagationData.Pull(brick, propagationNormalizedTimeOffset, onHitPropagationMultiplier * propagationStrength * propagationWeights[offIndex]);
                            queueList.Add(BFSNode);
                            isContainedInPropagationQueue[brick.brickIndex] = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns every queued node to the shared pool and resets the whole flag array, not just
        /// the entries set, so the next propagation starts with no slot marked.
        /// </summary>
        void ClearAllBFSNodes()
        {
            for (int i = onHitPropagationQueue_BFS.Count - 1; i >= 0; i--)
            {
                OnHitPropagationData.Put(onHitPropagationQueue_BFS[i]);

            }
            onHitPropagationQueue_BFS.Clear();

            for (int i = 0; i < isContainedInPropagationQueue.Length; i++)
            {
                isContainedInPropagationQueue[i] = false;
            }
        }

        void SpawningAnimationStep()
        {
            if (spawningFadeValue < 1)
            {
                spawningFadeInTime -= Time.deltaTime;
                spawningFadeValue = 1f - (spawningFadeInTime / SPAWNING_BRICK_FADEIN_DURATION);

                if (spawningFadeInTime <= 0)
                {
                    spawningFadeValue = 1;

                    if (isSpawningAndFading)
                    {
                        if (fadeValue == 1)
                        {
                            MarkAsFading();
                            isSpawningBrick = false;
                        }
                    }
                    else
                    {
                        isSpawningBrick = false;
                    }

                    spawningCollision = true;


                    var ballNode = BallPool.Instance.ActiveBalls.First;
                    Vector2 body = Titan.Managers.LevelManager.Instance.CurrentLevel.BrickSizeAndOffset;
                    body /= 2;
                    while (ballNode != null)
                    {
                        Ball ball = ballNode.Value;

                        if (Misc.CircleCollisionSolver.IsIntersecting(ball.transform.position, ball.Radius, this, body))
                        {
                            TakeCriticalDamage();
                            break;
                        }
                        ballNode = ballNode.Next;
                    }
                }

                Color color = spriteRenderer.color;
                color.a = spawningFadeValue;
                spriteRenderer.color = color;

                if (shadowSpriteRenderer != null)
                    shadowSpriteRenderer.color = new Color(1, 1, 1, spawningFadeValue);
            }
            else if (fadeValue == 1)
            {
                isSpawningBrick = false;
                MarkAsFading();
            }
        }

        /// <summary>
        /// Grows the scale along popingAnimationCurve over 0.18 s, about 11 frames at 60 fps. When
        /// time runs out the scale is set to one, the brick becomes collidable, and the first
        /// active ball already overlapping it deals critical damage. A brick that should also fade
        /// stays spawning until the shared fadeValue is exactly 1, then joins the fade cycle in
        /// step with the others.
        /// </summary>
        void PopingAnimationStep()
        {
            // spawningFadeInTime starts at 0 and keeps its final value afterwards, so later frames
            // take the else branch that waits for the fade phase.
            if (spawningFadeInTime < SPAWNING_BRICK_FADEIN_DURATION)
            {
                spawningFadeInTime += Time.deltaTime;

                spawningFadeValue = popingAnimationCurve.Evaluate(spawningFadeInTime * oneOverSpawnDuration);
                transform.localScale = Vector3.one * spawningFadeValue;

                if (spawningFadeInTime >= SPAWNING_BRICK_FADEIN_DURATION)
                {
                    transform.localScale = Vector3.one;

                    if (isSpawningAndFading)
                    {
                        if (fadeValue == 1)
                        {
                            MarkAsFading();
                            isSpawningBrick = false;
                        }
                    }
                    else
                    {
                        isSpawningBrick = false;
                    }

                    spawningCollision = true;

                    // One critical hit is enough, so the search stops at the first overlapping
                    // ball.
                    var ballNode = BallPool.Instance.ActiveBalls.First;
                    Vector2 body = Titan.Managers.LevelManager.Instance.CurrentLevel.BrickSizeAndOffset;
                    body /= 2;
                    while (ballNode != null)
                    {
                        Ball ball = ballNode.Value;

                        if (Misc.CircleCollisionSolver.IsIntersecting(ball.transform.position, ball.Radius, this, body))
                        {
                            TakeCriticalDamage();
                            break;
                        }
                        ballNode = ballNode.Next;
                    }
                }
            }
            else if (fadeValue == 1)
            {
                isSpawningBrick = false;
                MarkAsFading();
            }
        }

        /// <summary>
        /// Advances the shared fade cycle at most once per frame, then applies fadeValue to this
        /// brick's sprite and shadow alpha.
        /// </summary>
        protected virtual void FadingAnimationStep()
        {
            if (!hasFadingBrickUpdatedThisFrame)
            {
                hasFadingBrickUpdatedThisFrame = true;

                float timeToProcess = Time.deltaTime;

                // The frame's time is used in pieces so a phase change inside a frame carries the
                // rest over. With 0.1 s of Solid left and a 0.3 s frame, 0.1 s ends Solid and
                // FadeOut starts at 0.4. The remaining 0.2 s leaves 0.2, so fadeValue = 0.2 / 0.4
                // = 0.5. Every phase duration is positive, so the loop ends.
                while (timeToProcess > 0)
                {
                    float deltaTime = Mathf.Min(timeToProcess, fadingBrickTime);

                    timeToProcess -= deltaTime;
                    fadingBrickTime -= deltaTime;

                    if (brickFadeState == BrickFadeState.Solid)
                    {
                        fadeValue = 1;
                        if (fadingBrickTime <= 0)
                        {
                            fadingBrickTime = FADING_BRICK_FADE_DURATION;
                            brickFadeState = BrickFadeState.FadeOut;
                        }
                    }
                    else if (brickFadeState == BrickFadeState.FadeOut)
                    {
                        // Falls from 1 to 0 across the fade-out, then FadeIn mirrors it from 0 to
                        // 1.
                        fadeValue = fadingBrickTime / FADING_BRICK_FADE_DURATION;
                        if (fadingBrickTime <= 0)
                        {
                            fadingBrickTime = FADING_BRICK_GHOST_DURATION;
                            brickFadeState = BrickFadeState.Ghost;
                        }
                    }
                    else if (brickFadeState == BrickFadeState.Ghost)
                    {
                        fadeValue = 0;
                        if (fadingBrickTime <= 0)
                        {
                            fadingBrickTime = FADING_BRICK_FADE_DURATION;
                            brickFadeState = BrickFadeState.FadeIn;
                        }
                    }
                    else if (brickFadeState == BrickFadeState.FadeIn)
                    {
                        fadeValue = 1f - (fadingBrickTime / FADING_BRICK_FADE_DURATION);
                        if (fadingBrickTime <= 0)
                        {
                            fadingBrickTime = FADING_BRICK_SOLID_DURATION;
                            brickFadeState = BrickFadeState.Solid;
                        }
                    }
                }
            }

            Color color = spriteRenderer.color;
            color.a = fadeValue;
            spriteRenderer.color = color;

            if (shadowSpriteRenderer != null)
                shadowSpriteRenderer.color = new Color(1, 1, 1, fadeValue);
        }

        /// <summary>
        /// When time passes, the brick slides at 1 unit per second inside the bounds worked out for
        /// this frame. With zero deltaTime, as when time is paused, it only picks a direction: away
        /// from an occupied right cell, then away from an occupied left cell. With both sides
        /// filled, it ends up moving right.
        /// </summary>
        void MovingBrickUpdateStep()
        {
            float deltaTime = Time.deltaTime;

            if (deltaTime > 0)
            {
                float maxDeltaMove = deltaTime * MOVING_BRICK_VELOCITY;

                Vector2 movementAreaBounds = GetMovementAreaBounds();

                Vector3 newPos = MovingBricksCollisionWithBorders(movementAreaBounds, maxDeltaMove, deltaTime);

                transform.position = newPos;
            }
            else
            {
                var bricks = Titan.Managers.LevelManager.Instance.CurrentLevel.Bricks;

                // The column checks keep the neighbour lookups inside the same row.
                if (brickColumn < 7)
                {
                    int index = brickIndex + 1;
                    Brick rightBrick = bricks[index];
                    if (rightBrick != null)
                    {
                        isMovingRight = false;
                    }
                }

                if (brickColumn > 0)
                {
                    int index = brickIndex - 1;
                    Brick leftBrick = bricks[index];
                    if (leftBrick != null)
                    {
                        isMovingRight = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns x as the leftmost and y as the rightmost reachable edge this frame, starting
        /// from ScreenBorders. The trailing side is pinned to the brick's own edge and the leading
        /// side to this frame's travel plus epsilon. The first occupied cell ahead and any ball in
        /// the way then narrow the leading side.
        /// </summary>
        Vector2 GetMovementAreaBounds()
        {
            float epsilon = 0.001f;

            Vector3 currentPos = transform.position;
            Vector2 movementAreaBounds = matchLogicController.ScreenBorders;
            Level level = Titan.Managers.LevelManager.Instance.CurrentLevel;
            Brick[] bricks = level.Bricks;
            List<Brick>[] movingBricks = level.MovingBricks;

            int lastSearhIndex;

            float deltaTime = Time.deltaTime * MOVING_BRICK_VELOCITY;

            // Cells to search ahead are (int)(travel + 1), which is 1 for any frame moving less
            // than one unit, so normally only the adjacent cell; the clamp stops at the row's end.
            int maxSearchOffset = (int)(deltaTime + 1);

            //go through all columns 
            if (isMovingRight)
            {
                lastSearhIndex = brickIndex + Mathf.Clamp(maxSearchOffset, 0, 7 - brickColumn);
                movementAreaBounds.x = currentPos.x - brickHalfWidth;
                movementAreaBounds.y = Mathf.Min(movementAreaBounds.y, currentPos.x + brickHalfWidth + deltaTime + epsilon);

                // The delegate is chosen on every call from the current direction and narrows the
                // leading bound from the bricks array.
                delegate_movementFunc = delegate_MovingRight;
            }
            else
            {
                lastSearhIndex = brickIndex - Mathf.Clamp(maxSearchOffset, 0, brickColumn);
                movementAreaBounds.y = currentPos.x + brickHalfWidth;
                movementAreaBounds.x = Mathf.Max(movementAreaBounds.x, currentPos.x - brickHalfWidth - deltaTime - epsilon);

                delegate_movementFunc = delegate_MovingLeft;
            }

            delegate_movementFunc(currentPos, bricks, movingBricks, ref movementAreaBounds, lastSearhIndex);


            // Balls block only a solid brick; a ghosted or still-spawning one slides through them.
            if (IsSolidState())
            {
                var ballNode = BallPool.Instance.ActiveBalls.First;

                while (ballNode != null)
                {
                    Ball ball = ballNode.Value;

                    Vector2 ballPos = ball.transform.position;
                    float radius = ball.Radius;
                    Vector4 AABB = new Vector4(
                        ballPos.x - radius,
                        ballPos.x + radius,
                        ballPos.y - radius,
                        ballPos.y + radius
                    );

                    float verticalPos = currentPos.y + brickHalfHeight;
                    float verticalNeg = currentPos.y - brickHalfHeight;

                    //check if circle can collide
                    if (AABB.z <= verticalPos && AABB.w >= verticalNeg)
                    {
                        // With the ball centre inside the brick's vertical band, the limit is the
                        // ball's near AABB edge. Otherwise only the ball's round cap reaches the
                        // band, and the limit is where the circle crosses the brick's top or
                        // bottom line. Radius 0.1 and centre 0.06 beyond that line give sqrt(0.01
                        // - 0.0036) = 0.08, so the limit sits 0.08 plus epsilon before the
                        // centre's x.
                        bool aboveOrBellow = ballPos.y <= verticalPos && ballPos.y >= verticalNeg;

                        if (isMovingRight)
                        {
                            // Only a ball whose left edge lies inside the reachable span can block
                            // a rightward move; the left branch mirrors this with the ball's right
                            // edge.
                            if (AABB.x > movementAreaBounds.x && AABB.x <= movementAreaBounds.y)
                            {
                                if (aboveOrBellow)
                                {
                                    movementAreaBounds.y = AABB.x - epsilon;
                                }
                                else
                                {
                                    float distFromCenter = Mathf.Abs(currentPos.y - ballPos.y) - brickHalfHeight;
                                    float distFromBrickBound = Mathf.Sqrt((ball.Radius * ball.Radius) - (distFromCenter * distFromCenter));
                                    float intersectionPoint = ballPos.x - distFromBrickBound - epsilon;
                                    if (intersectionPoint < movementAreaBounds.y)
                                    {
                                        movementAreaBounds.y = intersectionPoint;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (AABB.y >= movementAreaBounds.x && AABB.y < movementAreaBounds.y)
                            {
                                if (aboveOrBellow)
                                {
                                    movementAreaBounds.x = AABB.y + epsilon;
                                }
                                else
                                {
                                    float distFromCenter = Mathf.Abs(currentPos.y - ballPos.y) - brickHalfHeight;
                                    float distFromBrickBound = Mathf.Sqrt((ball.Radius * ball.Radius) - (distFromCenter * distFromCenter));
                                    float intersectionPoint = ballPos.x + distFromBrickBound + epsilon;
                                    if (intersectionPoint > movementAreaBounds.x)
                                    {
                                        movementAreaBounds.x = intersectionPoint;
                                    }
                                }
                            }
                        }
                    }

                    ballNode = ballNode.Next;
                }
            }

            return movementAreaBounds;
        }

        /// <summary>
        /// Shared signature of the two direction searches; each receives the bounds by ref and
        /// narrows only the leading side.
        /// </summary>
        delegate void delegate_movementArea(Vector3 currentPos, Brick[] bricks, List<Brick>[] movingBricks, ref Vector2 movementAreaBounds, int lastSearchIndex);
        delegate_movementArea delegate_movementFunc;


        /// <summary>
        /// Walks cells from this one to lastSearchIndex and stops at the first occupied one. If
        /// that brick slides toward this one and the two projected leading edges would overlap, the
        /// limit becomes their midpoint. With x = 0 and x = 1, half width 0.5 and travel 0.02, the
        /// edges are 0.52 and 0.48, so the limit is 0.5. Any other brick limits at its left edge.
        /// </summary>
        void delegate_MovingRight(Vector3 currentPos, Brick[] bricks, List<Brick>[] movingBricks, ref Vector2 movementAreaBounds, int lastSearchIndex)
        {
            for (int i = brickIndex; i != lastSearchIndex + 1; i++)
            {
                if (i != brickIndex)
                {
                    Brick otherBrick = bricks[i];

                    if (otherBrick != null)
                    {
                        //check if is moving
                        if (otherBrick.isMovingBrick && !otherBrick.isMovingRight)
                        {
                            float leftBoundry = currentPos.x + brickHalfWidth + Time.deltaTime * MOVING_BRICK_VELOCITY;
                            float rightBoundry = otherBrick.transform.position.x - brickHalfWidth - Time.deltaTime * MOVING_BRICK_VELOCITY;
                            if (leftBoundry > rightBoundry)
                            {
                                movementAreaBounds.y = (leftBoundry + rightBoundry) / 2;
                            }
                        }
                        else
                        {
                            movementAreaBounds.y = otherBrick.transform.position.x - brickHalfWidth;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the rightward search, except any occupied cell, sliding or not, limits at its
        /// right edge with no midpoint split.
        /// </summary>
        void delegate_MovingLeft(Vector3 currentPos, Brick[] bricks, List<Brick>[] movingBricks, ref Vector2 movementAreaBounds, int lastSearchIndex)
        {
            for (int i = brickIndex; i != lastSearchIndex - 1; i--)
            {
                if (i != brickIndex)
                {
                    Brick otherBrick = bricks[i];
                    if (otherBrick != null)
                    {
                        movementAreaBounds.x = otherBrick.transform.position.x + brickHalfWidth;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the brick toward its side by as much of maxMoveDistance as the bounds allow, and
        /// turns it around if it was stopped short. It then updates the brick's cell and overlap
        /// slot in level.Bricks and level.MovingBricks.
        /// </summary>
        Vector3 MovingBricksCollisionWithBorders(Vector2 movementAreaBounds, float maxMoveDistance, float delta)
        {
            List<Brick>[] movingBricks = Titan.Managers.LevelManager.Instance.CurrentLevel.MovingBricks;

            // The previous overlap entry is removed first and re-added at the end, so each step
            // ends with a single fresh entry.
            if (movingBrickExtraSlotColumn != -1)
            {
                int index = brickRow * 8 + movingBrickExtraSlotColumn;
                movingBricks[index].Remove(this);
            }


            Vector3 newPos = transform.position;

            if (!isMovingRight)
            {
                float distToWall = (newPos.x - brickHalfWidth) - movementAreaBounds.x;
                // This is the fraction of the full step that fits before the bound. With 0.004 of
                // room and a 0.016 step, it is 0.25, so the brick moves 0.004, 0.012 s of delta is
                // left over and the direction flips. With room for the whole step, the weight is
                // 1, nothing is left and the direction stays.
                float intersectWithWallWeight = Mathf.Clamp01(distToWall / maxMoveDistance);

                delta = delta - (delta * intersectWithWallWeight);

                newPos.x = newPos.x - (intersectWithWallWeight * maxMoveDistance);

                if (delta > 0)
                {
                    isMovingRight = true;
                }
            }
            else
            {
                float distToWall = movementAreaBounds.y - (newPos.x + brickHalfWidth);
                float intersectWithWallWeight = Mathf.Clamp01(distToWall / maxMoveDistance);

                delta = delta - (delta * intersectWithWallWeight);

                newPos.x = newPos.x + (intersectWithWallWeight * maxMoveDistance);

                if (delta > 0)
                {
                    isMovingRight = false;
                }
            }

            //check it and edit bricks arr
            int newColumn = (int)((newPos.x + (brickHalfWidth * 8)) / (brickHalfWidth * 2));

            // The column formula treats the row as 8 brick widths centred on x = 0: half width 0.5
            // and x = 0.7 give (0.7 + 4) / 1 = 4.7, column 4. The brick takes the new cell only if
            // it is empty. It then leaves its old slot, records the old column as its overlap slot
            // and moves its entries in both arrays.
            if (newColumn != brickColumn)
            {
                Brick[] bricks = Titan.Managers.LevelManager.Instance.CurrentLevel.Bricks;

                int newBrickIndex = brickRow * 8 + newColumn;

                Brick otherBrick = bricks[newBrickIndex];
                if (otherBrick == null)
                {
                    bricks[brickIndex] = null;

                    movingBricks[brickIndex].Remove(this);

                    movingBrickExtraSlotColumn = brickColumn;
                    brickColumn = newColumn;
                    brickIndex = newBrickIndex;
                    bricks[brickIndex] = this;

                    movingBricks[brickIndex].Add(this);
                }
            }

            float movingBrickOffsetTemp = movingBrickOffset;
            // Column 4 with half width 0.5 has its centre at 0.5 + 0.5 * (8 - 8) = 0.5, so x = 0.7
            // gives an offset of 0.2.
            movingBrickOffset = newPos.x - (brickHalfWidth + brickHalfWidth * (brickColumn * 2 - 8));

            // Crossing the column centre changes which neighbour is overlapped. Moving right, the
            // overlap on the left ends when the offset reaches 0, and an overlap on the right
            // begins once it passes 0. Moving left mirrors this. Edge columns get no slot outside
            // the row.
            if (isMovingRight)
            {
                if (movingBrickOffsetTemp < 0 && movingBrickOffset >= 0)
                {
                    movingBrickExtraSlotColumn = -1;
                }
                if (movingBrickOffsetTemp <= 0 && movingBrickOffset > 0 && brickColumn < 7)
                {
                    movingBrickExtraSlotColumn = brickColumn + 1;
                }
            }
            else
            {
                if (movingBrickOffsetTemp > 0 && movingBrickOffset <= 0)
                {
                    movingBrickExtraSlotColumn = -1;
                }
                if (movingBrickOffsetTemp >= 0 && movingBrickOffset < 0 && brickColumn > 0)
                {
                    movingBrickExtraSlotColumn = brickColumn - 1;
                }
            }

            if (movingBrickExtraSlotColumn != -1)
            {
                int index = brickRow * 8 + movingBrickExtraSlotColumn;
                movingBricks[index].Add(this);
            }

            return newPos;
        }

        /// <summary>
        /// Update logic called in LateUpdate
        /// </summary>
        public virtual void OnUpdate()
        {
            // If OnUpdate is called more than once in a frame, the shield deactivation step still
            // runs only once; LateUpdate clears the flag.
            if (hasUpdateBeenRunThisFrame == false)
            {
                hasUpdateBeenRunThisFrame = true;

                if (brickShield != null)
                    brickShield.ShieldDeactivationAnimationStep();
            }
        }

        /// <summary>
        /// Update's logic called in EarlyUpdate
        /// </summary>
        public void OnEarlyUpdate()
        {
            // Nothing animates or moves during a breakout level change; otherwise the spawn pop,
            // fade cycle and sliding run in that order.
            if (matchLogicController.BreakoutLevelChangeInProgress)
                return;

            if (isSpawningBrick)
            {
                PopingAnimationStep();
            }

            if (isFadingBrick)
            {
                FadingAnimationStep();

                // A ball that entered while the brick was ghosted is still inside when the shared
                // phase returns to Solid. The brick then takes critical damage, and the rest of
                // this update, sliding included, is skipped.
                if (brickFadeState == BrickFadeState.Solid)
                {
                    var ballNode = BallPool.Instance.ActiveBalls.First;
                    Vector2 body = Titan.Managers.LevelManager.Instance.CurrentLevel.BrickSizeAndOffset;
                    body /= 2;
                    while (ballNode != null)
                    {
                        Ball ball = ballNode.Value;

                        if (Misc.CircleCollisionSolver.IsIntersecting(ball.transform.position, ball.Radius, this, body))
                        {
                            FadingBrickTakeCriticalDamage();
                            return;
                        }
                        ballNode = ballNode.Next;
                    }
                }
            }

            if (isMovingBrick)
            {
                MovingBrickUpdateStep();
            }
        }

        private void FadingBrickTakeCriticalDamage()
        {
            TakeDamage(CRITICAL_DAMAGE, Titan.Managers.LevelManager.Instance.CurrentLevel);
        }

        public void TakeCriticalDamage()
        {
            TakeDamage(CRITICAL_DAMAGE, Titan.Managers.LevelManager.Instance.CurrentLevel);
        }

        /// <summary>
        /// Clears both per-frame guards; the fade flag is static, so any brick's LateUpdate reopens
        /// the shared cycle step for the next frame.
        /// </summary>
        void LateUpdate()
        {
            hasFadingBrickUpdatedThisFrame = false;
            hasUpdateBeenRunThisFrame = false;
        }
    }
}
