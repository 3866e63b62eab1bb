/*
 * Shrinks a button while it is pressed and brings it back on release, easing its scale towards the
 * target around a base scale that callers may change (a selected booster is shown bigger).
 */
using UnityEngine;

namespace Titan.Tweeners
{
	public class ButtonPressScaleAnimator : MonoBehaviour
	{
		[SerializeField]
		private float pressedScaleMultiplier = 0.9f;
		[SerializeField]
		private float scaleSpeed = 15f;

		private Vector3 baseScale;
		private bool isPressed;

		private void Awake()
		{
			baseScale = transform.localScale;
		}

		public void SetBaseScale(Vector3 scale)
		{
			baseScale = scale;
			transform.localScale = TargetScale();
		}

		public void ScaleOnPointerDown()
		{
			isPressed = true;
		}

		public void ScaleOnPointerUp()
		{
			isPressed = false;
		}

		private Vector3 TargetScale()
		{
			return isPressed ? baseScale * pressedScaleMultiplier : baseScale;
		}

		private void Update()
		{
			transform.localScale = Vector3.Lerp(transform.localScale, TargetScale(), Mathf.Clamp01(Time.unscaledDeltaTime * scaleSpeed));
		}
	}
}
