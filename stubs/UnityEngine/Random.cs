// Stand-in for the Unity engine: random numbers (deterministic once seeded).
namespace UnityEngine
{
	public static class Random
	{
		static System.Random sRandom = new System.Random();

		public static void InitState(int seed) { sRandom = new System.Random(seed); }

		public static float value { get { return (float)(sRandom.Next(0, 16777217) / 16777216.0); } }

		public static int Range(int min, int max)
		{
			if (max < min)
				return sRandom.Next(max + 1, min + 1);
			return max > min ? sRandom.Next(min, max) : min;
		}

		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}
	}
}
