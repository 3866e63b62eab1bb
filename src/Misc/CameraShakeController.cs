/*
 * Shakes its object's local position around a rest position, with independent x and y shakes. Each
 * axis runs a curve over cameraShakeDuration seconds, scaled by a strength. Initialize must run
 * first, because it records the rest position and enables shaking; until then, Update does
 * nothing. While shaking is allowed, Update rewrites localPosition every frame, even when neither
 * axis is active.
 */
namespace Titan.Misc
{
	using UnityEngine;

	public class CameraShakeController : MonoBehaviour
	{
        [SerializeField] private float cameraShakeDuration = 1.0f;
        [SerializeField] private Vector2 shakeStrengthMultiplier = Vector2.zero;
		[SerializeField] private AnimationCurve cameraShakeCurve;

		private Vector2 shakeStrength;
		private Vector2 shakeNormalizedTime;
		private bool isCameraShakingX;
		private bool isCameraShakingY;
		private bool allowCameraShake;

		private Vector3 cameraDefaultPosition;

		public bool AllowCameraShake {
			set { 
				allowCameraShake = value;
			}
		}

		public void Initialize()
		{
			isCameraShakingX = false;
			isCameraShakingY = false;
			shakeNormalizedTime = Vector2.zero;
			shakeStrength = Vector2.zero;
			allowCameraShake = true;
			cameraDefaultPosition = transform.localPosition;
		}

		public void ShakeCamera(float strengthX, float strengthY)
		{
			// A zero strength leaves that axis untouched; a nonzero strength restarts the axis
			// from time 0.
			if (strengthX!=0)
			{
				isCameraShakingX = true;
				shakeNormalizedTime.x = 0;
				// The inspector multiplier scales the request; for example, 2 × 0.1 gives 0.2. The
				// default zero multiplier gives no movement.
				shakeStrength.x = strengthX * shakeStrengthMultiplier.x;
			}
			if (strengthY != 0)
			{
				isCameraShakingY = true;
				shakeNormalizedTime.y = 0;
				shakeStrength.y = strengthY * shakeStrengthMultiplier.y;
			}
		}

		private void Update()
		{
			if (allowCameraShake) {
				Vector3 shakePosition = cameraDefaultPosition;
				if (isCameraShakingX) {
					// Time is clamped to exactly 1, and the axis stops one frame later. That last
					// frame still adds curve(1) × strength, so a curve ending at 0 settles back at
					// rest.
					if (shakeNormalizedTime.x == 1) {
						isCameraShakingX = false;
					} else {
						shakeNormalizedTime.x += Time.deltaTime / cameraShakeDuration;
						if (shakeNormalizedTime.x > 1) {
							shakeNormalizedTime.x = 1;
						}
					}
					shakePosition.x += cameraShakeCurve.Evaluate (shakeNormalizedTime.x) * shakeStrength.x;
				}
				if (isCameraShakingY) {
					if (shakeNormalizedTime.y == 1) {
						isCameraShakingY = false;
					} else {
						shakeNormalizedTime.y += Time.deltaTime / cameraShakeDuration;
						if (shakeNormalizedTime.y > 1) {
							shakeNormalizedTime.y = 1;
						}
					}
					shakePosition.y += cameraShakeCurve.Evaluate (shakeNormalizedTime.y) * shakeStrength.y;
				}
				// When shaking is disallowed, the position is left wherever the last update put
				// it.
				transform.localPosition = shakePosition;
			}
		}
	}
}
