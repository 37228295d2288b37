/*
 * Converts GameSparks race-event data, given either as a JSON string or as a list of GSData
 * records, into RaceEvent objects for the app. The string overload parses the JSON, wraps each
 * element as GSData and hands off to the list overload. That overload walks RaceEvent's public
 * fields by reflection and sends each name to a dedicated extractor, or copies the raw value for
 * names it does not list. Once the fields are filled, an empty schedule is rebuilt from
 * StartDate/EndDate. For events that are not newcomer leagues, bet stakes are then recomputed from
 * the shared BetRestrictions instance. Enum strings that fail to parse are recorded through
 * CrashlyticsExtensions and replaced by a default, so one bad record does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Prime31;

using GameSparks.Core;


/// <summary>
/// ...map GSData response (returned by GameSparks) to an array of RaceEvent objects (as used by the app)
/// </summary>
public static class RaceEventParser
{
	/// <summary>
	/// A null string gives an empty list. Otherwise the JSON is read as a top-level array, and each
	/// element is cast to Dictionary&lt;string, object&gt;, so every element must be a JSON object
	/// for the cast to succeed.
	/// </summary>
	public static List<RaceEvent> ExtractRaceEventData(string ret)
	{
		if(ret == null){
			return new List<RaceEvent>();
		}
		
		List<GSData> list = new List<GSData>();
		
		List<object> raceEventsData = GSJson.From(ret);
		
		foreach(object obj in raceEventsData)
		{
			Dictionary<string, object> resp = (Dictionary<string, object>) obj;
			GSData d = new GSData(resp);
			list.Add(d);
		}
		
		return ExtractRaceEventData(list);
	}
	
	public static List<RaceEvent> ExtractRaceEventData(List<GSData> values)
	{
		List<RaceEvent> list = new List<RaceEvent>();
		
		// Field names are read once per call and reused for every record, so adding a public field
		// to RaceEvent makes this loop visit it automatically.
		string[] raceEventFields = typeof(RaceEvent).GetFields().Select(field => field.Name).ToArray();
		
		foreach(GSData data in values)
		{
			RaceEvent item = new RaceEvent();
			
			foreach(string field in raceEventFields)
			{
				switch(field)
				{
					case "TrackData":
						item.TrackData = ExtractTrackData(data, field);
						break;
						
					case "Schedule":
						item.Schedule = ExtractEventScheduleData(data, field);
						break;
														
					case "Restrictions":
						item.Restrictions = ExtractEventRestrictions(data, field);
						break;
					
					case "TopPrizes":
						item.TopPrizes = ExtractPrizeBands(data, field);
						break;
		
					case "EventGoals":
						item.EventGoals = ExtractPrizeBands(data, field);
						break;
		
					// An absent EventType key leaves the field at whatever RaceEvent's constructor
					// set. A present but unknown or empty string makes Enum.Parse throw, which is
					// recorded and replaced by Earnings. Enum.Parse is case-sensitive and also
					// accepts numeric strings.
					case "EventType":
						if(!data.ContainsKey(field))
						{
							break;
						}
						
						eRaceEventType eventType = eRaceEventType.Earnings;
						
						string eventTypeString = data.GetString(field) ?? string.Empty;
						
						try
						{
							eventType = (eRaceEventType)Enum.Parse(typeof(eRaceEventType), eventTypeString);
						}
						catch (Exception exception)
						{
							var details = String.Format("can't parse eRaceEventType from {0} in field {1} (data = {2})", ValueUtils.ToString(eventTypeString), ValueUtils.ToString(field), GSJson.To(data));
							CrashlyticsExtensions.RecordException(Topic.Race, exception, details);
							
							eventType = eRaceEventType.Earnings;
						}
						
						item.EventType = eventType;
						break;
					
					case "DisplayedClass":
						item.DisplayedClass = ExtractDisplayedClass(data, field);
						break;
						
					case "DisplayedPrize":
						item.DisplayedPrize = ExtractDisplayedPrizeType(data, field);
						break;
					
					case "BetStakes":
						item.BetStakes = ExtractBetStakes(data, field);
						break;
						
					case "NotificationData":
						item.NotificationData = ExtractNotificationData(data, field);
						break;
						
					case "SlamPrizeSplit":
						item.SlamPrizeSplit = ExtractSlamPrizeSplit(data, field);
						break;
					
					// Fields without a case are copied by name from the raw dictionary, and
					// missing keys or null values leave the default untouched.
					default:
						// simple types are copied by default
						IDictionary<string, object> baseData = data.BaseData;
						
						if(!baseData.ContainsKey(field))
						{
							break;
						}
						
						object value = baseData[field];
						
						if(value != null)
						{
							// JSON numbers arrive as double and are stored as int only when their
							// text parses as an int. For example, 3.0 prints as "3" and is stored
							// as 3, while 3.5 prints as "3.5", fails to parse, and leaves the
							// field unchanged.
							if(value.GetType() == typeof(double))
							{
								int intValue = 0;
								
								if(int.TryParse(value.ToString(), out intValue))
								{
									item.GetType().GetField(field).SetValue(item, intValue);
								}
							}
							else
							{
								item.GetType().GetField(field).SetValue(item, value);
							}
						}
						break;
				}
			}
			
			// if we didn't get a weekly schedule, build one from the original start and end dates
			if(item.Schedule.SpecificDates.Count == 0 && item.Schedule.RepeatingDates.Count == 0)
			{
				// The fallback needs both keys, and a value that GetInt cannot read becomes 0. The
				// result is one specific time frame spanning StartDate to EndDate.
				if(data.ContainsKey("StartDate") && data.ContainsKey("EndDate"))
				{
					item.Schedule = new EventSchedule();
					
					TimeFrame tf = new TimeFrame()
					{	
						Start = data.GetInt("StartDate") ?? 0,
						End =  data.GetInt("EndDate") ?? 0
					};
					
					item.Schedule.SpecificDates.Add(tf);
				}
			}
			
			// This overwrites any BetStakes read from the data, so server-supplied stakes are kept
			// only for newcomer leagues.
			if(item.IsNewcomerLeague() == false)
			{
				item.BetStakes = GetBetStakes(item.Restrictions);
			}
			
			list.Add(item);
		}
		
		return list;
	}
	
	/// <summary>
	/// Returns an empty list when BetRestrictions.Instance is null. Otherwise it keeps the order of
	/// Instance.Bets and adds the Amount of each bet that the event's class restrictions allow.
	/// Restrictions of other types are ignored.
	/// </summary>
	public static List<int> GetBetStakes(List<RaceEvent.Restriction> restrictions)
	{
		List<int> betStakes = new List<int>();
		
		if(BetRestrictions.Instance != null)
		{
			List<RaceEvent.Restriction> cRestrictions = restrictions.FindAll(x => x.Type == RaceEvent.Restriction.eType.Class);
			
			foreach(BetRestrictions.Bet restriction in BetRestrictions.Instance.Bets)
			{					
				if(BetAllowedForCarClass(restriction, cRestrictions))
				{
					betStakes.Add(restriction.Amount);
				}
			}
		}
		
		return betStakes;
	}
	
	/// <summary>
	/// Uses any-match logic: the bet passes if at least one class restriction's Condition1 is
	/// accepted by ClassAllowed. An event with no class restrictions accepts every bet.
	/// </summary>
	static bool BetAllowedForCarClass(BetRestrictions.Bet bet, List<RaceEvent.Restriction> classRestrictions)
	{
		if(classRestrictions.Count == 0)
		{
			return true;
		}
		
		foreach(RaceEvent.Restriction cRestriction in classRestrictions)
		{
			string cStr = cRestriction.Condition1;
			
			if(bet.ClassAllowed(cStr))
			{
				return true;
			}
		}
			
		return false;
	}
	
	/// <summary>
	/// Each entry is mapped with GSData.ToObject, and entries that map to null are dropped instead
	/// of being added as null items.
	/// </summary>
	static List<RaceEventTrackData> ExtractTrackData(GSData data, string field)
	{
		if(!data.ContainsKey(field))
		{
			return new List<RaceEventTrackData>();
		}
		
		List<GSData> list = data.GetGSDataList(field);
		
		List<RaceEventTrackData> eventList = new List<RaceEventTrackData>();
		
		foreach(GSData scheduleData in list)
		{
			RaceEventTrackData item = scheduleData.ToObject<RaceEventTrackData>();

			if (item == null)
			{
				continue;
			}

			eventList.Add(item);
		}
		
		return eventList;
	}
	
	/// <summary>
	/// Returns an empty EventSchedule when the key is missing or its value is not a GSData object.
	/// The caller's fallback then depends on the schedule's SpecificDates and RepeatingDates lists
	/// being empty.
	/// </summary>
	static EventSchedule ExtractEventScheduleData(GSData data, string field)
	{
		EventSchedule EventSchedule = new EventSchedule();
		
		if(!data.ContainsKey(field))
		{
			return EventSchedule;
		}
		
		GSData gsData = data.GetGSData(field) as GSData;
		
		if(gsData == null)
		{
			return EventSchedule;
		}
		
		EventSchedule.Extract(data.GetGSData(field));
		
		return EventSchedule;
	}
	
	/// <summary>
	/// Only Type, Condition1 and Condition2 are read, and other Restriction fields keep their
	/// defaults. A missing key or a null list gives an empty list.
	/// </summary>
	static List<RaceEvent.Restriction> ExtractEventRestrictions(GSData data, string field)
	{
		if(!data.ContainsKey(field))
		{
			return new List<RaceEvent.Restriction>();
		}

		string[] restrictionFields = typeof(RaceEvent.Restriction).GetFields().Select(pfield => pfield.Name).ToArray();
		
		List<RaceEvent.Restriction> restrictions = new List<RaceEvent.Restriction>();
		
		List<GSData> gsLst = data.GetGSDataList(field);

		if(gsLst == null)
		{
			return new List<RaceEvent.Restriction>();
		}
				
		foreach(GSData restrictionData in gsLst)
		{
			RaceEvent.Restriction restriction = new RaceEvent.Restriction();
			
			foreach(string rField in restrictionFields)
			{
				if(restrictionData.ContainsKey(rField))
				{
					switch(rField)
					{
						case "Type":
							
							RaceEvent.Restriction.eType rType = RaceEvent.Restriction.eType.Class;
							
							// The field is assigned only when parsing succeeds, so an unknown type
							// string leaves the Restriction's own default. rType's starting value
							// is never stored.
							if(EnumUtils.TryParse<RaceEvent.Restriction.eType>(restrictionData.GetString(rField), out rType))
							{
								restriction.GetType().GetField(rField).SetValue(restriction, rType);
							}
							break;
							
						case "Condition1":
						case "Condition2":
							// Null condition strings become empty strings, so later code such as
							// BetAllowedForCarClass receives a non-null Condition1 when the key
							// was present.
							restriction.GetType().GetField(rField).SetValue(restriction, restrictionData.GetString(rField) ?? string.Empty);
							break;
					}
				}
			}
			
			restrictions.Add(restriction);
		}
		
		return restrictions;
	}
	
	/// <summary>
	/// Shared by TopPrizes, EventGoals and the AdditionalPrizes of slam splits. Each band copies
	/// only the fields handled below, and a missing key gives an empty list.
	/// </summary>
	static List<PrizeBand> ExtractPrizeBands(GSData data, string field)
	{
		if(!data.ContainsKey(field))
		{
			return new List<PrizeBand>();
		}
		
		string[] prizeBandFields = typeof(PrizeBand).GetFields().Select(pfield => pfield.Name).ToArray();
		
		List<PrizeBand> prizeBands = new List<PrizeBand>();
		
		List<GSData> gsLst = data.GetGSDataList(field);
		
		foreach(GSData prizeBandData in gsLst)
		{
			PrizeBand prizeBand = new PrizeBand();
			
			foreach(string f in prizeBandFields)
			{
				if(prizeBandData.ContainsKey(f))
				{
					switch(f)
					{
						case "Goal":
						case "GoalTarget":
						case "GoalTarget2":
						case "GoalTarget3":
							prizeBand.GetType().GetField(f).SetValue(prizeBand, prizeBandData.GetString(f) ?? string.Empty);
							break;

						case "Prizes":
							// The nested prize list is handed to PrizeBand.ExtractBands, which
							// builds the individual prizes of this band.
							prizeBand.GetType().GetField(f).SetValue(prizeBand, PrizeBand.ExtractBands(prizeBandData.GetGSDataList(f) as List<GSData>));
							break;
						
						case "ShowInList":
							// ShowInList falls back to true when the value cannot be read as a
							// boolean, so bands are shown unless the data turns them off.
							prizeBand.GetType().GetField(f).SetValue(prizeBand, prizeBandData.GetBoolean(f) ?? true);
							break;
						
						case "TrackName":
							// Unlike the goal fields, TrackName is stored as returned and may be
							// null.
							prizeBand.GetType().GetField(f).SetValue(prizeBand, prizeBandData.GetString(f));
							break;
					}
				}
			}
			
			prizeBands.Add(prizeBand);
		}
		
		return prizeBands;
	}
	
	/// <summary>
	/// A missing key or a value that GetIntList cannot read gives an empty list, never null.
	/// </summary>
	static List<int> ExtractBetStakes(GSData data, string field)
	{
		if(!data.ContainsKey(field))
		{
			return new List<int>();
		}
		
		List<int> intList = data.GetIntList(field);
		
		return intList ?? new List<int>();
	}
	
	/// <summary>
	/// Builds one notification entry per record. SecondsBefore falls back to 0 and
	/// LocalisedNotificationText to an empty string, and When is set from EnumUtils.TryParse's
	/// output.
	/// </summary>
	static List<RaceEventNotificationData> ExtractNotificationData(GSData data, string field)
	{
		if(!data.ContainsKey(field))
		{
			return new List<RaceEventNotificationData>();
		}
		
		string[] raceEventNotificationFields = typeof(RaceEventNotificationData).GetFields().Select(ndField => ndField.Name).ToArray();
		
		List<RaceEventNotificationData> lst = new List<RaceEventNotificationData>();
		
		List<GSData> gsLst = data.GetGSDataList(field);
		
		foreach(GSData nData in gsLst)
		{
			RaceEventNotificationData ev = new RaceEventNotificationData();
			
			foreach(string f in raceEventNotificationFields)
			{
				if(nData.ContainsKey(f))
				{
					switch(f)
					{
						case "SecondsBefore":
							ev.SecondsBefore = nData.GetInt(f) ?? 0;
							break;
						
						case "When":
							RaceEventNotificationData.eWhen result = RaceEventNotificationData.eWhen.End;
							EnumUtils.TryParse<RaceEventNotificationData.eWhen>(nData.GetString(f), out result);
							ev.When = result;
							break;
						
						case "LocalisedNotificationText":
							ev.LocalisedNotificationText = nData.GetString(f) ?? string.Empty;
							break;
					}
				}
			}
			
			lst.Add(ev);
		}
		
		return lst;
	}
	
	/// <summary>
	/// Target and PotPortion fall back to 0. AdditionalPrizes is read by calling ExtractPrizeBands
	/// on the split record itself, so each split carries its own list of prize bands.
	/// </summary>
	static List<PrizeSplit> ExtractSlamPrizeSplit(GSData data, string field)
	{
		if(!data.ContainsKey(field))
		{
			return new List<PrizeSplit>();
		}
		
		string[] slamPrizeSplitFields = typeof(PrizeSplit).GetFields().Select(psfield => psfield.Name).ToArray();
		
		List<PrizeSplit> lst = new List<PrizeSplit>();
		
		List<GSData> gsLst = data.GetGSDataList(field);
		
		foreach(GSData slamData in gsLst)
		{
			PrizeSplit slamSplit = new PrizeSplit();
			
			foreach(string f in slamPrizeSplitFields)
			{
				if(slamData.ContainsKey(f))
				{
					switch(f)
					{
						case "Target":
						case "PotPortion":
							slamSplit.GetType().GetField(f).SetValue(slamSplit, slamData.GetInt(f) ?? 0);
							break;
						
						case "AdditionalPrizes":
							slamSplit.GetType().GetField(f).SetValue(slamSplit, ExtractPrizeBands(slamData, f));
							break;
					}
				}
			}
			
			lst.Add(slamSplit);
		}
		
		return lst;
	}
	
	/// <summary>
	/// An absent key gives None. An unparseable string is recorded with the whole record serialised
	/// as JSON for context, and then also becomes None.
	/// </summary>
	static eDisplayedClass ExtractDisplayedClass(GSData data, string field)
	{
		if(!data.ContainsKey(field))
		{
			return eDisplayedClass.None;
		}
		
		eDisplayedClass eventType = eDisplayedClass.None;
		
		string eventTypeString = data.GetString(field) ?? string.Empty;
		
		try
		{
			eventType = (eDisplayedClass)Enum.Parse(typeof(eDisplayedClass), eventTypeString);
		}
		catch (Exception exception)
		{
			var details = String.Format("can't parse eDisplayedClass from {0} in field {1} (data = {2})", ValueUtils.ToString(eventTypeString), ValueUtils.ToString(field), GSJson.To(data));
			CrashlyticsExtensions.RecordException(Topic.Race, exception, details);
			
			eventType = eDisplayedClass.None;
		}
		
		return eventType;
	}
	
	/// <summary>
	/// Follows the same rules as ExtractDisplayedClass: None when the key is absent, and a recorded
	/// exception plus None when the string does not match an eDisplayedPrizeType name or value.
	/// </summary>
	static eDisplayedPrizeType ExtractDisplayedPrizeType(GSData data, string field)
	{
		if(!data.ContainsKey(field))
		{
			return eDisplayedPrizeType.None;
		}
		
		eDisplayedPrizeType eventType = eDisplayedPrizeType.None;
		
		string eventTypeString = data.GetString(field) ?? string.Empty;
		
		try
		{
			eventType = (eDisplayedPrizeType)Enum.Parse(typeof(eDisplayedPrizeType), eventTypeString);
		}
		catch (Exception exception)
		{
			var details = String.Format("can't parse eDisplayedPrizeType from {0} in field {1} (data = {2})", ValueUtils.ToString(eventTypeString), ValueUtils.ToString(field), GSJson.To(data));
			CrashlyticsExtensions.RecordException(Topic.Race, exception, details);
			
			eventType = eDisplayedPrizeType.None;
		}
		
		return eventType;
	}
}
