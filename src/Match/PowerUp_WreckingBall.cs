/*
 * Turns a ball into an enlarged wrecking ball for a time set by the player's upgrade level. It
 * raises the ball's damage to Brick.CRITICAL_DAMAGE, and on each brick hit it also damages the
 * solid bricks around that brick. Brick and border hits shake the camera and play a sound.
 * PowerUpUpdateLogic_Active counts the time down, and deactivation shrinks the ball back and
 * removes the damage that was added. The ball material and the neighbour offsets are static, so
 * every instance shares them.
 */
namespace Titan.Match
{
    using System.Collections.Generic;
    using UnityEngine;
    using Titan.Audio;
    using Titan.Managers;
    using Titan.GameStates;

    public class PowerUp_WreckingBall : PowerUp_Collectible
    {
        private const string UPGRADE_LEVEL_VALUE_DESCRIPTION_UNIT = "s duration";
        /// <summary>
        /// Cumulative extra seconds for each upgrade level, added to baseDuration; level 0 adds
        /// none.
        /// </summary>
        private static readonly float[] upgradeLevelValues = new float[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
        private static readonly int[] upgradeLevelCosts = new int[] { 0, 10, 20, 30, 40, 50, 60, 70, 80, 90, 100 };

        private const float SCALING_DURATION = 0.2f;
        [SerializeField]
        private AudioObject wreckingBallAudioObject = null;
        [SerializeField]
        private float baseDuration = 5f;
        [SerializeField]
        private int damageToSurroundingBricks = 1;
        public static float wreckingBallScaleMultiplier = 2f;
        private int damageAdded;

        private float timeRemaining;
        private Level level;
        private static int[] offsets = null; //Neighbouring tiles

        //wrecking ball material shares values between instances. 
        private static Material powerUpBallMaterial_WreckingBall = null;

        public static void GetUpgradeLevelValue(int upgradeLevel, ref string stringValue)
        {
            // Shows the gain over the previous level, such as "+ 1s duration". The level must be
            // at least 1.
            float value = upgradeLevelValues[upgradeLevel] - upgradeLevelValues[upgradeLevel - 1];
            stringValue = "+ " + value + UPGRADE_LEVEL_VALUE_DESCRIPTION_UNIT;
        }

        public static int GetUpgradeLevelCost(int level)
        {
            return upgradeLevelCosts[level];
        }

        public static int GetUpgradeLevelValuesCount()
        {
            return upgradeLevelValues.Length - 1;
        }

        protected override void OnCreatePowerUpBallMaterial()
        {
            if (powerUpBallMaterial_WreckingBall == null)
            {
                // Created once and then reused by every instance, so the colour is set only on
                // first creation.
                powerUpBallMaterial_WreckingBall = Instantiate(Ball.DefaultBallMaterialInstance);
                powerUpBallMaterial_WreckingBall.SetColor(powerUpColorPropertyID, representativeColor);
            }

            powerUpBallMaterial = powerUpBallMaterial_WreckingBall;
        }

        public override void InitializePowerUp()
        {
            base.InitializePowerUp();
            byte upgradeLevel = PlayerManager.Instance.CurrentPlayer.GetPowerUpUpgradeLevel(type);
            timeRemaining = baseDuration + upgradeLevelValues[upgradeLevel];

            if (ReferenceEquals(offsets, null))
            {
                // Index offsets in the flat Bricks array for a row of 8: ±1 is the same row, ±8 is
                // the row above or below, and ±7 and ±9 are the diagonals.
                offsets = new int[] { -8, -1, 1, 8, -9, -7, 7, 9 };
            }
        }

        private void InitializeLevel()
        {
            level = LevelManager.Instance.CurrentLevel;
        }

        public override void InitializeOnBrakeout()
        {
            InitializeLevel();
        }

        public override void PowerUp_OnActivate(Ball ball)
        {
            InitializeLevel();
            ball.RescaleBall(BallPool.Instance.PrefabUniformScale,
                                BallPool.Instance.PrefabUniformScale * wreckingBallScaleMultiplier,
                                SCALING_DURATION, ((MatchLogicController)MatchGameState.Instance.LogicController).ScreenBorders);

            effectedBalls.Add(ball);

            // Records how much was added, so that deactivation subtracts exactly that amount. A
            // ball with damage d gains CRITICAL_DAMAGE - d.
            damageAdded = Brick.CRITICAL_DAMAGE - ball.Damage;
            ball.Damage = Brick.CRITICAL_DAMAGE;
            ball.ApplyPowerUp(this, true);
        }

        protected override void PowerUp_OnActivate(LinkedList<Ball> balls)
        {
            base.PowerUp_OnActivate(balls);

            if (LevelManager.Instance.IsBreakoutMode)
            {
                QuestManager.Instance.IncrementAndCheckForCompletedQuest(Quest.QuestType_ENUM.CollectWreckingBall, 1);
            }
        }

        protected override void PowerUp_OnDeactivate(Ball ball)
        {
            // Shrinks the ball from the enlarged scale back to the prefab scale; Vector4.zero is
            // passed for the borders.
            ball.RescaleBall(BallPool.Instance.PrefabUniformScale * wreckingBallScaleMultiplier, BallPool.Instance.PrefabUniformScale, SCALING_DURATION, Vector4.zero);
            base.PowerUp_OnDeactivate(ball);
            ball.Damage -= damageAdded;
        }

        protected override void PowerUpUpdateLogic_Active()
        {
            // The check comes before the decrement, so deactivation happens on the update after
            // the time reaches zero or below.
            if (timeRemaining <= 0)
            {
                PowerUp_Deactivate();
            }
            timeRemaining -= Time.deltaTime;
        }

        protected override void OnHit_Brick(Vector4 collisionPointAndNormal, Brick brick, PowerUpType powerUpTypeOnBall = PowerUpType.Undefined)
        {
            mlc.CameraShakeController.ShakeCamera(collisionPointAndNormal.z, collisionPointAndNormal.w);
            wreckingBallAudioObject.Play();

            // In breakout, damage to neighbouring bricks is skipped while a level change is in
            // progress; the shake and the sound still happen.
            if (!LevelManager.Instance.IsBreakoutMode || !mlc.BreakoutLevelChangeInProgress)
            {
                Brick[] bricks = LevelManager.Instance.CurrentLevel.Bricks;
                Brick brickObj;
                for (int i = 0; i < offsets.Length; i++)
                {
                    int brickIndex = brick.BrickIndex + offsets[i];
                    // Offsets that run past the first or last brick are skipped.
                    if (brickIndex >= 0 && brickIndex < bricks.Length)
                    {
                        brickObj = bricks[brickIndex];

                        if (brickObj != null && brickObj.IsSolidState())
                        {
                            // An offset can wrap onto the far end of another row; for example,
                            // index 8 minus 1 is the last brick of the row above. The column check
                            // below rejects such cases.
                            int column = brickObj.BrickColumn;

                            //On the same or a neighbouring column, the column difference is -1, 0 or 1
                            if (Mathf.Abs(column - brick.BrickColumn) <= 1)
                            {
                                brickObj.OnHitEffectInitialize();
                                brickObj.TakeDamage(damageToSurroundingBricks, level);
                                // Stronger bricks are cast to Brick_Stronger to play their extra
                                // hit effects.
                                if (brickObj.Type == BrickType.Stronger2Hp || brickObj.Type == BrickType.Stronger3Hp)
                                {
                                    ((Brick_Stronger)brickObj).PlayVisualEffects();
                                }
                            }
                        }
                    }
                }
            }
        }

        protected override void OnHit_Border(Ball ball, Vector4 collisionPointAndNormal)
        {
            // A hit on a portal border returns early, with no sound or shake.
            if (PowerUpEventHandler.HasHitBorderPortal(ball, collisionPointAndNormal))
                return;
            wreckingBallAudioObject.Play(0.5f);
            // A border hit shakes the camera at 35% of the collision values and plays the sound at
            // half volume.
            mlc.CameraShakeController.ShakeCamera(collisionPointAndNormal.z * 0.35f, collisionPointAndNormal.w * 0.35f);
        }
    }
}
