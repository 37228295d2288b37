// Stand-in for the maker's (Hutch's) PlayerPrefs wrapper, HutchPlayerPrefs (also spelt ZalnoviaPlayerPrefs): hands on to PlayerPrefs.
using UnityEngine;

public static class HutchPlayerPrefs
{
	public static int GetInt(string key, int defaultValue = 0)
	{
		return PlayerPrefs.GetInt(key, defaultValue);
	}

	public static void SetInt(string key, int value)
	{
		PlayerPrefs.SetInt(key, value);
	}
}
