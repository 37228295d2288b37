/*
 * Builds TimeSpans from fractional milliseconds and formats spans as hh:mm:ss with optional .fff,
 * a day prefix and a leading minus for negative spans. For example, 1.5 ms becomes 15000 ticks,
 * and 26 hours reads "1 day, 02:00:00".
 */
using System;

public static class TimeSpanExtensions
{
	public static TimeSpan FromMilliseconds(double value)
	{
		long ticks = (long)(value * TimeSpan.TicksPerMillisecond);
		return TimeSpan.FromTicks(ticks);
	}
	
	public static string Format(this TimeSpan time, bool includeMilliseconds = false)
	{
		if (time.Ticks < 0)
		{
			return "-" + new TimeSpan(-time.Ticks).Format(includeMilliseconds);
		}
		
		string output = "{0:D2}:{1:D2}:{2:D2}".Args(time.Hours, time.Minutes, time.Seconds);
		if (includeMilliseconds)
		{
			output += ".{0:D3}".Args(time.Milliseconds);
		}
		
		if (time.Days > 0)
		{
			return "{0}, {1}".Args(time.Days.Item("day"), output);
		}
		
		return output;
	}
}
