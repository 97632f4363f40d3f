using System;
using System.Collections.Generic;

public static class ArrayHelper
{
    /// <summary>
    /// Fisher–Yates shuffle in place: each position n swaps with a random index in 0..n. A new
    /// System.Random per call may repeat orders when calls follow each other quickly.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        Random rng = new Random();
        int n = list.Count;
        while (n > 1)
        {
            n--;
            int k = rng.Next(n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    /// <summary>
    /// Same shuffle using the Garmerel random source; Range(0, n + 1) is used here as an index in
    /// 0..n.
    /// </summary>
    public static void PFShuffle<T>(this IList<T> list)
    {
        int n = list.Count;
        while (n > 1)
        {
            n--;
            int k = Garmerel.Random.Range(0, n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }
}
