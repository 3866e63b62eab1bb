/* Stand-in for UnityEngine's RectTransform and RectTransformUtility: a Transform with anchors, pivot and size; anchoredPosition is the local position measured from the anchor point in the parent's rect. */
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		Vector2 anchMin = new Vector2(0.5f, 0.5f), anchMax = new Vector2(0.5f, 0.5f), piv = new Vector2(0.5f, 0.5f);
		Vector2 size = new Vector2(100f, 100f);

		public Vector2 anchorMin { get { return anchMin; } set { Vector2 a = anchoredPosition; anchMin = value; anchoredPosition = a; } }
		public Vector2 anchorMax { get { return anchMax; } set { Vector2 a = anchoredPosition; anchMax = value; anchoredPosition = a; } }
		public Vector2 pivot { get { return piv; } set { piv = value; } }
		public Vector2 sizeDelta { get { return size; } set { size = value; } }

		/* The rect in local space: its size follows the parent's rect between the anchors, plus sizeDelta. */
		public Rect rect
		{
			get
			{
				Vector2 p = ParentRect().size;
				float w = p.x * (anchMax.x - anchMin.x) + size.x, h = p.y * (anchMax.y - anchMin.y) + size.y;
				return new Rect(-piv.x * w, -piv.y * h, w, h);
			}
		}

		Rect ParentRect() { return parentT is RectTransform r ? r.rect : new Rect(0f, 0f, 0f, 0f); }

		Vector2 AnchorPoint()
		{
			Rect p = ParentRect();
			float ax = anchMin.x + (anchMax.x - anchMin.x) * piv.x, ay = anchMin.y + (anchMax.y - anchMin.y) * piv.y;
			return new Vector2(p.x + ax * p.width, p.y + ay * p.height);
		}

		public Vector2 anchoredPosition
		{
			get { Vector2 a = AnchorPoint(); return new Vector2(localPos.x - a.x, localPos.y - a.y); }
			set { Vector2 a = AnchorPoint(); localPos = new Vector3(a.x + value.x, a.y + value.y, localPos.z); }
		}

		public Vector2 offsetMin
		{
			get { Vector2 a = anchoredPosition; return new Vector2(a.x - size.x * piv.x, a.y - size.y * piv.y); }
			set
			{
				Vector2 o = offsetMin, d = new Vector2(value.x - o.x, value.y - o.y), a = anchoredPosition;
				size = new Vector2(size.x - d.x, size.y - d.y);
				anchoredPosition = new Vector2(a.x + d.x * (1f - piv.x), a.y + d.y * (1f - piv.y));
			}
		}

		public Vector2 offsetMax
		{
			get { Vector2 a = anchoredPosition; return new Vector2(a.x + size.x * (1f - piv.x), a.y + size.y * (1f - piv.y)); }
			set
			{
				Vector2 o = offsetMax, d = new Vector2(value.x - o.x, value.y - o.y), a = anchoredPosition;
				size = new Vector2(size.x + d.x, size.y + d.y);
				anchoredPosition = new Vector2(a.x + d.x * piv.x, a.y + d.y * piv.y);
			}
		}

		/* The four corners in world space: bottom-left, top-left, top-right, bottom-right. */
		public void GetWorldCorners(Vector3[] corners)
		{
			Rect r = rect;
			corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
			corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
			corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
			corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
		}
	}

	public static class RectTransformUtility
	{
		/* A null camera means screen coordinates are world coordinates, as for an overlay canvas. */
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			Vector3 world = cam == null ? new Vector3(screenPoint.x, screenPoint.y, 0f) : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
			Vector3 local = rect.InverseTransformPoint(world);
			Rect r = rect.rect;
			return local.x >= r.xMin && local.x <= r.xMax && local.y >= r.yMin && local.y <= r.yMax;
		}
	}
}
