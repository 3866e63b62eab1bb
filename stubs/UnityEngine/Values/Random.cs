/* Stand-in for UnityEngine's Random: one shared generator; Range(int,int) excludes max, Range(float,float) and value include both ends. */

namespace UnityEngine
{
	public static class Random
	{
		static System.Random generator = new System.Random();

		public static void InitState(int seed) { generator = new System.Random(seed); }

		public static float value { get { return (float)(generator.Next(0, 16777217) / 16777216.0); } }

		public static float Range(float minInclusive, float maxInclusive) { return minInclusive + (maxInclusive - minInclusive) * value; }

		public static int Range(int minInclusive, int maxExclusive)
		{
			if (minInclusive == maxExclusive)
				return minInclusive;
			if (maxExclusive > minInclusive)
				return generator.Next(minInclusive, maxExclusive);
			return maxExclusive + 1 + generator.Next(0, minInclusive - maxExclusive);
		}
	}
}
