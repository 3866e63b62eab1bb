/* Stand-in for Unity's canvas and layout types (Canvas, CanvasGroup, RectOffset, CanvasScaler, ScrollRect,
   VerticalLayoutGroup): they keep the values set on them; there is no layout pass. */
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
		public static void ForceUpdateCanvases() { }
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
	}

	public class RectOffset
	{
		public int left, right, top, bottom;
	}
}

namespace UnityEngine.UI
{
	public class CanvasScaler : UIBehaviour
	{
		public Vector2 referenceResolution = new Vector2(800f, 600f);
		public float dynamicPixelsPerUnit = 1f;
	}

	public class ScrollRect : UIBehaviour
	{
		public float horizontalNormalizedPosition;
		public float verticalNormalizedPosition;
	}

	public class VerticalLayoutGroup : UIBehaviour
	{
		public RectOffset padding = new RectOffset();
	}
}
