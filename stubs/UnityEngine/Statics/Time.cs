/* Stand-in for UnityEngine's Time: the frame clock. The engine's frame loop calls Advance(dt) at the start of each frame with the real (unscaled) frame length; deltaTime and time follow timeScale, the unscaled values and realtimeSinceStartup do not. */

namespace UnityEngine
{
	public static class Time
	{
		public static float timeScale { get; set; } = 1f;
		public static float deltaTime { get; private set; }
		public static float smoothDeltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		/* The host's clock: runs with the frames it plays, so a run is the same however fast the machine is. */
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }

		public static void Advance(float dt)
		{
			unscaledDeltaTime = dt;
			unscaledTime += dt;
			realtimeSinceStartup += dt;
			deltaTime = dt * timeScale;
			time += deltaTime;
			smoothDeltaTime = frameCount == 0 ? deltaTime : smoothDeltaTime + (deltaTime - smoothDeltaTime) * 0.2f;
			frameCount++;
		}
	}
}
