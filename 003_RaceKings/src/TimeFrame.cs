/*
 * Holds a start and an end as ints, defaulting to 0 and filled from GSData keys when present.
 * EventSchedule reads them as Unix seconds, except TimeFramePerDay, which holds minutes.
 */
using System;
using GameSparks.Core;

[Serializable]
public class TimeFrame
{
	public int Start;
	public int End;

	public TimeFrame()
	{
		Start = 0;
		End = 0;
	}

	public void Extract (GSData data)
	{
		if (data.ContainsKey("Start"))
		{
			Start = data.GetInt("Start") ?? 0;
		}

		if (data.ContainsKey("End"))
		{
			End = data.GetInt("End") ?? 0;
		}
	}

	public override string ToString()
	{
		return string.Format("Start: {0}, End: {1}", Start, End);
	}
}
