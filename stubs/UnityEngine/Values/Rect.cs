/* Stand-in for UnityEngine's Rect: an axis-aligned 2D rectangle from a corner and a size, with center, edges and Contains. */

namespace UnityEngine
{
	public struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

		public float xMin { get { return System.Math.Min(x, x + width); } }
		public float xMax { get { return System.Math.Max(x, x + width); } }
		public float yMin { get { return System.Math.Min(y, y + height); } }
		public float yMax { get { return System.Math.Max(y, y + height); } }

		public Vector2 size { get { return new Vector2(width, height); } set { width = value.x; height = value.y; } }

		public Vector2 center
		{
			get { return new Vector2(x + width / 2f, y + height / 2f); }
			set { x = value.x - width / 2f; y = value.y - height / 2f; }
		}

		public bool Contains(Vector2 point) { return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax; }
		public bool Contains(Vector3 point) { return Contains((Vector2)point); }
	}
}
