/* Stand-in for UnityEngine's Screen: the size in pixels of the phone screen the host plays, set by the host (portrait 1080x1920 by default). */

namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; set; } = 1080;
		public static int height { get; set; } = 1920;
	}
}
