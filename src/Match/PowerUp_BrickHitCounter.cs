/*
 * Counts brick hits while attached to a ball, logging each count, and deactivates itself on the
 * tenth; the counter restarts on every initialize.
 */
using UnityEngine;

namespace Titan.Match
{
    public class PowerUp_BrickHitCounter : PowerUp_Collectible
    {
        private int hitCounter;

        public override void InitializePowerUp()
        {
            base.InitializePowerUp();

            hitCounter = 0;
        }

        protected override void OnHit_Brick(Vector4 collisionPointAndNormal, Brick brick, PowerUp.PowerUpType powerUpTypeOnBall = PowerUp.PowerUpType.Undefined)
        {
            hitCounter++;
            Debug.Log("bricks hit with power up ball: " + hitCounter);
            // Deactivation also returns it to the pool.
            if (hitCounter == 10)
            {
                PowerUp_Deactivate();
            }
        }
    }
}
