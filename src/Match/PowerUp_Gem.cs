/*
 * A gem pickup that falls with random gravity and a capped falling speed, and bounces off the side
 * borders, losing half its horizontal speed on each bounce. Activation shows the secondary
 * currency display and plays the collection effect. Outside breakout mode it records the gem's
 * origin brick index in mlc.GemsCollectedThisMatch. It then finishes and deactivates in the same
 * call.
 */
using UnityEngine;

using System.Collections.Generic;

using Titan.Match.VisualEffects;
using Titan.Managers;
using Titan.Ui;

namespace Titan.Match
{
	public class PowerUp_Gem : PowerUp_Immediate
	{
		private const int SECONDARY_CURRENCY_UNITS = 1;
		private float gravityPull;
		private Vector3 startingDirection;
		private Vector3 currentDirection;
		private float radius;

		[SerializeField]
		private VisualEffect gemCollectedVisualEffect;
		
		protected override void PowerUp_OnActivate(LinkedList<Ball> balls)
		{
			// Without an assigned effect, activation skips all currency and record handling and
			// only finishes and deactivates.
			if (gemCollectedVisualEffect != null)
			{
				CurrencyContainerController ccc = GameManager.Instance.CurrentGameState.UiController.CurrencyContainerController;
				ccc.GemCurrencyPositionAnimator.Stop();
				ccc.ShowSecondaryCurrencyDuringMatch();

				gemCollectedVisualEffect.Play(transform.position);

				if (!LevelManager.Instance.IsBreakoutMode)
				{
					mlc.GemsCollectedThisMatch.Add(OriginBrickIndex);
				}
			}

			PowerUp_OnActivateFinish();
			PowerUp_Deactivate();
		}

		public override void InitializePowerUp()
		{
			base.InitializePowerUp();
			
			// Each gem gets its own gravity of 2 to 3 and an upward launch of 2 to 3 units per
			// second.
			gravityPull = Random.Range(2f, 3f);
			startingDirection = new Vector3(Random.Range(-0.8f, 0.8f), Random.Range(2f, 3f));
			currentDirection = startingDirection;
			radius = spriteRenderer.bounds.extents.x;
		}

		protected override void OnDropUpdateStep()
		{
			// Gravity applies only while the fall speed is below 1.4 times the pull. For example,
			// a pull of 2.5 caps the fall near -3.5; the last step can overshoot slightly.
			if (currentDirection.y > -gravityPull * 1.4)
			{
				currentDirection.y -= gravityPull * Time.deltaTime;
			}

			transform.position += currentDirection * Time.deltaTime;
			if (transform.position.x - radius < mlc.ScreenBorders.x)
			{
				// Reverses and halves the horizontal speed, and mirrors the position back inside
				// the border as the coin does.
				currentDirection.x *= -0.5f;
				transform.position += Vector3.right * 2 * (mlc.ScreenBorders.x - transform.position.x + radius);
			}
			else if (transform.position.x + radius > mlc.ScreenBorders.y)
			{
				currentDirection.x *= -0.5f;
				transform.position -= Vector3.right * 2 * (transform.position.x + radius - mlc.ScreenBorders.y);
			}
		}


		/// <summary>
		/// Steers the motion 20 percent toward padPosition and adds force to its speed on each
		/// call.
		/// </summary>
		public void ApplyMagnetEffect(Vector3 padPosition, float force)
		{
			Vector3 myPosition = transform.position;

			Vector3 toCoin = padPosition - myPosition;
			toCoin.Normalize();

			float currentSpeed = currentDirection.magnitude;
			currentDirection = (currentDirection.normalized * 0.8f + toCoin * 0.2f).normalized * (currentSpeed + force);
		}
	}
}
