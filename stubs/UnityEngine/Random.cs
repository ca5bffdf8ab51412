// Stand-in for the Unity engine (UnityEngine.Random): a seeded generator, so runs repeat exactly.
namespace UnityEngine
{
	public static class Random
	{
		public const int SEED = 12345;

		static System.Random _random = new System.Random(SEED);

		public static void InitState(int seed)
		{
			_random = new System.Random(seed);
		}

		public static float value { get { return (float)_random.NextDouble(); } }

		/// <summary>
		/// A whole number from min up to max, max excluded.
		/// </summary>
		public static int Range(int min, int max)
		{
			return max > min ? _random.Next(min, max) : min;
		}

		/// <summary>
		/// A number from min to max, both included.
		/// </summary>
		public static float Range(float min, float max)
		{
			return min + (max - min) * (float)_random.NextDouble();
		}
	}
}
