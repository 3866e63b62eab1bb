/*
 * A coin pickup that falls under simple gravity, bounces off the side borders and spins, and gives
 * one unit of primary currency when activated. InitializePowerUp gives it a random launch velocity
 * and spin direction and shrinks its shadow. OnDropUpdateStep then moves and rotates it each frame
 * and widens the shadow with the spin angle. Activation adds the currency, plays the pickup effect
 * and deactivates at once, and OnPowerUp_Deactivate restores the shadow width and rotation.
 */
using UnityEngine;
using System.Collections.Generic;
using Titan.Managers;
using Titan.Ui;
using Titan.Match.VisualEffects;

namespace Titan.Match
{
	public class PowerUp_Coin : PowerUp_Immediate
	{
		private const int PRIMARY_CURRENCY_UNITS = 1;
		public const int NUMBER_OF_POWERUP_DROP_UNITS = 1;

		/// <summary>
		/// Downward acceleration in world units per second squared, shared by every coin.
		/// </summary>
		private static float gravitationalAcceleration = -2f;


		private float radius;
		private Vector3 velocity;
		

		[SerializeField]
		private VisualEffect coinPickupEffect;
		[SerializeField]
		private MeshRenderer coin3D;
		[SerializeField]
		private Vector3 coinRotation = Vector3.up;
		[SerializeField]
		private SpriteRenderer shadow;
		[SerializeField]
		private float shadowMinScale = 0.18f;

		private Vector3 rotation;
		/// <summary>
		/// The shadow's authored x scale, captured in InitializePowerUp so that deactivation can
		/// restore it.
		/// </summary>
		private float baseShadowScaleX;

		/// <summary>
		/// Accumulated spin about the y axis in degrees, kept within -90 to 90 so the shadow scale
		/// can be derived from it.
		/// </summary>
		private float currentRotationY;

		/// <summary>
		/// Replaces the per-ball behaviour of PowerUp_Immediate: the coin touches no balls and only
		/// awards currency. The effect is offset one unit along Vector3.back so it plays in front
		/// of the coin.
		/// </summary>
		protected override void PowerUp_OnActivate(LinkedList<Ball> balls)
		{
			GameManager.Instance.CurrentGameState.UiController.CurrencyContainerController.AddAnimatedPrimaryCurrencyWithoutSaveDuringMatch(PRIMARY_CURRENCY_UNITS);
			coinPickupEffect.Play(transform.position + Vector3.back * 1f);
			PowerUp_OnActivateFinish();
			PowerUp_Deactivate();
		}

		protected override void OnPowerUp_Deactivate()
		{
			shadow.transform.localScale = new Vector3(baseShadowScaleX, shadow.transform.localScale.y, shadow.transform.localScale.z);
			coin3D.transform.rotation = Quaternion.identity;
			currentRotationY = 0;
		}

		/// <summary>
		/// The shadow width is read before it is shrunk to shadowMinScale; reading it afterwards
		/// would make the deactivate step restore the minimum width.
		/// </summary>
		public override void InitializePowerUp()
		{
			base.InitializePowerUp();

			coin3D.transform.rotation = Quaternion.identity;

			currentRotationY = 0;

			baseShadowScaleX = shadow.transform.localScale.x;
			shadow.transform.localScale = new Vector3(shadowMinScale, shadow.transform.localScale.y, shadow.transform.localScale.z);

			bounds = coin3D.bounds;
			// Launches upward at 1 to 2 units per second with a sideways drift of up to 1.5 either
			// way; with gravity at -2 it rises for 0.5 to 1 second.
			velocity = new Vector3(Random.Range(-1.5f, 1.5f), Random.Range(1f, 2f));
			radius = bounds.extents.y;
			// Picks the spin direction with even odds.
			rotation = (Random.Range(0f, 1f) > 0.5f) ? coinRotation : -coinRotation;

		}

		protected override void OnEarlyUpdateLogic_Drop()
		{
			bounds.center = coin3D.transform.position;
		}

		protected override void OnDropUpdateStep()
		{
			velocity.y += gravitationalAcceleration * Time.deltaTime;
			transform.position += velocity * Time.deltaTime;

			var coinRotationDelta = rotation * Time.deltaTime;

			// mlc.ScreenBorders.x is treated as the left edge and .y as the right edge. A crossing
			// mirrors the position back inside. For example, with border -5, radius 0.5 and x at
			// -4.7, the overlap is 0.2, so x moves by 0.4 to -4.3. The spin reverses with the
			// horizontal velocity.
			if (transform.position.x - radius < mlc.ScreenBorders.x)
			{
				velocity.x *= -1f;
				transform.position += Vector3.right * 2 * (mlc.ScreenBorders.x - transform.position.x + radius);
				coinRotationDelta.y *= -1;
				rotation *= -1;
			}
			else if (transform.position.x + radius > mlc.ScreenBorders.y)
			{
				velocity.x *= -1f;
				transform.position -= Vector3.right * 2 * (transform.position.x + radius - mlc.ScreenBorders.y);
				coinRotationDelta.y *= -1;
				rotation *= -1;
			}


			coin3D.transform.Rotate(coinRotationDelta, Space.World);

			currentRotationY += coinRotationDelta.y;

			// Wraps the angle into -90..90. For example, 95 becomes -85, so the absolute value
			// keeps tracking the distance from the 0 angle.
			if (currentRotationY > 90)
			{
				currentRotationY -= 180;
			}
			else if (currentRotationY < -90)
			{
				currentRotationY += 180;
			}

			// The shadow width is proportional to the angle's distance from 0. At 45 degrees it is
			// half the base width, and it never falls below shadowMinScale.
			shadow.transform.localScale = new Vector3(Mathf.Max(baseShadowScaleX * (Mathf.Abs(currentRotationY) / 90), shadowMinScale), shadow.transform.localScale.y, shadow.transform.localScale.z);
		}

		/// <summary>
		/// Steers the velocity a quarter of the way toward padPosition and adds force to its speed
		/// on each call, so repeated calls both turn and speed up the coin. If the velocity is
		/// zero, its normalized form is zero and the new direction points straight at the pad.
		/// </summary>
		public void ApplyMagnetEffect(Vector3 padPosition, float force)
		{
			Vector3 myPosition = transform.position;

			Vector3 toCoin = padPosition - myPosition;
			toCoin.Normalize();

			float currentSpeed = velocity.magnitude;
			velocity = (velocity.normalized * 0.75f + toCoin * 0.25f).normalized * (currentSpeed + force);
		}
	}
}
