/*
 * Turns the pad into a gun that fires a set number of projectile balls at a fixed interval,
 * switching between the left and right spawn points on each shot. InitializePowerUp works out the
 * shot count from the player's upgrade level and sets a delay before the first shot.
 * PowerUp_OnActivate either claims the pad's single ShootingPad slot or, if a shooting pad is
 * already active, adds shots to it and deactivates itself. PowerUpUpdateLogic_Active then fires
 * until no shots are left, and clears the slot when it finishes. The static upgrade tables are
 * read by index, so upgrade levels must stay within their bounds.
 */
namespace Titan.Match
{
    using System.Collections.Generic;
    using UnityEngine;
    using Titan.GameStates;
    using Titan.Managers;
    using Titan.Audio;

    public class PowerUp_ShootingPad : PowerUp
    {
        private const string UPGRADE_LEVEL_VALUE_DESCRIPTION_UNIT = " shot";

        [SerializeField]
        private AudioObject fireProjectileAudioObject = null;
        [SerializeField]
        private int baseTotalShots = 5;
        private int shotsLeft;
        [SerializeField]
        private float timeBetweenShots = 0.25f;
        private float timer;
        private float timeBeforeFirstShot = 0.3f;
        private bool shootingSide = false;
        /// <summary>
        /// Cumulative extra shots for each upgrade level, read by index; level 0 adds none and
        /// level 10 adds 20.
        /// </summary>
        private static readonly int[] upgradeLevelValues = new int[] { 0, 2, 4, 6, 8, 10, 12, 14, 16, 18, 20 };
        private static readonly int[] upgradeLevelCosts = new int[] { 0, 10, 20, 30, 40, 50, 60, 70, 80, 90, 100 };

        public static void GetUpgradeLevelValue(int upgradeLevel, ref string stringValue)
        {
            // Shows only the gain over the previous level, so level 3 gives 6 - 4 = 2 and the text
            // "+ 2 shots". The level must be at least 1, or index -1 throws.
            int value = upgradeLevelValues[upgradeLevel] - upgradeLevelValues[upgradeLevel - 1];
            stringValue = "+ " + value + UPGRADE_LEVEL_VALUE_DESCRIPTION_UNIT + (value > 1 ? "s" : string.Empty);
        }
        public static int GetUpgradeLevelValuesCount()
        {
            // Minus one because entry 0 is the level with no upgrade bought.
            return upgradeLevelValues.Length - 1;
        }

        public static int GetUpgradeLevelCost(int level)
        {
            return upgradeLevelCosts[level];
        }

        public override void InitializePowerUp()
        {
            base.InitializePowerUp();

            byte upgradeLevel = PlayerManager.Instance.CurrentPlayer.GetPowerUpUpgradeLevel(type);
            shotsLeft = baseTotalShots + upgradeLevelValues[upgradeLevel];
            // Starts the timer below zero, so the first shot waits timeBeforeFirstShot instead of
            // timeBetweenShots: 0.25 - 0.3 = -0.05, and the timer reaches 0.25 after 0.3 s.
            timer = timeBetweenShots - timeBeforeFirstShot;
        }

        private void ResetShots()
        {
            byte upgradeLevel = PlayerManager.Instance.CurrentPlayer.GetPowerUpUpgradeLevel(type);
            // Adds instead of assigning, so remaining shots carry over: with 3 left at upgrade
            // level 2, the total becomes 3 + 5 + 4 = 12.
            shotsLeft += baseTotalShots + upgradeLevelValues[upgradeLevel];
        }

        public void ForceDeactivate()
        {
            Pad pad = Pad.Instance;
            pad.ShootingPad = null;
            pad.TriggerHideGunsAnimation();

            PowerUp_Deactivate();
        }

        protected override void PowerUp_OnActivate(LinkedList<Ball> balls)
        {
            Pad pad = Pad.Instance;
            if (pad.ShootingPad != null)
            {
                pad.ShootingPad.ResetShots();
                PowerUp_OnActivateFinish();
                PowerUp_Deactivate();

                //No need for a card animation to pop up, since you can only have 1 shooting pad at a time.
                //You can, however, interrupt the existing shooting pad with another one midway through the currentshooting pad's shooting session
                //with this mechanic, the player's number of shots left are reset to n + current shots left.
            }
            else
            {
                pad.ShootingPad = this;
                pad.TriggerGunMountAnimation();

                PowerUp_OnActivateFinish();
            }

            if (LevelManager.Instance.IsBreakoutMode)
            {
                QuestManager.Instance.IncrementAndCheckForCompletedQuest(Quest.QuestType_ENUM.CollectGun, 1);
            }
        }

        protected override void PowerUpUpdateLogic_Active()
        {
            if (timer >= timeBetweenShots)
            {
                Pad pad = Pad.Instance;

                float projectileDirectionX;
                Vector3 projectilePos;
                // True fires from the left spawn point with a tiny rightward x component, and
                // false fires from the right spawn point with a tiny leftward one.
                if (shootingSide == true)
                {
                    projectileDirectionX = 0.0001f;
                    projectilePos = pad.ProjectileSpawnLeft.position;
                }
                else
                {
                    projectileDirectionX = -0.0001f;
                    projectilePos = pad.ProjectileSpawnRight.position;
                }

                pad.TriggerGunShootAnimation(shootingSide, !shootingSide);
                // Flips the side so the next shot comes from the other gun.
                shootingSide = !shootingSide;
                Ball powerUpBall = BallPool.Instance.Pull(projectilePos, new Vector2(projectileDirectionX, 1f), false, false, false);
                fireProjectileAudioObject.Play();
                // Each projectile ball is handed to a pooled PadProjectile power-up, which takes
                // over its behaviour.
                PowerUpPool.Instance.Pull(PowerUp.PowerUpType.PadProjectile, Vector2.zero, -1).PowerUp_OnActivate(powerUpBall);
                // Subtracts the interval instead of resetting to zero, so time past the threshold
                // carries into the next shot.
                timer -= timeBetweenShots;
                shotsLeft--;

                // Clears the pad's slot so that the next pickup mounts the guns again instead of
                // adding shots.
                if (shotsLeft == 0)
                {
                    pad.ShootingPad = null;
                    pad.TriggerHideGunsAnimation();

                    PowerUp_Deactivate();
                }
            }
            timer += Time.deltaTime;
        }
    }
}
