/*
 * Shows a smoothed FPS reading, refreshed every half second instead of every frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Titan.Debugging
{
	public class DebugController : MonoBehaviour
	{
		[SerializeField]
		private Text fpsText;
		private const float UPDATE_COOLDOWN = 0.5f;
		private float cooldown = 0.5f;

		private void Update()
		{
			if(cooldown <= 0)
			{
				// Adding rather than resetting carries the overshoot into the next wait.
				cooldown += UPDATE_COOLDOWN;
				UpdateFps();
			}
			cooldown -= Time.deltaTime;
		}

		private void UpdateFps()
		{
			fpsText.text = "FPS: " + (int)(1.0f/Time.smoothDeltaTime);
		}
	}
}
