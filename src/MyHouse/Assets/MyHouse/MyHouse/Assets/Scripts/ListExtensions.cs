/*
 * Shuffles any list in place by Fisher–Yates: walking from the end, each slot swaps with a random
 * slot at or before it.
 */
using System.Collections.Generic;


public static class ListExtensions
{
    static System.Random rng = new System.Random();

    public static void Shuffle<T>(this IList<T> list)
    {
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
}
