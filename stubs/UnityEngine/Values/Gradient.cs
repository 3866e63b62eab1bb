/* Stand-in for UnityEngine's Gradient, GradientColorKey and GradientAlphaKey: colour and alpha keys blended linearly, clamped outside; new Gradient() is opaque white like Unity's, with no keys it gives clear. */
using System;

namespace UnityEngine
{
	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	[Serializable]
	public class Gradient
	{
		/* Each in time order, as Unity keeps them. */
		public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		/// <summary>
		/// Both key arrays are public fields here, so editing an element read from them changes
		/// this gradient; Unity's colorKeys and alphaKeys are properties whose getters hand back
		/// copies.
		/// </summary>
		public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			this.colorKeys = (GradientColorKey[])colorKeys.Clone();
			this.alphaKeys = (GradientAlphaKey[])alphaKeys.Clone();
			Array.Sort(this.colorKeys, (p, q) => p.time.CompareTo(q.time));
			Array.Sort(this.alphaKeys, (p, q) => p.time.CompareTo(q.time));
		}

		public Color Evaluate(float time)
		{
			Color c = Color.clear;
			int n = colorKeys == null ? 0 : colorKeys.Length;
			if (n > 0)
			{
				int i = 0;
				while (i < n && colorKeys[i].time < time)
					i++;
				if (i == 0)
					c = colorKeys[0].color;
				else if (i == n)
					c = colorKeys[n - 1].color;
				else
					c = Color.Lerp(colorKeys[i - 1].color, colorKeys[i].color, Fraction(colorKeys[i - 1].time, colorKeys[i].time, time));
			}
			c.a = 0f;
			n = alphaKeys == null ? 0 : alphaKeys.Length;
			if (n > 0)
			{
				int i = 0;
				while (i < n && alphaKeys[i].time < time)
					i++;
				if (i == 0)
					c.a = alphaKeys[0].alpha;
				else if (i == n)
					c.a = alphaKeys[n - 1].alpha;
				else
					c.a = Mathf.Lerp(alphaKeys[i - 1].alpha, alphaKeys[i].alpha, Fraction(alphaKeys[i - 1].time, alphaKeys[i].time, time));
			}
			return c;
		}

		static float Fraction(float t0, float t1, float t) { return t1 > t0 ? (t - t0) / (t1 - t0) : 1f; }
	}
}
