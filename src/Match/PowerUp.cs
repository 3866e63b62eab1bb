/*
 * Base behaviour for every pooled power-up. After being pulled, it falls each frame until it
 * overlaps the pad, when it applies itself to balls, or until it drops below the border value
 * ScreenBorders.z, when it goes back to the pool. A delegate holds the current per-frame step,
 * switched from the drop step to the active step once activation finishes, so InitializePowerUp
 * must run before UpdatePowerUp. Activation spreads one instance per active ball by pulling extra
 * copies, each tracking its balls in effectedBalls, and deactivation reverts those balls before
 * handing the instance back to PowerUpPool. Virtual hooks receive pad, brick, border and
 * brick-destroyed events; static helpers forward upgrade queries to five subclasses.
 */
using System.Collections.Generic;
using Titan.GameStates;
using UnityEngine;

namespace Titan.Match
{
    public abstract class PowerUp : MonoBehaviour
    {
        /// <summary>
        /// Values double as array indices in PowerUpPool, which sizes its stack array by Undefined,
        /// so Undefined must stay the last value.
        /// </summary>
        public enum PowerUpType
        {
            TripleBall,
            FireBall,
            BrickHitCounter,
            WreckingBall,
            SlowerBalls,
            FasterBalls,
            PowerOfThree,
            ElectricBall,
            ExpandPad,
            ShootingPad,
            PadProjectile,
            Coin,
            Gem,
            Random,
            LevelGoal_Breakout,
            LevelGoal_ClearLevel,
            LevelGoal_TimeAttack,
            EventHandler,
            Undefined
        }

        /// <summary>
        /// World units per second the power-up falls while dropping.
        /// </summary>
        private const float FALLING_VELOCITY = 1.5f;
        /// <summary>
        /// Shared by all power-ups, so the shader property ID is looked up only once for the whole
        /// run.
        /// </summary>
        private static bool shaderPropertiesInitialized = false;
        protected static int powerUpColorPropertyID;
        /// <summary>
        /// Score added on pickup for every type except Coin.
        /// </summary>
        private const int powerupPickupScore = 100;
        private int originBrickIndex;

        [SerializeField]
        protected PowerUpType type;

        [SerializeField]
        protected SpriteRenderer spriteRenderer;

        /// <summary>
        /// Balls this instance has applied itself to; emptied on every initialize and on
        /// deactivation.
        /// </summary>
        protected List<Ball> effectedBalls;
        /// <summary>
        /// Read from the sprite renderer on initialize; the pad test uses only its extents, centred
        /// on the current transform position.
        /// </summary>
        protected Bounds bounds;

        protected MatchLogicController mlc;

        /// <summary>
        /// When true, UpdateOnDestroyedBrickEvent forwards each destroyed brick of the frame to
        /// OnDestroy_Brick; the base class never sets it.
        /// </summary>
        protected bool onBrickDestroyedEventEnabled;

        [SerializeField]
        protected Color representativeColor = Color.black;
        protected Material powerUpBallMaterial;

        public PowerUpType Type { get { return type; } }
        public Bounds Bounds { get { return bounds; } set { bounds = value; } }
        public SpriteRenderer SpriteRenderer { get { return spriteRenderer; } }
        public Color RepresentativeColor { get { return representativeColor; } }
        /// <summary>
        /// Built on first read and then kept for the life of the instance.
        /// </summary>
        public Material PowerUpBallMaterial
        {
            get
            {
                if (powerUpBallMaterial == null) CreatePowerUpBallMaterial();
                return powerUpBallMaterial;
            }
        }
        public int OriginBrickIndex { get { return originBrickIndex; } set { originBrickIndex = value; } }

        protected delegate void UpdateDelegate();
        /// <summary>
        /// Current per-frame step: PowerUpUpdateLogic_Drop after InitializePowerUp,
        /// PowerUpUpdateLogic_Active after PowerUp_OnActivateFinish; null until the first
        /// initialize.
        /// </summary>
        protected UpdateDelegate updateDelegate;

        protected void CreatePowerUpBallMaterial()
        {
            // The property ID is static, so the first material created by any power-up fills it in
            // for all of them.
            if (!shaderPropertiesInitialized)
            {
                shaderPropertiesInitialized = true;
                powerUpColorPropertyID = Shader.PropertyToID("_PowerUpColor");
            }
            
            OnCreatePowerUpBallMaterial();
        }

        protected virtual void OnCreatePowerUpBallMaterial()
        {
            // A copy of the shared default ball material, so tinting it leaves other balls
            // unchanged.
            powerUpBallMaterial = Instantiate(Ball.DefaultBallMaterialInstance);
            powerUpBallMaterial.SetColor(powerUpColorPropertyID, representativeColor);
        }

