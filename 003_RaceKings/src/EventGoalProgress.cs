/*
 * Per-track goal progress, with lookups of counts stored against float times.
 */
using System.Collections.Generic;

public class EventGoalProgressPerTrack
{
	const float epsilon = 0.0001f;

	public float bestLapTime;
	public List<TimeAndCount> timeUnder = new List<TimeAndCount>();
	public List<TimeAndCount> closeRace = new List<TimeAndCount>();
	public int totalCorners;
	public int bestPerfectCorners;

	public int GetCountForTimeUnder(float time)
	{
		return GetCountForTimeAndCountListEntry(timeUnder, time);
	}

	public int GetCountForCloseRace(float time)
	{
		return GetCountForTimeAndCountListEntry(closeRace, time);
	}

	/// <summary>
	/// Times are compared within 0.0001 rather than exactly, so a stored 59.99999 matches 60. The
	/// first match wins, and no match returns 0.
	/// </summary>
	private int GetCountForTimeAndCountListEntry(List<TimeAndCount> list, float time)
	{
		for (int i = 0; i < list.Count; i++)
		{
			TimeAndCount value = list[i];
			float difference = System.Math.Abs(value.time - time);
			if (difference < epsilon)
			{
				return value.count;
			}
		}

		return 0;
	}
}


public class TimeAndCount
{
	public float time;
	public int count;
}
