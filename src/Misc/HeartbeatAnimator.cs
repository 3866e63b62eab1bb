/*
 * Makes a UI element beat like a heart (two quick swells, then a rest) while it is enabled; Play
 * enables it, Stop disables it and puts the element back to its own scale.
 */
using UnityEngine;

namespace Titan.Misc
{
	public class HeartbeatAnimator : MonoBehaviour
	{
		[SerializeField]
		private float beatPeriod = 1f;
		[SerializeField]
		private float beatScale = 0.15f;

		private Vector3 baseScale;
		private float time;

		private void Awake()
		{
			baseScale = transform.localScale;
		}

		public void Play()
		{
			enabled = true;
		}

		public void Stop()
		{
			enabled = false;
		}

		private void OnDisable()
		{
			time = 0f;
			transform.localScale = baseScale;
		}

		private void Update()
		{
			time = (time + Time.unscaledDeltaTime / beatPeriod) % 1f;
			float beat = time < 0.4f ? Mathf.Abs(Mathf.Sin(time / 0.2f * Mathf.PI)) : 0f;
			transform.localScale = baseScale * (1f + beatScale * beat);
		}
	}
}
