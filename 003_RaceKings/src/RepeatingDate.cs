/*
 * One repeating schedule rule. It holds an overall frame in Unix seconds, the weekdays it runs on
 * and a daily window in minutes of the day, or continuous back-to-back windows when AlwaysActive
 * is set. Extract replaces only the parts whose keys are present.
 */
using System;
using System.Collections.Generic;
using GameSparks.Core;

[Serializable]
public class RepeatingDate 
{
	public bool AlwaysActive;

	public TimeFrame RepeatingTimeFrame = new TimeFrame();
	
	public List<DayOfWeek> RepeatingDays = new List<DayOfWeek>();

	public TimeFrame TimeFramePerDay = new TimeFrame();

	public void Extract (GSData data)
	{
		if (data.ContainsKey("RepeatingTimeFrame"))
		{
			GSData repeatingTimeFrameData = data.GetGSData("RepeatingTimeFrame");
			TimeFrame repeatingTimeFrame = new TimeFrame();
			repeatingTimeFrame.Extract( repeatingTimeFrameData );
			RepeatingTimeFrame = repeatingTimeFrame;
		}

		if (data.ContainsKey("RepeatingDays"))
		{
			// Names are parsed into DayOfWeek values and appended, so duplicates can build up.
			// Names that fail to parse are logged and skipped.
			List<string> daysData = data.GetStringList("RepeatingDays");
			for (int dayCount = 0; dayCount < daysData.Count; ++dayCount)
			{
				DayOfWeek day = DayOfWeek.Monday;
				if (EnumUtils.TryParse(daysData[dayCount], out day))
				{
					RepeatingDays.Add(day);
				}
				else
				{
					Debug.LogError(Topic.Event, "Failed to parse 'DayOfWeek' for EventSchedule");
				}
			}
		}

		if (data.ContainsKey("TimeFramePerDay"))
		{
			GSData timeFramePerDay = data.GetGSData("TimeFramePerDay");
			TimeFrame timeFramePerDayTimeFrame = new TimeFrame();
			timeFramePerDayTimeFrame.Extract(timeFramePerDay);
			TimeFramePerDay = timeFramePerDayTimeFrame;
		}

		if (data.ContainsKey("AlwaysActive"))
		{
			// A present but null AlwaysActive value becomes false.
			AlwaysActive = data.GetBoolean("AlwaysActive") ?? false;
		}

	}
}
