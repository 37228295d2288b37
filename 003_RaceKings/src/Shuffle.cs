/*
 * Shuffles a list in place by swapping each position i with a randomly chosen index from i to the
 * end.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Shuffle
{
	public static void FisherYatesShuffle<T>(List<T> list)
	{
		for(int i=0; i<list.Count; i++)
		{
			int index = i + (int)(UnityEngine.Random.value * (list.Count - i));
			T temp = list[index];
			list[index] = list[i];
			list[i] = temp;
		}
	}
}
