/* Stand-in for UnityEngine's Input, Touch, TouchPhase and KeyCode: the touches, mouse position and key presses that the host sets before each frame. PressKey makes GetKeyDown true during the next frame only. */

namespace UnityEngine
{
	public enum KeyCode { None = 0, Escape = 27 }

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static readonly System.Collections.Generic.Dictionary<KeyCode, int> keyFrames = new System.Collections.Generic.Dictionary<KeyCode, int>();

		/* The fingers on the screen this frame. */
		public static Touch[] touches { get; set; } = new Touch[0];
		public static int touchCount { get { return touches.Length; } }
		public static Vector3 mousePosition { get; set; }

		public static Touch GetTouch(int index) { return touches[index]; }

		/* Called by the host between frames: the key goes down in the next frame. */
		public static void PressKey(KeyCode key) { keyFrames[key] = Time.frameCount + 1; }

		public static bool GetKeyDown(KeyCode key) { return keyFrames.TryGetValue(key, out int frame) && frame == Time.frameCount; }
	}
}