        /// <summary>
        /// The pool registers live instances through this; the base inserts at the front, and
        /// subclasses may choose another position.
        /// </summary>
        public virtual void AddToList(LinkedList<PowerUp> list)
        {
            list.AddFirst(this);
        }

        public void UpdatePowerUp()
        {
            updateDelegate();
        }

        /// <summary>
        /// Resets per-use state when the pool hands this instance out; the pool sets the position
        /// first, so bounds come from the sprite at the spawn point.
        /// </summary>
        public virtual void InitializePowerUp()
        {
            if (effectedBalls == null)
            {
                effectedBalls = new List<Ball>();
            }
            else
            {
                effectedBalls.Clear();
            }

            mlc = (MatchLogicController)MatchGameState.Instance.LogicController;

            if(spriteRenderer != null)
            {
                bounds = spriteRenderer.bounds;
            }


            // Every freshly pulled instance starts in the falling state.
            updateDelegate = PowerUpUpdateLogic_Drop;
        }

        public virtual void InitializeOnBrakeout()
        {

        }

        protected virtual void OnEarlyUpdateLogic_Drop()
        {

        }

        /// <summary>
        /// Falling step. It tests the power-up's box against a box spanning both the pad's current
        /// and last valid bounds, so a pad that jumps between frames still catches it. Example:
        /// current pad x from -1 to 1 and last valid x from -0.5 to 1.5 give -1 to 1.5.
        /// </summary>
        private void PowerUpUpdateLogic_Drop()
        {
            OnEarlyUpdateLogic_Drop();

            Bounds padBounds = Pad.Instance.Bounds;
            Vector2 padCenter = padBounds.center;
            Vector2 padExtents = padBounds.extents;

            Bounds paddBounds = Pad.Instance.LastValidBounds;
            Vector2 paddCenter = paddBounds.center;
            Vector2 paddExtents = paddBounds.extents;

            // padMaxX and padMaxY hold the smaller left and bottom edges, and padMinX and padMinY
            // the larger right and top edges, of the two boxes.
            float padMaxX = Mathf.Min(padCenter.x - padExtents.x, paddCenter.x - paddExtents.x);
            float padMinX = Mathf.Max(padCenter.x + padExtents.x, paddCenter.x + paddExtents.x);
            float padMinY = Mathf.Max(padCenter.y + padExtents.y, paddCenter.y + paddExtents.y);
            float padMaxY = Mathf.Min(padCenter.y - padExtents.y, paddCenter.y - paddExtents.y);

            Vector2 powerUpCenter = transform.position;
            Vector2 powerUpExtents = bounds.extents;

            // Same pattern for the power-up: MaxX and MaxY are its left and bottom edges, MinX and
            // MinY its right and top edges.
            float powerUpMaxX = powerUpCenter.x - powerUpExtents.x;
            float powerUpMinX = powerUpCenter.x + powerUpExtents.x;
            float powerUpMinY = powerUpCenter.y + powerUpExtents.y;
            float powerUpMaxY = powerUpCenter.y - powerUpExtents.y;

            // Axis-aligned overlap test; edges that only touch still count as a hit.
            bool hasHitPad = powerUpMaxY <= padMinY && powerUpMinY >= padMaxY &&
                             powerUpMinX >= padMaxX && powerUpMaxX <= padMinX;

            if (hasHitPad)
            {
                PowerUp_Activate();

                // Coin and Gem get their own pickup sounds; every other type uses the shared one.
                if(type == PowerUpType.Coin)
                {
                    PowerUpPool.Instance.PlayCoinsPickUpSoundEffect();
                }
                else if(type == PowerUpType.Gem)
                {
                    PowerUpPool.Instance.PlayGemsPickUpSoundEffect();
                }
                else
                {
                    PowerUpPool.Instance.PlayPowerUpPickUpSoundEffect();
                }
            }
            else if (powerUpMinY > mlc.ScreenBorders.z)
            {
                OnDropUpdateStep();
            }
            else
            {
                PowerUp_Deactivate();
            }
        }

        protected virtual void OnDropUpdateStep()
        {
            // Moves down 1.5 units per second and also follows Ball.MovingBricksOffset.y. With
            // deltaTime 0.02 and offset -0.01, the step is 0.03 + 0.01 = 0.04 down.
            transform.position -= new Vector3(0, FALLING_VELOCITY * Time.deltaTime - Ball.MovingBricksOffset.y, 0.0f);
        }

        public void PowerUp_Activate()
        {
            // Gems still score; only coins skip the 100 points.
            if(type != PowerUpType.Coin)
            {
                Titan.Managers.LevelManager.Instance.MatchStatTracker.Score += powerupPickupScore;
            }

            PowerUp_OnActivate(BallPool.Instance.ActiveBalls);
        }

