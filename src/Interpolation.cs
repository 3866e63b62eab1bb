/*
 * Curves for moving things along a path.
 */
using UnityEngine;

namespace Titan
{
	public static class Interpolation
	{
		/// <summary>
		/// The point at t (0-1) on the quadratic Bezier curve from p0 to p2 pulled towards p1.
		/// </summary>
		public static Vector3 BezierQuadratic(Vector3 p0, Vector3 p1, Vector3 p2, float t)
		{
			float u = 1f - t;
			return u * u * p0 + 2f * u * t * p1 + t * t * p2;
		}
	}
}
