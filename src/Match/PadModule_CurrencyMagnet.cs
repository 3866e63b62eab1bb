/*
 * Pulls nearby coins and gems toward the pad. Initialize caches the squared radius. Each
 * UpdateModule then checks every active currency power-up from the shared pool and gives those
 * within range the pad's position and a frame-scaled force.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Titan.Match
{
    public class PadModule_CurrencyMagnet : PadModule
    {
        [SerializeField] private float radius = 2f;
        [SerializeField] private float magneticForceMultiplier = 10f;
        [SerializeField] private AnimationCurve magneticForceDistanceCurve;

        /// <summary>
        /// Squared radius, so the range test needs no square root for power-ups that are out of
        /// range.
        /// </summary>
        private float radiusSqr;

        public override void Initialize(Pad pad)
        {
            base.Initialize(pad);
            radiusSqr = radius * radius;
        }

        public override void UpdateModule()
        {
            Vector2 padPosition = pad.transform.position;

            List<PowerUp> activeCurrencyPowerups = PowerUpPool.Instance.ActiveCurrencyPowerups;
            int count = activeCurrencyPowerups.Count;
            for (int i = 0; i < count; ++i)
            {
                PowerUp powerUp = activeCurrencyPowerups[i];
                Vector2 powerUpPosition = powerUp.transform.position;

                Vector2 direction = padPosition - powerUpPosition;

                float sqrMagnitude = (direction.x * direction.x) + (direction.y * direction.y);

                if (sqrMagnitude <= radiusSqr)
                {
                    // From here on the variable holds the plain distance.
                    sqrMagnitude = Mathf.Sqrt(sqrMagnitude);
                    direction.x /= sqrMagnitude;
                    direction.y /= sqrMagnitude;

                    // Strength comes from the curve at distance / radius, which is 0 at the pad
                    // and 1 at the edge of the range. Example: radius 2, distance 1 and multiplier
                    // 10 give curve(0.5) * 10 * deltaTime.
                    float magneticForce = magneticForceDistanceCurve.Evaluate(sqrMagnitude / radius) * magneticForceMultiplier * Time.deltaTime;

                    // Only the Coin and Gem types are handled; other entries in range get no
                    // force.
                    if (powerUp.Type == PowerUp.PowerUpType.Coin)
                    {
                        ((PowerUp_Coin)powerUp).ApplyMagnetEffect(pad.transform.position, magneticForce);
                    }
                    else if (powerUp.Type == PowerUp.PowerUpType.Gem)
                    {
                        ((PowerUp_Gem)powerUp).ApplyMagnetEffect(pad.transform.position, magneticForce);
                    }
                }
            }
        }
    }
}