        /// <summary>
        /// Applies the effect to every active ball. Walking from the last ball back to the second,
        /// it pulls a new instance of the same type at this position for each ball and activates
        /// that copy on it alone; this instance then takes the first ball. With three balls, two
        /// extra instances are pulled and three end up active. With no balls, activation still
        /// finishes with an empty effectedBalls.
        /// </summary>
        protected virtual void PowerUp_OnActivate(LinkedList<Ball> balls)
        {
            if (balls != null)
            {
                LinkedListNode<Ball> ballsNode = balls.Last;

                if (ballsNode != null)
                {
                    while (ballsNode.Previous != null)
                    {
                        // Pull also runs InitializePowerUp and adds the copy to the live list, so
                        // each copy is updated and later deactivated on its own.
                        PowerUp powerUp = PowerUpPool.Instance.Pull(type, transform.position);
                        powerUp.PowerUp_OnActivate(ballsNode.Value);
                        powerUp.PowerUp_OnActivateFinish();

                        ballsNode = ballsNode.Previous;
                    }

                    PowerUp_OnActivate(ballsNode.Value);
                }
            }

            PowerUp_OnActivateFinish();
        }

        public virtual void PowerUp_OnActivate(Ball ball)
        {
            // The ball is told about the power-up and recorded so that deactivation can revert it.
            ball.ApplyPowerUp(this, true);
            effectedBalls.Add(ball);
        }

        public virtual void PowerUp_OnActivateFinish()
        {
            // Hiding the object ends the visible drop, while the instance stays in the live list
            // and runs its active step each update.
            updateDelegate = PowerUpUpdateLogic_Active;
            gameObject.SetActive(false);
        }

        protected virtual void PowerUpUpdateLogic_Active()
        {

        }

        protected virtual void OnPowerUp_Deactivate()
        {

        }

        public void PowerUp_Deactivate()
        {
            // Each recorded ball has the effect removed before the list is cleared; the pool then
            // unlinks and hides the instance.
            int effectedBallsCount = effectedBalls.Count;
            for (int i = 0; i < effectedBallsCount; i++)
            {
                PowerUp_OnDeactivate(effectedBalls[i]);
            }

            effectedBalls.Clear();

            // Subclass cleanup runs after the balls are reverted and before the pool takes the
            // instance back.
            OnPowerUp_Deactivate();
            PowerUpPool.Instance.Put(this);
        }

        protected virtual void PowerUp_OnDeactivate(Ball ball)
        {
            ball.RemovePowerUp(this);
        }

        /// <summary>
        /// Called for a ball losing the effect. With one recorded ball, the whole power-up is
        /// deactivated and pooled; with more, only this ball is reverted and dropped; with none,
        /// nothing happens.
        /// </summary>
        public void RemoveEffectedBall(Ball ball)
        {
            int effectedBallsCount = effectedBalls.Count;
            if(effectedBallsCount == 1)
            {
                PowerUp_Deactivate();
            }
            else if(effectedBallsCount > 1)
            {
                PowerUp_OnDeactivate(ball);
                effectedBalls.Remove(ball);
            }
        }

        /// <summary>
        /// Dispatches to the five upgrade-aware subclasses; any other type yields an empty string,
        /// and the count and cost helpers below return 0 for it.
        /// </summary>
        public static void GetUpgradeLevelValue(PowerUpType powerUpType, int upgradeLevel, ref string stringValue)
        {
            if (powerUpType == PowerUpType.FireBall)
            {
                PowerUp_FireBall.GetUpgradeLevelValue(upgradeLevel, ref stringValue);
            }
            else if (powerUpType == PowerUpType.WreckingBall)
            {
                PowerUp_WreckingBall.GetUpgradeLevelValue(upgradeLevel, ref stringValue);
            }
            else if (powerUpType == PowerUpType.ElectricBall)
            {
                PowerUp_ElectricBall.GetUpgradeLevelValue(upgradeLevel, ref stringValue);
            }
            else if (powerUpType == PowerUpType.ExpandPad)
            {
                PowerUp_ExpandPad.GetUpgradeLevelValue(upgradeLevel, ref stringValue);
            }
            else if (powerUpType == PowerUpType.ShootingPad)
            {
                PowerUp_ShootingPad.GetUpgradeLevelValue(upgradeLevel, ref stringValue);
            }
            else
            {
                stringValue = string.Empty;
            }
        }

        public static int GetUpgradeLevelValuesCount(PowerUpType powerUpType)
        {
            if (powerUpType == PowerUpType.FireBall)
            {
                return PowerUp_FireBall.GetUpgradeLevelValuesCount();
            }
            else if (powerUpType == PowerUpType.WreckingBall)
            {
                return PowerUp_WreckingBall.GetUpgradeLevelValuesCount();
            }
            else if (powerUpType == PowerUpType.ElectricBall)
            {
                return PowerUp_ElectricBall.GetUpgradeLevelValuesCount();
            }
            else if (powerUpType == PowerUpType.ExpandPad)
            {
                return PowerUp_ExpandPad.GetUpgradeLevelValuesCount();
            }
            else if (powerUpType == PowerUpType.ShootingPad)
            {
                return PowerUp_ShootingPad.GetUpgradeLevelValuesCount();
            }
            else
            {
                return 0;
            }
        }

