/*
 * Clamps subject into [min, max]; Limit(7, 0, 5) gives 5.
 */
using UnityEngine;

public class MathHelper
{
	public static int Limit(int subject, int min, int max)
	{
		if (subject <= min)
			return min;
		if (subject >= max)
			return max;
		return subject;
	}

}
