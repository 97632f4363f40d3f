/*
 * Wraps one shared System.Random that can be reseeded to replay the same sequence. Both Range
 * overloads return max when min is not below max; otherwise the int one never returns max, so
 * Range(0, 3) gives 0, 1 or 2.
 */
using System;

namespace Garmerel
{
	public static class Random
	{
		private static System.Random _generator = new System.Random();

		private static int _invokeCounter = 0;

		public static void InitState(int seed)
		{
			_invokeCounter = 0;
			_generator = new System.Random(seed);
			UnityEngine.Debug.Log("PFRandom: state initialized with seed = " + seed);
		}

		public static int Range(int min, int max)
		{
			if (min >= max)
			{
				return max;
			}
			
			var result = _generator.Next(min, max);
			return result;
		}
		
		public static float Range(float min, float max)
		{
			if (min >= max)
			{
				return max;
			}
			
			var result = min + (float)_generator.NextDouble() * (max - min);
			return result;
		}
	}
}