        public static int GetUpgradeLevelCost(PowerUpType powerUpType, int level)
        {
            if (powerUpType == PowerUpType.FireBall)
            {
                return PowerUp_FireBall.GetUpgradeLevelCost(level);
            }
            else if (powerUpType == PowerUpType.WreckingBall)
            {
                return PowerUp_WreckingBall.GetUpgradeLevelCost(level);
            }
            else if (powerUpType == PowerUpType.ElectricBall)
            {
                return PowerUp_ElectricBall.GetUpgradeLevelCost(level);
            }
            else if (powerUpType == PowerUpType.ExpandPad)
            {
                return PowerUp_ExpandPad.GetUpgradeLevelCost(level);
            }
            else if (powerUpType == PowerUpType.ShootingPad)
            {
                return PowerUp_ShootingPad.GetUpgradeLevelCost(level);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Hooks called from UpdatePowerUpEvents and UpdateOnDestroyedBrickEvent; the base versions
        /// do nothing.
        /// </summary>
        protected virtual void OnHit_Pad(Vector4 collisionPointAndNormal, float ballScale)
        {

        }

        protected virtual void OnHit_Brick(Vector4 collisionPointAndNormal, Brick brick, PowerUpType powerUpTypeOnBall = PowerUpType.Undefined)
        {

        }

        protected virtual void OnHit_Border(Ball ball, Vector4 collisionPointAndNormal)
        {

        }

        protected virtual void OnDestroy_Brick(Brick brick)
        {

        }

        /// <summary>
        /// Collision results for one ball, passed to UpdatePowerUpEvents. Each collision vector
        /// carries the point in x and y and the normal in z and w.
        /// </summary>
        public class PowerUpEventData
        {
            public Ball ball;
            public Vector2 ballDirection;
            public Brick brick;

            public bool hitPad;
            public bool hitBrick;
            public bool hitBorder;

            public Vector4 padCollisionPointAndNormal;
            public Vector4 brickCollisionPointAndNormal;
            public Vector4 borderCollisionPointAndNormal;

            public PowerUpType powerupTypeOnBall;

            public PowerUpEventData()
            {
                ball = null;
                ballDirection = Vector2.zero;
                brick = null;

                hitPad = false;
                hitBrick = false;
                hitBorder = false;

                padCollisionPointAndNormal = Vector4.zero;
                brickCollisionPointAndNormal = Vector4.zero;
                borderCollisionPointAndNormal = Vector4.zero;

                powerupTypeOnBall = PowerUpType.Undefined;
            }

            /// <summary>
            /// Clears the hit flags and the brick but keeps the old collision vectors; those are
            /// only read after their flag is set again.
            /// </summary>
            public void ResetEventData(Ball ball, Vector2 ballDirection)
            {
                this.ball = ball;
                this.ballDirection = ballDirection;
                brick = null;

                hitPad = false;
                hitBrick = false;
                hitBorder = false;

                powerupTypeOnBall = PowerUpType.Undefined;
            }
        }

        /// <summary>
        /// Runs the pad, brick and border hooks in that order for each flag that is set; several
        /// can fire in one call.
        /// </summary>
        public void UpdatePowerUpEvents(PowerUpEventData powerUpEventData, float ballScale = 0.5f)
        {
            if (powerUpEventData.hitPad)
            {
                OnHit_Pad(powerUpEventData.padCollisionPointAndNormal, ballScale);
            }

            if (powerUpEventData.hitBrick)
            {
                OnHit_Brick(powerUpEventData.brickCollisionPointAndNormal, powerUpEventData.brick, powerUpEventData.powerupTypeOnBall);
            }

            if (powerUpEventData.hitBorder)
            {
                OnHit_Border(powerUpEventData.ball, powerUpEventData.borderCollisionPointAndNormal);
            }
        }

        /// <summary>
        /// Forwards each brick in BrickPool.DestroyedBricks for this frame; the pool clears that
        /// list after all listeners have run.
        /// </summary>
        public void UpdateOnDestroyedBrickEvent()
        {
            if (onBrickDestroyedEventEnabled)
            {
                List<Brick> destroyedBricks = BrickPool.Instance.DestroyedBricks;
                int destroyedBricksCount = destroyedBricks.Count;
                for (int j = 0; j < destroyedBricksCount; j++)
                {
                    OnDestroy_Brick(destroyedBricks[j]);
                }
            }
        }
    }
}
