/*
 * Pulses a UI element's scale once per second of a countdown. Initialize caches the base scale and
 * the match logic controller once. Play starts a countdown unless one is already running.
 * AnimationUpdateStep runs each frame; it stops the pulse and restores the base scale when the
 * first ball is inactive or time reaches zero.
 */
using UnityEngine;
using UnityEngine.UI;
using Titan.GameStates;

namespace Titan.Match
{
	public class PulsatingTimer : MonoBehaviour 
	{
		[SerializeField] RectTransform rectTransform = null;
		[SerializeField] AnimationCurve pulseScaleCurve = null;

		float timeLeft = 0f;
		bool isPlaying = false;
		Vector3 baseScale, scale;

		bool isInitialized = false;

		MatchLogicController matchLogicController;

		static readonly float TIME_OFFSET = 0.1f;

		public void Initialize()
		{
			if(!isInitialized)
			{
				baseScale = rectTransform.localScale;
				scale = baseScale;
				isInitialized = true;
				isPlaying = false;

				matchLogicController = (MatchLogicController)MatchGameState.Instance.LogicController;
			}
		}

		public void Play(float timeLeft)
		{
			if(isPlaying)
				return;
				
			this.timeLeft = timeLeft;
			isPlaying = true;
		}

		public void AnimationUpdateStep()
		{
			if(!matchLogicController.IsFirstBallActive)
			{
				isPlaying = false;
				rectTransform.localScale = baseScale;
			}

			if(!isPlaying)
				return;

			// Uses the position within the current second; 3.35 left gives 0.25, and the curve
			// value is added to the base scale.
			scale.x = pulseScaleCurve.Evaluate((timeLeft - TIME_OFFSET)% 1);
			scale.y = scale.x;
			scale.z = scale.x;
			rectTransform.localScale = baseScale + scale;

			if(timeLeft == 0)
			{
				timeLeft = 0;
				// RESET TIME
				rectTransform.localScale = baseScale;
				isPlaying = false;
			}
			
			timeLeft -= Time.deltaTime;
			// Clamping to exactly 0 lets the next step take the stop branch above.
			if(timeLeft <= 0)
				timeLeft = 0;
		}
	}
}
