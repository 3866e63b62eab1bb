/*
 * Faster balls: speeds up the balls and stays active for updates. Outside breakout mode it
 * multiplies the global and per-ball speeds once and deactivates on the next update. In breakout
 * mode a single static owner ramps the global speed up by 2 over 1 second, holds it, then ramps it
 * back down over the final second of its duration. Later pickups extend the owner and deactivate
 * themselves. OnPowerUp_Deactivate releases the owner slot.
 */
using UnityEngine;

using System.Collections.Generic;


using Titan.Managers;

using Titan.Audio;


namespace Titan.Match
{
	public class PowerUp_FasterBalls : PowerUp_Immediate_WithUpdate
	{
		[SerializeField]
		private float velocityMultiplier;

		[SerializeField]
		private AudioObject activateSpeedUpAudioObject;

		/// <summary>
		/// The instance currently running the breakout ramp; null when none is running.
		/// </summary>
		private static PowerUp_FasterBalls fasterBalls				= null;

		private const float BREAKOUT_DEFAULT_DURATION	= 10f;
		private const float BREAKOUT_SPEEDUP_VALUE				= 2f;
		private const float BREAKOUT_ACCELERATE_TIME		= 1f;

		private float timer;
		private float added;
		private float duration;

		protected override void PowerUp_OnActivate(LinkedList<Ball> balls)
		{
			// The base calls the per-ball activation for every ball, then finishes the activation
			// step.
			base.PowerUp_OnActivate(balls);		
			activateSpeedUpAudioObject.Play();

			if (LevelManager.Instance.IsBreakoutMode)
			{
				if (fasterBalls == null)
				{
					timer = 0;
					added = 0;
					duration = BREAKOUT_DEFAULT_DURATION;
					fasterBalls = this;
				}
				else
				{
					// A second pickup never starts its own ramp; it extends the owner instead.
					fasterBalls.HandleAnotherPowerUp();
					PowerUp_Deactivate();
				}
			}
			else
			{
				Ball.GlobalBallVelocity *= velocityMultiplier;
			}
		}

		public override void PowerUp_OnActivate(Ball ball)
		{
			if (!LevelManager.Instance.IsBreakoutMode && ball.IsBall)
				ball.Velocity *= velocityMultiplier;
		}

		protected override void PowerUpUpdateLogic_Active()
		{
			base.PowerUpUpdateLogic_Active();

			if (LevelManager.Instance.IsBreakoutMode)
			{
				// Ramp-up adds 2 units per second. On the frame that would cross 1 second, it adds
				// the remainder so that exactly 2 is added in total. For example, with 0.3-second
				// frames it adds 0.6, 0.6 and 0.6, then 0.2.
				if (timer < BREAKOUT_ACCELERATE_TIME)
				{
					var toBeAdded = 0f;

					if (timer + Time.deltaTime < BREAKOUT_ACCELERATE_TIME)
					{
						toBeAdded = Time.deltaTime * BREAKOUT_SPEEDUP_VALUE;
						Ball.GlobalBallVelocity += toBeAdded;
						added += toBeAdded;
					}
					else
					{
						toBeAdded = BREAKOUT_SPEEDUP_VALUE - added;
						Ball.GlobalBallVelocity += toBeAdded;
						added += toBeAdded;
					}

					SetBallVelocitiesToGlobalVelocity();
				}
				else if (timer > duration - BREAKOUT_ACCELERATE_TIME)
				{
					var toBeExtracted = 0f;

					if (timer < duration)
					{
						toBeExtracted = Time.deltaTime * BREAKOUT_SPEEDUP_VALUE;
						Ball.GlobalBallVelocity -= toBeExtracted;
						added -= toBeExtracted;

						SetBallVelocitiesToGlobalVelocity();
					}
					else
					{
						// The final frame removes whatever is left in added, so the total change
						// returns to zero.
						toBeExtracted = added;
						Ball.GlobalBallVelocity -= toBeExtracted;
						added -= toBeExtracted;

						SetBallVelocitiesToGlobalVelocity();
						PowerUp_Deactivate();
					}
				}
				timer += Time.deltaTime;
			}
			else
			{
				PowerUp_Deactivate();
			}
		}

		protected override void OnPowerUp_Deactivate()
		{
			base.OnPowerUp_Deactivate();
			if (fasterBalls == this) fasterBalls = null;
		}

		/// <summary>
		/// If the owner is already ramping down, the timer is mirrored into the ramp-up window. For
		/// example, with duration 10 and timer 9.4, 0.8 has already been removed, so the timer
		/// becomes 0.6 and the duration 10.6. The remaining 0.4 seconds of ramp-up restore that
		/// 0.8.
		/// </summary>
		public void HandleAnotherPowerUp()
		{
			if (timer > duration - BREAKOUT_ACCELERATE_TIME)
			{
				timer = duration - timer;
				duration = timer + BREAKOUT_DEFAULT_DURATION;
			}
			else
			{
				duration += BREAKOUT_DEFAULT_DURATION;
			}
		}

		/// <summary>
		/// Gives every active real ball the current global speed; any entry whose IsBall check
		/// fails is left unchanged.
		/// </summary>
		private void SetBallVelocitiesToGlobalVelocity()
		{
			LinkedList<Ball> ballPoolActiveBalls = BallPool.Instance.ActiveBalls;

			if (ballPoolActiveBalls != null)
			{
				var traverse = ballPoolActiveBalls.Last;
				while (traverse != null)
				{
					if (traverse.Value.IsBall)
					{
						traverse.Value.Velocity = Ball.GlobalBallVelocity;
					}
					traverse = traverse.Previous;
				}
			}
		}
	}
}
