/*
 * Parses and evaluates an event's schedule, made of fixed time frames or repeating daily windows,
 * all in Unix seconds. Extract fills both lists from GSData. GetCurrentOrNextStartAndEndTimes
 * finds the window that contains a timestamp or lies nearest to it, and GetSortedTimeFrames lists
 * upcoming windows. Whenever SpecificDates is non-empty, both lookups ignore RepeatingDates, and
 * only the first repeating entry is ever used. The parameterless lookup caches its answer per
 * clock minute, so ClearCachedTimes must be called after the lists change.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using GameSparks.Core;
using System.Linq;

[Serializable]
public class EventSchedule
{
	public List<TimeFrame> SpecificDates = new List<TimeFrame>();
	public List<RepeatingDate> RepeatingDates = new List<RepeatingDate>();

	/// <summary>
	/// CachedStartTime and CachedEndTime hold the last server-time lookup result, reused while the
	/// current minute equals LastMinuteUpdate.
	/// </summary>
	private int CachedStartTime;
	private int CachedEndTime;
	/// <summary>
	/// -1 can never equal a real minute (0–59), so it forces the next lookup to recompute.
	/// </summary>
	private int LastMinuteUpdate = -1;

	public EventSchedule()
	{

	}

	/// <summary>
	/// Builds a single frame that starts at nowUtc and lasts two days (172800 seconds); for
	/// example, start 1000 gives end 173800.
	/// </summary>
	public EventSchedule(DateTime nowUtc)
	{
		TimeFrame eventTime = new TimeFrame() { Start = nowUtc.ToUnixTimestamp() };
		eventTime.End = eventTime.Start + (int)TimeSpan.FromDays(2).TotalSeconds;
		SpecificDates.Add(eventTime);
	}

	public override string ToString()
	{
		var result = "SpecificDates: ";
		foreach (var t in SpecificDates)
		{
			result += t.ToString();
			result += " ";
		}

		result += "RepeatingDates: ";
		foreach (var d in RepeatingDates)
		{
			result += d.ToString();
			result += " ";
		}

		return result;
	}
	

	/// <summary>
	/// Appends to the existing lists rather than replacing them, so calling it twice duplicates
	/// entries. Missing keys are skipped. Any exception is recorded through Crashlytics and
	/// swallowed, which leaves whatever entries were added before the failure.
	/// </summary>
	public void Extract(GSData data)
	{
		try
		{
			if (data.ContainsKey("SpecificDates"))
			{
				List<GSData> specificDates = data.GetGSDataList("SpecificDates");
				for (int specificDateCount = 0; specificDateCount < specificDates.Count; ++specificDateCount)
				{
					TimeFrame specificDate = new TimeFrame();
					specificDate.Extract(specificDates[specificDateCount]);
					SpecificDates.Add(specificDate);
				}
			}

			if (data.ContainsKey("RepeatingDates"))
			{
				List<GSData> repeatingDates = data.GetGSDataList("RepeatingDates");
				for (int repeatingDateCount = 0; repeatingDateCount < repeatingDates.Count; ++repeatingDateCount)
				{
					RepeatingDate repeatingDate = new RepeatingDate();
					repeatingDate.Extract(repeatingDates[repeatingDateCount]);
					RepeatingDates.Add(repeatingDate);
				}
			}
		}
		catch (Exception exc)
		{
			CrashlyticsExtensions.RecordException(Topic.Event, exc, "Can't parse event schedule from GSData: {0}", data == null ? "null" : data.JSON);
		}
	}

	/// <summary>
	/// Only resets the minute marker; the old cached times stay but are ignored until the next
	/// recompute overwrites them.
	/// </summary>
	public void ClearCachedTimes()
	{
		LastMinuteUpdate = -1;
	}

	public bool GetCurrentOrNextStartAndEndTimes(out int startTime, out int endTime)
	{
		int nowTimeStamp = ServerClock.ServerUnixTime;
		// The cache key is only the minute field of server time, not the full timestamp.
		var minuteNow = DateTimeExtensions.FromUnixTimestamp(nowTimeStamp).Minute;
		if (minuteNow == LastMinuteUpdate)
		{
			startTime = CachedStartTime;
			endTime = CachedEndTime;
			return true;
		}

		// A failed lookup leaves the cache and marker unchanged.
		if (!GetCurrentOrNextStartAndEndTimes(nowTimeStamp, out startTime, out endTime))
		{
			return false;
		}

		CachedStartTime = startTime;
		CachedEndTime = endTime;
		LastMinuteUpdate = minuteNow;

		return true;
	}

	/// <summary>
	/// Returns true whenever any specific date exists, even if all of them are in the past. It
	/// returns false only when there are no specific dates and there is no repeating entry, or a
	/// non-AlwaysActive entry has no days, or the next daily window starts after the repeating
	/// frame's End.
	/// </summary>
	public bool GetCurrentOrNextStartAndEndTimes(int timestamp, out int startTime, out int endTime)
	{
		startTime = 0;
		endTime = 0;

		int specificTimeFrameCount = SpecificDates.Count;
		if (specificTimeFrameCount > 0)
		{
			for (int specificTimeFrameIndex = 0; specificTimeFrameIndex < specificTimeFrameCount; specificTimeFrameIndex++)
			{
				TimeFrame frame = SpecificDates[specificTimeFrameIndex];
				// A frame containing the timestamp (inclusive at both ends) wins at once.
				// Otherwise start and end are chosen independently by ClosestDate, beginning from
				// 0, so they can come from different frames. Example: timestamp 100 with frames
				// 50–80 and 200–300 gives 50/80 after the first frame and 200/300 after the
				// second.
				if (timestamp >= frame.Start && timestamp <= frame.End)
				{
					startTime = frame.Start;
					endTime = frame.End;
					break;
				}
				
				startTime = ClosestDate(timestamp, startTime, frame.Start);
				endTime = ClosestDate(timestamp, endTime, frame.End);
			}

			return true;
		}

		if (RepeatingDates.Count < 1)
		{
			return false;
		}

		RepeatingDate repeatingTimeFrame = RepeatingDates[0];
		
		// TimeFramePerDay is in minutes of the day; multiplying by 60 gives seconds from midnight,
		// so 600–720 becomes 36000–43200 (10:00–12:00).
		int dailyStart = repeatingTimeFrame.TimeFramePerDay.Start * 60;
		int dailyEnd = repeatingTimeFrame.TimeFramePerDay.End * 60;
		
		int dailyTime = dailyEnd - dailyStart;

		// Treats time as back-to-back windows of dailyTime seconds starting at
		// RepeatingTimeFrame.Start, ignoring RepeatingDays and End. Example: start 0, dailyTime
		// 7200, timestamp 15000 gives repeatCount 2 and the window 14400–21600. When dailyTime is
		// 0, both times equal Start.
		if (repeatingTimeFrame.AlwaysActive)
		{
			int repeatingFrameDuration = timestamp - repeatingTimeFrame.RepeatingTimeFrame.Start;

			int repeatCount = 0;
			if (dailyTime != 0)
			{
				repeatCount = Mathf.FloorToInt(repeatingFrameDuration / dailyTime);
			}
			
			startTime = repeatingTimeFrame.RepeatingTimeFrame.Start + (repeatCount * dailyTime);
			endTime = startTime + dailyTime;
			
			return true;
		}

		var timeRepeatingDays = repeatingTimeFrame.RepeatingDays;
		if (timeRepeatingDays.Count == 0)
		{
			return false;
		}

		// Walks forward one UTC day at a time from the frame's start date. Each pass either
		// returns or advances, and the End check eventually returns false, which ends the loop.
		var startDate = DateTimeExtensions.FromUnixTimestamp(repeatingTimeFrame.RepeatingTimeFrame.Start);
		while (true)
		{
			// Truncates to midnight because the daily offsets below are measured from the start of
			// the day.
			startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0, DateTimeKind.Utc);
			// RepeatingDays is non-empty here, so a matching weekday is reached within seven days.
			while (!timeRepeatingDays.Contains(startDate.DayOfWeek))
			{
				startDate = startDate.AddDays(1);
			}

			var nextDailyStart = DateTimeExtensions.ToUnixTimestamp(startDate.AddSeconds(dailyStart));
			var nextDailyEnd = DateTimeExtensions.ToUnixTimestamp(startDate.AddSeconds(dailyEnd));

			//out of bounds
			if (nextDailyStart > repeatingTimeFrame.RepeatingTimeFrame.End)
			{
				return false;
			}

			// A day's window is taken if the timestamp falls inside it (end exclusive) or if it
			// starts later but before the frame's End. Earlier windows fall through to the next
			// day.
			bool alreadyInTime = (timestamp >= nextDailyStart && timestamp < nextDailyEnd && nextDailyEnd > repeatingTimeFrame.RepeatingTimeFrame.Start && nextDailyStart < repeatingTimeFrame.RepeatingTimeFrame.End); // starts and started before timestamp.
			bool inFuture = (nextDailyStart > timestamp && nextDailyStart < repeatingTimeFrame.RepeatingTimeFrame.End); // starts in further future but is in main time frame.

			if (alreadyInTime || inFuture)
			{
				startTime = nextDailyStart;
				endTime = nextDailyEnd;

				return true;
			}

			startDate = startDate.AddDays(1);
		}
	}

	/// <summary>
	/// Specific dates are copied, sorted by Start with past frames included, and passed to Truncate
	/// with maxCount. Repeating windows are computed from the current server time rather than from
	/// a parameter.
	/// </summary>
	public List<TimeFrame> GetSortedTimeFrames(int maxCount)
	{
		List<TimeFrame> timeFrames = new List<TimeFrame>();
		if (SpecificDates.Count > 0)
		{
			timeFrames.AddRange(SpecificDates);
			timeFrames.Sort((TimeFrame a, TimeFrame b) => { return a.Start.CompareTo(b.Start); });
			timeFrames.Truncate(maxCount);
		}
		else if (RepeatingDates.Count > 0)
		{
			RepeatingDate timeStart = IListExtensions.First(RepeatingDates);
			int dailyStart = timeStart.TimeFramePerDay.Start * 60;
			int dailyEnd = timeStart.TimeFramePerDay.End * 60;


			// Produces exactly maxCount consecutive windows, starting with the one that holds the
			// current server time and using the same arithmetic as the lookup above; no End limit
			// applies.
			if (timeStart.AlwaysActive)
			{
				var dailyTime = dailyEnd - dailyStart;

				int repeatCount = 0;
				if (dailyTime != 0)
				{
					int repeatingFrameDuration = ServerClock.ServerUnixTime - timeStart.RepeatingTimeFrame.Start;
					repeatCount = Mathf.FloorToInt(repeatingFrameDuration / dailyTime);
				}

				for (int offset = 0; offset < maxCount; offset++)
				{
					var time = new TimeFrame();
					time.Start = timeStart.RepeatingTimeFrame.Start + ((repeatCount + offset) * dailyTime);
					time.End = time.Start + dailyTime;
					timeFrames.Add( time);
				}
			}
			else
			{
				// Searching starts at UTC midnight of the later of now and the repeating frame's
				// Start.
				var today = ServerClock.ServerUnixTime < timeStart.RepeatingTimeFrame.Start ? DateTimeExtensions.FromUnixTimestamp(timeStart.RepeatingTimeFrame.Start) : ServerClock.ServerTime;
				var todayStart = new DateTime(today.Year, today.Month, today.Day, 0, 0, 0, DateTimeKind.Utc);
				var todayStartUnix = todayStart.ToUnixTimestamp();
				var todaysDailyEnd = todayStartUnix + dailyEnd;

				// once todays daily end occurs, we search tomorrow
				if (Math.Max(ServerClock.ServerUnixTime, timeStart.RepeatingTimeFrame.Start) >= todaysDailyEnd)
				{
					// Moves to tomorrow only once today's window has fully ended, so a window
					// still in progress is listed.
					todayStart = todayStart.AddDays(1);
				}

				// Counts whole days from the first searched midnight to End, plus one for a
				// partial day; End 216000 seconds after todayStart gives 216000/86400 + 1 = 3
				// days. Only day starts are bounded, so a listed window can run past End.
				int numDaysTilEvent = ((int) (timeStart.RepeatingTimeFrame.End - (int) todayStart.ToUnixTimestamp()))/ 86400 + 1; // + 1 as we could have part of a day left.

				for (int offsetDay = 0; offsetDay < numDaysTilEvent; offsetDay++)
				{
					//We check whether this day is one of the repeating days
					if (timeStart.RepeatingDays.Contains(todayStart.DayOfWeek) && timeFrames.Count < maxCount)
					{
						// Reached only for days in RepeatingDays while fewer than maxCount frames
						// exist; the loop keeps counting days after the list is full.
						TimeFrame time = new TimeFrame();

						time.Start = (int)todayStart.ToUnixTimestamp() + (int)dailyStart;
						time.End = (int)todayStart.ToUnixTimestamp() + (int)dailyEnd;

						timeFrames.Add(time);
					}

					todayStart = todayStart.AddDays(1);
				}
			}
		}

		return timeFrames;
	}
	
	/// <summary>
	/// If exactly one date is before the target and the other is at or after it, the later one
	/// wins. Otherwise the smaller absolute distance wins, with ties going to dateA. Example:
	/// target 100, A 0, B 50 gives distances 100 and 50, so the result is 50.
	/// </summary>
	private int ClosestDate(int dateToBeCloseTo, int dateA, int dateB)
	{
		// We have one in the past, and one in the future
		// We always favour the future one
		if (dateA < dateToBeCloseTo && dateB >= dateToBeCloseTo)
		{
			return dateB;
		}
		if (dateB < dateToBeCloseTo && dateA >= dateToBeCloseTo)
		{
			return dateA;
		}

		// Get the raw distnance between each
		int distanceA = Mathf.Abs(dateToBeCloseTo - dateA);
		int distanceB = Mathf.Abs(dateToBeCloseTo - dateB);

		return (distanceA <= distanceB) ? dateA : dateB;
	}
}
