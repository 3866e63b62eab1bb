/*
 * Plays particles and flies its own transform along a quadratic Bezier arc to the on-screen
 * secondary currency icon. It then adds one unit of that currency and plays the gem position
 * animator. Awake reads the icon position once. StartVfx builds the arc, and LateUpdate advances
 * it using unscaled time, so Time.timeScale does not slow it. While moving, it keeps setting the
 * match controller's wait-for-currency flag. IsAlive stays true until the arc ends and the
 * particles die.
 */
namespace Titan.Match.VisualEffects
{
	using Titan.GameStates;
	using UnityEngine;
	using System;
	using Titan.Ui;
	using Titan.Managers;
	
	public class GemBrickVisualEffect : VisualEffect
	{
		[SerializeField]
		private ParticleSystem particleSystemVfx;

		[SerializeField]
		private float animationSpeed = 1f;

		private Vector3 endPos;
		private Vector3 startPos;
		private Vector3 midPos;
		private bool animating;
		private float animationTime;

		private GemCurrencyPositionAnimator gemCurrencyPositionAnimator;
		private MatchLogicController matchLogicController;

		void Awake() {
			endPos = ((MatchUiController)MatchGameState.Instance.UiController).GetSecondaryCurrencyImagePosition ();
			gemCurrencyPositionAnimator = MatchGameState.Instance.UiController.CurrencyContainerController.GemCurrencyPositionAnimator;
		}

		public override void StartVfx()
		{
			particleSystemVfx.Play(true);

			animating = true;
			startPos = this.transform.position;
			// The end z is matched to the start so the flight stays in one plane.
			endPos.z = startPos.z;
			midPos = startPos + (endPos - startPos) * 0.5f;

			// The control point is the midpoint pushed sideways by half the distance. For example,
			// start (2, 0) and end (0, 4) give a midpoint of (1, 2), and the sideways push (-2,
			// -1) moves it to (-1, 1).
			Vector3 radiusVector = endPos-startPos;
			Vector3 rotatedVector = radiusVector;

			// Right of x = 0, the offset is rotated 90 degrees counterclockwise as (-y, x);
			// otherwise it is rotated clockwise as (y, -x).
			if (this.transform.position.x > 0) {
				radiusVector.x = -rotatedVector.y;
				radiusVector.y = rotatedVector.x;
			} else {
				radiusVector.x = rotatedVector.y;
				radiusVector.y = -rotatedVector.x;
			}

			radiusVector.Normalize ();

			midPos = midPos + (radiusVector * rotatedVector.magnitude * 0.5f);

			animationTime = 0;

			matchLogicController = (MatchLogicController)MatchGameState.Instance.LogicController;
		}
		
		public override void ResetVfx()
		{
			particleSystemVfx.Stop(true);
		}
		
		public override bool IsAlive()
		{
			return animating || particleSystemVfx.IsAlive(true);
		}

		public void LateUpdate() {
			if (animating) {
				matchLogicController.WaitingForCurrencyCollectAnimationOnWin = true;
				// Position uses the time from before this frame's step, so the frame that lands
				// exactly on the end point is also the frame that finishes.
				this.transform.position = Interpolation.BezierQuadratic (startPos, midPos, endPos, animationTime);
				if (animationTime >= 1) {
					animating = false;
					GameManager.Instance.CurrentGameState.UiController.CurrencyContainerController.AddAnimatedSecondaryCurrencyWithoutSaveDuringMatch (1);
					gemCurrencyPositionAnimator.Play ();
				}
				animationTime += (Time.unscaledDeltaTime) * animationSpeed;
				// Clamping holds the time at exactly 1, so the completion check above fires on the
				// next frame.
				animationTime = Mathf.Min (animationTime, 1);
			}
		}
	}
}
