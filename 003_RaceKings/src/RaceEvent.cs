using System;
using System.Collections.Generic;

/// <summary>
/// A race event as the server describes it (RaceEventParser fills the public fields by name from the server's event data)
/// </summary>
public class RaceEvent : RaceEventBase
{
	public class Restriction
	{
		public enum eType
		{
			Class,
			CarModel,
			Rarity,
			UpgradeStage,
			Manufacturer
		}

		public eType Type;
		public string Condition1 = string.Empty;
		public string Condition2 = string.Empty;
	}

	public eRaceEventType EventType = eRaceEventType.Earnings;
	public bool DebugEvent;
	public bool FTUEEvent;
	public bool Expired;
	public bool VisibleIfIneligible;
	public int SecondsVisibleBeforeStartDate;
	public List<RaceEventTrackData> TrackData = new List<RaceEventTrackData>();
	public List<PrizeBand> EventGoals = new List<PrizeBand>();
	public List<int> BetStakes = new List<int>();
	public List<RaceEventNotificationData> NotificationData = new List<RaceEventNotificationData>();
	public List<PrizeSplit> SlamPrizeSplit = new List<PrizeSplit>();

	public static RaceEvent DefaultRaceEvent(string trackName)
	{
		RaceEvent raceEvent = new RaceEvent();
		raceEvent.EventName = "Default";
		raceEvent.Schedule = new EventSchedule(DateTime.UtcNow);
		raceEvent.TrackData.Add(new RaceEventTrackData() { TrackName = trackName, Laps = 2 });
		return raceEvent;
	}

	public bool IsActive()
	{
		int now = ServerClock.ServerUnixTime;
		return now >= StartDate && now < EndDate;
	}

	public bool IsVisible()
	{
		int now = ServerClock.ServerUnixTime;
		return now < EndDate && now >= StartDate - SecondsVisibleBeforeStartDate;
	}

	public bool IsExpired()
	{
		return ServerClock.ServerUnixTime >= EndDate;
	}

	public bool IsNewcomerLeague()
	{
		return EventName.StartsWith("Newcomer");
	}

	public void ClearCachedTimes()
	{
		Schedule.ClearCachedTimes();
	}
}
