/*
 * Keeps the game's race-event catalogue and the player's currently selected event as shared static
 * state. That state is filled from a server query and, for AI ladders, from bundled text assets.
 * QueryRaceEvents runs as a coroutine. It allows one request per hour unless ForceNextUpdate was
 * called, retries failed requests with a growing delay, and passes a good response to
 * OnRetrievedRaceEvents. That method replaces the dealer calendar, RaceEvents and
 * ExpiredRaceEvents, and rebuilds the ladder lists when ladders are enabled. EnterEvent makes an
 * event current and, for non-ladder events, confirms it with the server before calling back.
 * IsEligibleForEvent is the pre-race gate: it checks connectivity, the active car's eligibility
 * and its servicing state, and shows dialogs or screens when it refuses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using LitJson;
using Stopwatch = System.Diagnostics.Stopwatch;
using UnityEngine;
using Object = UnityEngine.Object;

public static class RaceEventManager
{
	#region Server overrides

	/// <summary>
	/// Target type for converting the "offerCars" server data; only its calendar list is kept,
	/// copied into DealershipCalendarEntries.
	/// </summary>
	private class OfferCars
	{
		public List<CarDealerCalendarEntry> CalendarEntries;
		public OfferCars()
		{
			// Starts as an empty list, yet OnRetrievedRaceEvents still checks the converted value
			// for null after conversion.
			CalendarEntries = new List<CarDealerCalendarEntry>();
		}
	}
	/// <summary>
	/// Stays null until the first successful query that carries "offerCars". A response without
	/// that key leaves the previous value in place.
	/// </summary>
	public static List<CarDealerCalendarEntry> DealershipCalendarEntries;

	#endregion

	/// <summary>
	/// One hour (3600 s) minimum gap between server queries, measured in server Unix seconds. For
	/// example, a last request at 10000 and a current time of 12000 give a 2000 s gap, below 3600,
	/// so the cached data is kept.
	/// </summary>
	private const int MinRequerySeconds = 60 * 60;
	private const Topic LogTopic = Topic.RaceEvent;

	/// <summary>
	/// Raised by SetCurrentRaceEvent for non-expired events only; SessionManager.RaceEventChanged
	/// is called only when at least one handler is subscribed here.
	/// </summary>
	public static event Action<RaceEventBase> CurrentRaceEventChanged;
	/// <summary>
	/// Replaced by a new list on each successful query, so anyone holding the old list reference
	/// keeps reading the previous data.
	/// </summary>
	public static List<RaceEvent> RaceEvents = new List<RaceEvent>();
	public static List<ExpiredRaceEvent> ExpiredRaceEvents = new List<ExpiredRaceEvent>();
	/// <summary>
	/// Unlike RaceEvents, this list object is cleared and refilled in place when ladders reload.
	/// </summary>
	public static List<LadderRaceEvent> LadderRaceEvents = new List<LadderRaceEvent>();
	public static int RacesThisSession = 0;
	/// <summary>
	/// Changed only through SetCurrentRaceEvent, which is what fires CurrentRaceEventChanged.
	/// </summary>
	public static RaceEventBase CurrentRaceEventBase { get; private set; }

	// cast shorthands
	public static RaceEvent CurrentRaceEvent { get { return CurrentRaceEventBase as RaceEvent; } }
	public static ExpiredRaceEvent CurrentExpiredRaceEvent { get { return CurrentRaceEventBase as ExpiredRaceEvent; } }
	public static LadderRaceEvent CurrentLadderRaceEvent { get { return CurrentRaceEventBase as LadderRaceEvent; } }

	/// <summary>
	/// Returns null both when no event is current and when its name is empty, so callers need only
	/// a null check.
	/// </summary>
	public static string CurrentRaceEventName
	{
		get 
		{
			if (CurrentRaceEventBase == null || string.IsNullOrEmpty(CurrentRaceEventBase.EventName))
			{
				return null;
			}
			else
			{
				return CurrentRaceEventBase.EventName;
			}
		}
	}

	// private data
	private static Dictionary<string, Ladder> Ladders = new Dictionary<string, Ladder>();

	/// <summary>
	/// Re-entrancy flag for QueryRaceEvents. It is set before the network work and cleared by the
	/// GenericGuard when the using block exits.
	/// </summary>
	private static bool Querying = false;
	/// <summary>
	/// When true, QueryRaceEvents skips the one-hour throttle check.
	/// </summary>
	private static bool IsNextUpdateForced = false;
	/// <summary>
	/// Starting at 0 means the first query passes the throttle whenever server time is more than an
	/// hour past the Unix epoch.
	/// </summary>
	private static int LastRequestTime = 0;

	/// <summary>
	/// Returns the first event whose name matches exactly (ordinal, case-sensitive), or null when
	/// none matches.
	/// </summary>
	public static RaceEvent FindRaceEventFromName(string eventName)
	{
		return RaceEvents.Find(raceEvent => raceEvent.EventName == eventName);
	}

	/// <summary>
	/// Counts events that are not flagged as FTUE and report IsVisible; walks the whole list on
	/// each call.
	/// </summary>
	public static int GetVisibleRaceEventsCount()
	{
		int count = 0;
		foreach (var raceEvent in RaceEvents)
		{
			if (raceEvent.FTUEEvent == false && raceEvent.IsVisible())
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Set whatever was last decided as our destination.
	/// </summary>
	/// <param name="raceEvent"></param>
	public static void SetCurrentRaceEvent(RaceEventBase raceEvent)
	{
		// Returning on the same reference keeps listeners and SessionManager from being notified
		// again for an unchanged selection.
		if (raceEvent == CurrentRaceEventBase)
		{
			return;
		}

		CurrentRaceEventBase = raceEvent;

		// Expired events still become current, for leaderboard use, but no change notification is
		// sent for them.
		if (raceEvent is ExpiredRaceEvent == false)
		{
			if (CurrentRaceEventChanged != null)
			{
			    CurrentRaceEventChanged(raceEvent);
			    SessionManager.RaceEventChanged();
			}
		}
	}

	
	public static void ForceNextUpdate()
	{
		IsNextUpdateForced = true;
	}

	/// <summary>
	/// Coroutine that refreshes event data. result becomes Cached when the call is skipped and Ok
	/// after a successful parse. When the network check fails, only a log call is made and result
	/// is not set here.
	/// </summary>
	public static IEnumerator QueryRaceEvents(QueryEventResult result, bool includeDebugEvents)
	{ 
		// A second concurrent call does not wait for the first one; it reports Cached at once.
		if (Querying)
		{
            Info("QueryRaceEvents bailing due to a query being in progress");
			result.Set(eQueryEventResult.Cached);
			yield break;
		}

		int unreliableNow = ServerClock.ServerUnixTime;

		// The throttle applies unless a forced update was requested.
		if (IsNextUpdateForced == false && (unreliableNow - LastRequestTime) < MinRequerySeconds)
		{
		    Info("QueryRaceEvents() bailing due to being {0}s after last request, but need to be at least: {1}s.", 
                (unreliableNow - LastRequestTime),
                MinRequerySeconds);
			result.Set(eQueryEventResult.Cached);
			yield break;
		}

		Querying = true;

	    // The guard clears Querying when the block ends, on both the connected and the
	    // not-connected path.
	    using (new GenericGuard(() => Querying = false))
	    {
	        if (NetworkManager.IsNrtConnected())
	        {
	            var delay = 1.0f;
	            var retries = 0;
	            var success = false;

	            // Loops until a response without errors arrives, with no attempt limit, so a
	            // caller yielding on this coroutine waits through every retry.
	            while (!success)
	            {
	                var timer = Stopwatch.StartNew();
	                LogEventResponse response = null;
	                var eventKey = "QueryRaceEvents_v0900";

	                // Debug-event queries use their own, separate response timeout;
	                // includeDebugEvents is sent as 0 or 1.
	                yield return new LogEventRequest()
	                    .SetEventKey("QueryRaceEvents_v0900")
	                    .SetEventAttribute("getDebugEvents", Convert.ToInt32(includeDebugEvents))
	                    .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Events_Query)
	                    .SetMaxResponseTimeInSeconds(includeDebugEvents == false ? ServerResponseTimeouts.Events_Query : ServerResponseTimeouts.Events_QueryDebug)
	                    .AwaitResponse(Topic.RaceEvent, r =>
	                    {
	                        response = r;
	                        success = !response.HasErrors;
	                        var elapsedSeconds = timer.Elapsed.TotalSeconds;
	                    });

	                if (success)
	                {
	                    // Only a successful response restarts the one-hour window; failed attempts
	                    // leave LastRequestTime as it was.
	                    LastRequestTime = ServerClock.ServerUnixTime;
	                    Info("Event request ok attempt {0}", retries + 1);
	                    // Parsing finishes before result is set to Ok, so a caller that sees Ok
	                    // already has the new lists.
	                    yield return CoroutineHelper.StartCoroutine(OnRetrievedRaceEvents(response));
	                    result.Set(eQueryEventResult.Ok);
	                }
	                else
	                {
	                    Debug.LogWarning(Topic.RaceEvent, "[{0}] request fail attempt {1}. Backing off for {2}s", eventKey, retries + 1, delay);
	                    yield return new WaitForSeconds(delay);

	                    // Only non-timeout failures double the delay, capped at 8 s; timeouts
	                    // retry at the current delay. Trace for error, error, timeout, error: the
	                    // waits are 1, 2, 4 and 4 s, and the next wait would be 8 s.
	                    if (!response.IsTimeout())
	                    {
	                        delay *= 2;
	                        delay = Mathf.Min(delay, 8f);
	                    }

	                    retries++;
	                }
	            }
	        }
	        else
	        {
	            Info("IsNrtConnected() false: {0}", NetworkManager.DebugNrtOnlineStatus());
	        }
	    }
	}

    /// <summary>
    /// Sends the event name, its track and the active car's visible class; with no active car,
    /// class "C" is sent. The callback's ok is true only when the response has no errors and both
    /// SessionManager setters return true.
    /// </summary>
    public static void UpdateServerPlayerDataForRaceEvent(RaceEvent raceEvent, Action<LogEventResponse, bool> callback)
    {
        var activeCar = ProfileManager.PlayerProfile.GetActiveCar();
        string carClass = (activeCar != null) ? CarPerformanceParams.VisibleClass(activeCar.CarInstance) : "C";
        
        new LogEventRequest()
            .SetEventKey("UpdatePlayerDataForRaceEvent_v00_24_00")
            .SetEventAttribute("eventName", raceEvent.EventName)
            .SetEventAttribute("track", SessionManager.Instance.CurrentTrackData(raceEvent).TrackName)
            .SetEventAttribute("carClass", carClass)
            .SetMaxQueueTimeInSeconds(ServerRequestTimeouts.Events_UpdatePlayerData)
            .SetMaxResponseTimeInSeconds(ServerResponseTimeouts.Events_UpdatePlayerData)
            .LogResponse(Topic.RaceEvent, raceEvent.EventName, response =>
                {
                    var ok = true;
                    try
                    {
                        // Set to false before any processing, so an error response or a thrown
                        // exception reaches the callback as a failure. Only the success path below
                        // sets it back to true.
                        ok = false;
                        if (!response.HasErrors)
                        {
                            // update player profile lifetime stats values (completed, etc.)
                            ProfileManager.UpdateLifetimeEventsStats(response.ScriptData);

                            // update player profile session state
                            ProfileManager.UpdateSessionState(response.ScriptData);

                            CurrentEventPrizeManager.Instance.UpdateCurrentEventGoals(response);

                            // set the session's telemetry difficutly from the server response, if necessary
                            var sesCorDiff = SessionManager.Instance.SetSessionSkillFromResponse(response, raceEvent.EventName);
                            // Both setters are always called, even when the first returns false;
                            // ok needs both to succeed.
                            var sesCurStats = SessionManager.Instance.SetCurrentSkillStatsFromResponse(response);

                            if (sesCorDiff && sesCurStats)
                            {
                                ok = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        CrashlyticsExtensions.RecordException(LogTopic, ex, "UpdateServerPlayerDataForRaceEvent() #1");
                    }
                    finally
                    {
                        // Runs in finally, so the callback fires once per response even when
                        // processing throws.
                        if(callback != null)
                        {
                            callback(response, ok);                            
                        }
                    }
                });
    }

	/// <summary>
	/// Coroutine form of the server update that reports through status and finishes when the
	/// callback has run. Ladder events skip the server call and finish at once, leaving status at
	/// its reset failure value.
	/// </summary>
	public static IEnumerator UpdateServerPlayerDataForRaceEvent(GenericStatus status, RaceEventBase raceEvent)
	{
		status.ResetToFail();

		var finished = false;

		if (raceEvent is LadderRaceEvent)
		{
			finished = true;
		}
		else
		{
			UpdateServerPlayerDataForRaceEvent(raceEvent as RaceEvent,
				(response, ok) =>
				{
				    try
				    {
				        if (!response.HasErrors && ok)
				        {
				            status.Set(eGenericStatus.Success);
				        }
				    }
				    catch (Exception ex)
				    {
				        CrashlyticsExtensions.RecordException(LogTopic, ex, "UpdateServerPlayerDataForRaceEvent() #2");
				    }
				    finally
				    {
                        // Set in finally so the wait loop below ends even when reading the
                        // response throws.
                        finished = true;
				    }
				});
		}

		// Polls once per frame until the server callback has run.
		while (!finished)
		{
			yield return null;
		}
	}
		
    /// <summary>
    /// Applies a query response in a fixed order: dealer offers, then a wait for offline
    /// onboarding, then race events, leaderboard data, expired events and finally ladders. An error
    /// response, null ScriptData or missing "eventData" leaves every list unchanged.
    /// </summary>
    static IEnumerator OnRetrievedRaceEvents(LogEventResponse response)
	{
		if (!response.HasErrors)
		{
			if(response.ScriptData == null)
			{
				Error("ScriptData is null??? Full response:\n" + response.JSONString);
			}
			else if (!response.ScriptData.ContainsKey("eventData"))
			{
				Error("The \"eventData\" key was missing from the JSON retrieved from the server! Full response:\n" + response.JSONString);
			}
			else
			{
                // Handle dealer car offerings
                var offerCars = response.ScriptData.GetGSData("offerCars");
                // When "offerCars" is absent, DealershipCalendarEntries keeps its previous value.
                if (offerCars != null)
                {
                    var carOffers = offerCars.ToObject<OfferCars>();
			        DealershipCalendarEntries = carOffers.CalendarEntries;

			        if (DealershipCalendarEntries == null)
			        {
			            Debug.LogError(Topic.CarDealer, "No offer car list returned by the server. There should always be one, even if it's empty!");
			        }
                }
                else
                {
                    Debug.LogError(Topic.CarDealer, "offerCars not present in response");
                }
                
                // Wait for FTUE
			    yield return CoroutineHelper.StartCoroutine(OnboardingLogic.WaitForOfflineFTUE("RaceEventManager.OnRetrievedRaceEvents"));
			    
                var eventData = response.ScriptData.GetGSDataList("eventData");
                RaceEvents = new List<RaceEvent>();

				Info("We got {0} from the server", eventData.Count.Item("event"));

				// extract it from the responses
				RaceEvents = RaceEventParser.ExtractRaceEventData(eventData);

				Info("Successfully parsed {0}", RaceEvents.Count.Item("event"));

				// also parse leaderboard data
				var eventLeaderboardData = (GSData)null;

				if(response.ScriptData.ContainsKey("eventLeaderboardData"))
				{
					eventLeaderboardData = response.ScriptData.GetGSData("eventLeaderboardData");
				}

				// An event gets leaderboard data only when the optional "eventLeaderboardData"
				// object has an entry under its exact name; all other events are left as the
				// parser made them.
				for (int i = RaceEvents.Count - 1; i >= 0; i--)
				{
					if (eventLeaderboardData != null && eventLeaderboardData.ContainsKey(RaceEvents[i].EventName))
					{
						var leaderboardData = eventLeaderboardData.GetGSData(RaceEvents[i].EventName);
						if (leaderboardData != null)
						{
							LeaderboardManager.Instance.ExtractLeaderboardDataForEvent(leaderboardData, RaceEvents[i]);
						}
					}
				}

				// Expired Events (so expired events will be populated for joining Leaderboards)
				if (response.ScriptData.ContainsKey("expiredEventData"))
				{
				    try
				    {
                        // Built in a local list and assigned only after every entry is extracted,
                        // so an exception part-way keeps the previous ExpiredRaceEvents. A missing
                        // key keeps the previous list too.
                        var expiredRaceEvents = new List<ExpiredRaceEvent>();
                        var expiredEventDataJson = response.ScriptData.GetGSDataList("expiredEventData");
                        if (expiredEventDataJson != null)
                        {
                            for (int i = 0; i < expiredEventDataJson.Count; i++)
                            {
                                var expiredRaceEvent = new ExpiredRaceEvent();
                                expiredRaceEvent.Extract(expiredEventDataJson[i]);
                                expiredRaceEvents.Add(expiredRaceEvent);
                            }
                        }
                        ExpiredRaceEvents = expiredRaceEvents;
				    }
				    catch (Exception ex)
				    {
				        CrashlyticsExtensions.RecordException(LogTopic, ex, "{0}:expiredEventData()", "OnRetrievedRaceEvents");
				    }
				}

				// Ladder AI Events
				if (Boot.AILaddersEnabled)
				{
					// Rebuilds the ladder lookup by Id from the bundled assets. An asset with an
					// empty Id or a null race list is logged and skipped. A duplicate Id makes
					// Dictionary.Add throw; the catch logs it, so the first ladder loaded with
					// that Id is kept.
					Ladders.Clear();
					var archivedLadders = Resources.LoadAll<TextAsset>("AILadder/Ladders");
					if (archivedLadders == null || archivedLadders.Length == 0)
					{
						Debug.LogError(Topic.RaceEvent, "AI Ladders are enabled, but no ladders in 'Resources/AILadder/Ladders/'!");
					}
					else
					{
						foreach (var archivedLadder in archivedLadders)
						{
							try
							{
								var ladder = JsonMapper.ToObject<Ladder>(archivedLadder.text);
								if (!string.IsNullOrEmpty(ladder.Id) && ladder.LadderRaces != null)
								{
									ladder.Validate();
									Ladders.Add(ladder.Id, ladder);
								}
								else
								{
									Debug.LogError("Ladder asset: [{0}] has either an empty Id or null race list", archivedLadder.name);
								}
							}
							catch (Exception e)
							{
								Debug.LogError("Issue with TextAsset for Ladder {0}! Full error: {1}", archivedLadder.name, e.Message);
							}
						}
					}

					// Ladder events are cleared in place before the reload; if no event assets
					// exist, the list stays empty.
					LadderRaceEvents.Clear();
					var ladderEvents = Resources.LoadAll<TextAsset>("AILadder/Events");
					if (ladderEvents == null || ladderEvents.Length == 0)
					{
						Debug.LogError(Topic.RaceEvent, "AI Ladders are enabled, but no event data in 'Resources/AILadder/Events/'!");
					}
					else
					{
						foreach (var ladderEvent in ladderEvents)
						{
							try
							{
								var ladderRaceEvent = JsonMapper.ToObject<LadderRaceEvent>(ladderEvent.text);

								// We always want ladders to be active except for when the ladder is closed, which should only be when they ladder is complete
								ladderRaceEvent.Schedule = new EventSchedule();
								// A single time frame from 0 to int.MaxValue spans every Unix time
								// an int can hold.
								ladderRaceEvent.Schedule.SpecificDates.Add(new TimeFrame { Start = 0, End = int.MaxValue });
								ladderRaceEvent.SessionDurationSeconds = 0;

								// Needs the Ladders dictionary filled above. An unknown LadderId
								// throws KeyNotFoundException, which the catch logs, and that
								// event is dropped.
								ladderRaceEvent.Ladder = Ladders[ladderRaceEvent.LadderId];

								// The first Class restriction's Condition1 must match an
								// eDisplayedClass name exactly; Enum.Parse throws otherwise, and
								// the catch drops the event.
								foreach (RaceEvent.Restriction restriction in ladderRaceEvent.Restrictions)
								{
									if (restriction.Type == RaceEvent.Restriction.eType.Class)
									{
										eDisplayedClass restrictionClass = (eDisplayedClass) Enum.Parse(typeof (eDisplayedClass), restriction.Condition1);
										ladderRaceEvent.DisplayedClass = restrictionClass;
										break;
									}
								}

								LadderRaceEvents.Add(ladderRaceEvent);
							}
							catch (Exception e)
							{
								Debug.LogError("Issue with TextAsset {0}! Full error: {1}", ladderEvent.name, e.Message);
							}
						}

						// Sorts ladder events by class in descending order, with "S" mapped to "0"
						// so it compares below every letter. For example, classes A, S, C and B
						// end up as C, B, A, S. Pairs missing restrictions compare as equal, and
						// List.Sort is unstable, so their relative order is not kept.
						LadderRaceEvents.Sort(delegate(LadderRaceEvent e1, LadderRaceEvent e2)
						{
							if (e1.Restrictions == null || e2.Restrictions == null)
							{
								return 0;
							}

							var restriction1 = e1.Restrictions.Find(x => x.Type == RaceEvent.Restriction.eType.Class);
							var restriction2 = e2.Restrictions.Find(x => x.Type == RaceEvent.Restriction.eType.Class);

							if (restriction1 == null)
							{
								Debug.LogError(Topic.AILadder, "Ladder Event '{0}' has no class restrictions; I can't sort this shit!", e1.EventName);
								return 0;
							}

							if (restriction2 == null)
							{
								Debug.LogError(Topic.AILadder, "Ladder Event '{0}' has no class restrictions; I can't sort this shit!", e2.EventName);
								return 0;
							}

							var e1Class = restriction1.Condition1.ToUpperInvariant();
							var e2Class = restriction2.Condition1.ToUpperInvariant();

							if (e1Class == "S")
							{
								e1Class = "0";
							}

							if (e2Class == "S")
							{
								e2Class = "0";
							}

							return string.Compare(e2Class, e1Class, StringComparison.InvariantCulture);
						});
					}
				}
			}           
		}
	}

	/// <summary>
	/// Builds a goal object for each recognised goal type, skipping names that fail to parse and
	/// Participation goals, then formats the completed and total counts. For example, WinRaces
	/// (complete), EarnCash (incomplete) and Participation give 1 of 2. A null event yields "-".
	/// </summary>
	public static string CalculateGoalsCompleted(RaceEvent raceEvent)
	{
		// Null checking
		if (raceEvent == null)
		{
			Debug.LogError(Topic.RaceEvent, "ARG; CalculateGoalsCompleted can't show completed goals because raceEvent is null!");

			return "-";
		}

		var goalsList = new List<IGoal>();

		//ACHIEVEMENT TYPES
		foreach (var goal in raceEvent.EventGoals)
		{
			eRaceEventGoalType eventGoalType;
			if (!EnumUtils.TryParse(goal.Goal, out eventGoalType))
			{
				continue;
			}

			switch (eventGoalType)
			{
				case eRaceEventGoalType.WinRaces: goalsList.Add(new GoalWonRaces(raceEvent, goal)); break;
				case eRaceEventGoalType.EarnCash: goalsList.Add(new GoalEarnCash(raceEvent, goal)); break;
				case eRaceEventGoalType.TimeUnder: goalsList.Add(new GoalTimeUnder(raceEvent, goal)); break;
				case eRaceEventGoalType.AchieveLapTime: goalsList.Add(new GoalAchieveLapTime(raceEvent, goal)); break;
				case eRaceEventGoalType.Participation:
					break;
				case eRaceEventGoalType.UseCarRarity: goalsList.Add(new GoalUseCarRarity(raceEvent, goal)); break;
				case eRaceEventGoalType.GetPerfectCorners: goalsList.Add(new GoalGetPerfectCorners(raceEvent, goal)); break;
				case eRaceEventGoalType.WinRacesWithUpgradeStage: goalsList.Add(new GoalWinRacesWithUpgradeStage(raceEvent, goal)); break;
				case eRaceEventGoalType.RaceXTimesWithCarClass: goalsList.Add(new GoalRaceXTimesWithCarClass(raceEvent, goal)); break;
				case eRaceEventGoalType.CloseRace: goalsList.Add(new GoalCloseRace(raceEvent, goal)); break;
			}
		}

		var goalsCount = goalsList.Count;

		var goalsCompleteList = goalsList.FindAll(g => g.IsComplete);

		var goalsCompleteCount = Math.Min(goalsCompleteList.Count, goalsCount);

		return Language.Format("TEXT_HUB_SCREEN_GOALS_COUNT", goalsCompleteCount, goalsCount);
	}

    /// <summary>
    /// The new event becomes current before the server answers, so code reading CurrentRaceEvent
    /// during the request already sees it. Ladder events skip the server and succeed at once.
    /// </summary>
    public static void EnterEvent(RaceEventBase newEvent, Action onSuccess, Action onFailure)
    {
        // Read through the RaceEvent cast, so when the previous current event was a ladder or
        // expired event, the revert on failure sets the current event to null.
        var lastRaceEvent = CurrentRaceEvent;
        
        if(newEvent is LadderRaceEvent)
        {
            // don't update server on entering ninja events
            SetCurrentRaceEvent(newEvent);
            
            if (onSuccess != null)
            {
                onSuccess();
            }
        }
        else
        {
            SetCurrentRaceEvent(newEvent);
            
            UpdateServerPlayerDataForRaceEvent(newEvent as RaceEvent,
                (response, ok) => 
                {
                    try
                    {
                        if (!response.HasErrors && ok)
                        {
                            // Replaces the event's restriction strings with a fresh copy;
                            // IsEligibleForEvent later reads them to list allowed car models.
                            if (response.ScriptData.ContainsKey("RestrictionsInfoStrings"))
                            {
                                var strings = response.ScriptData.GetStringList("RestrictionsInfoStrings");
                                CurrentRaceEvent.RestrictionsInfoStrings = new List<string>();
                                for (int i = 0; i < strings.Count; ++i)
                                {
                                    CurrentRaceEvent.RestrictionsInfoStrings.Add(strings[i]);
                                }
                            }

                            if (onSuccess != null)
                            {
                                onSuccess();
                            }
                        }
                        else
                        {
                            // An error response, or ok being false, restores the previous
                            // selection before onFailure runs.
                            SetCurrentRaceEvent(lastRaceEvent);
                            
                            if (onFailure != null)
                            {
                                onFailure();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        CrashlyticsExtensions.RecordException(LogTopic, ex, "EnterEvent()");
                        if (onFailure != null)
                        {
                            onFailure();
                        }
                    }
                });
        }
    }

	/// <summary>
	/// Pre-race gate that returns true only when racing may start. Failed connectivity, time or car
	/// checks return false silently. A failed eligibility check shows a dialog listing the reasons.
	/// A ladder class mismatch shows its own dialog, and a car that needs or is under service opens
	/// the servicing screen.
	/// </summary>
	public static bool IsEligibleForEvent()
	{
		// We can't proceed unless we have a valid profile!
		var profile = ProfileManager.PlayerProfile;
		var car = profile.GetActiveCar();
		var currentEvent = CurrentRaceEventBase;

		var raceEvent = CurrentRaceEvent;
		var ladderEvent = CurrentLadderRaceEvent;

		// None of these checks shows any message; they only block the race.
		if (!NetworkManager.IsNrtConnected() ||
			Application.internetReachability == NetworkReachability.NotReachable ||
			(raceEvent != null && raceEvent.IsActive() == false) ||
			!ServerClock.ServerTimeValid || 
			car == null || 
			CarLoader.GetCarLoading(CarLoader.eSlot.Player))
		{
			return false;
		}

        var eligibility = currentEvent.GetPlayerEligibilityInActiveCar();

        // Eligibility requires every bit of the Eligible value to be present in the result.
        if ((eligibility & eEligibilityFlags.Eligible) != eEligibilityFlags.Eligible)
		{
			var message = Language.Get("TEXT_HUB_SCREEN_DIALOG_INELIGIBLE_CAR_BODY");
			var reasons = string.Empty;
			var flags = Enum.GetValues(typeof(eEligibilityFlags));

			// Each defined flag whose bits are all set adds one line to reasons. A set flag with
			// no case below adds only the newline.
			foreach (eEligibilityFlags flag in flags)
			{
				if ((eligibility & flag) == flag)
				{
					switch (flag)
					{
						case eEligibilityFlags.WrongCarModel:
							var carModelNames = string.Empty;
							for (int i = 0; i < currentEvent.RestrictionsInfoStrings.Count; ++i)
							{
								// Each entry has the form "modelKey[,typeKey]". For example, "M,T"
								// becomes the localized T, a space, then the localized M. Entries
								// are joined with ", ".
								var stringBreakdown = currentEvent.RestrictionsInfoStrings[i].Split(",");
								if (stringBreakdown.Length == 0)
								{
									Error("RestrictionsInfoStrings doesn't contain any strings");
									continue;
								}
								else
								{
									var carModelName = stringBreakdown[0];
									var carTypeKey = stringBreakdown.Length > 1 ? stringBreakdown[1] : null;
									var carTypeText = carTypeKey == null ? string.Empty : string.Format("{0} ", Language.Get(carTypeKey));
									var carText = carTypeText + Language.Get(carModelName);

									carModelNames += carText;
									if (i != currentEvent.RestrictionsInfoStrings.Count - 1)
									{
										carModelNames += ", ";
									}
								}
							}

							// The singular text is used when there is at most one entry and the
							// plural text otherwise.
							reasons += currentEvent.RestrictionsInfoStrings.Count <= 1 ? Language.Format("TEXT_HUB_SCREEN_DIALOG_INELIGIBLE_REASON_CARMODEL", carModelNames) : Language.Format("TEXT_HUB_SCREEN_DIALOG_INELIGIBLE_REASON_CARMODELS", carModelNames);
							break;
						case eEligibilityFlags.WrongRarity:
							var raritiesRestricted = currentEvent.Restrictions.FindAll(x => x.Type == RaceEvent.Restriction.eType.Rarity);
							var rarityString = string.Empty;
							for (int i = 0; i < raritiesRestricted.Count; ++i)
							{
								// Builds the key from the upper-cased condition; for example,
								// "rare" becomes TEXT_RARITY_RARE.
								rarityString += Language.Get(string.Format("TEXT_RARITY_{0}", raritiesRestricted[i].Condition1.ToUpper()));
								if (i != raritiesRestricted.Count - 1)
								{
									rarityString += ", ";
								}
							}
							reasons += raritiesRestricted.Count <= 1 ? 
										Language.Format("TEXT_HUB_SCREEN_DIALOG_INELIGIBLE_REASON_RARITY", rarityString) :
										Language.Format("TEXT_HUB_SCREEN_DIALOG_INELIGIBLE_REASON_RARITIES", rarityString);
							break;
						case eEligibilityFlags.WrongClass:
							var classesRestricted = currentEvent.Restrictions.FindAll(x => x.Type == RaceEvent.Restriction.eType.Class);
							// One class and two classes use their own texts. Any other count,
							// including zero, uses the joined list form.
							if (classesRestricted.Count == 1)
							{
								reasons += Language.Format("TEXT_HUB_SCREEN_DIALOG_INELIGIBLE_REASON_CLASS", classesRestricted[0].Condition1);
							}
							else if (classesRestricted.Count == 2)
							{
								reasons += Language.Format("TEXT_HUB_SCREEN_DIALOG_INELIGIBLE_REASON_TWO_CLASSES", classesRestricted[0].Condition1, classesRestricted[1].Condition1);
							}
							else
							{
								var classString = string.Empty;
								for (int i = 0; i < classesRestricted.Count; ++i)
								{
									classString += classesRestricted[i].Condition1;
									if (i != classesRestricted.Count - 1)
									{
										classString += ", ";
									}
								}
								reasons += Language.Format("TEXT_HUB_SCREEN_DIALOG_INELIGIBLE_REASON_CLASSES", classString);
							}
							break;
						case eEligibilityFlags.WrongUpgradeStage:
							var upgradeStageRestricted = currentEvent.Restrictions.FindAll(x => x.Type == RaceEvent.Restriction.eType.UpgradeStage);
							var stageString = string.Empty;
							for (int i = 0; i < upgradeStageRestricted.Count; ++i)
							{
								// Builds the key from the upper-cased condition; for example,
								// "stage1" becomes TEXT_STAGE1.
								stageString += Language.Get(string.Format("TEXT_{0}", upgradeStageRestricted[i].Condition1.ToUpper()));
								if (i != upgradeStageRestricted.Count - 1)
								{
									stageString += ", ";
								}
							}
							reasons += upgradeStageRestricted.Count <= 1 ?
										Language.Format("TEXT_HUB_SCREEN_DIALOG_INELIGIBLE_REASON_UPGRADE_STAGE", stageString) :
										Language.Format("TEXT_HUB_SCREEN_DIALOG_INELIGIBLE_REASON_UPGRADE_STAGES", stageString);
							break;
						case eEligibilityFlags.WrongManufacturer:
							var manufacturerRestricted = currentEvent.Restrictions.FindAll(x => x.Type == RaceEvent.Restriction.eType.Manufacturer);
							var manufacturerString = string.Empty;
							for (int i = 0; i < manufacturerRestricted.Count; ++i)
							{
								// Manufacturer names are shown as given, without localization.
								manufacturerString += manufacturerRestricted[i].Condition1;
								if (i != manufacturerRestricted.Count - 1)
								{
									manufacturerString += ", ";
								}
							}
							reasons += manufacturerRestricted.Count <= 1 ?
										Language.Format("TEXT_HUB_SCREEN_DIALOG_INELIGIBLE_REASON_MANUFACTURER", manufacturerString) :
										Language.Format("TEXT_HUB_SCREEN_DIALOG_INELIGIBLE_REASON_MANUFACTURERS", manufacturerString);
							break;
					}
					reasons += "\n";
				}
			}

			var data = new DialogBoxSettings();
			data.DisableAutoTranslate = true;
			data.Title = Language.Get("TEXT_HUB_SCREEN_DIALOG_INELIGIBLE_TITLE");
			data.Text = string.Format("{0}\n{1}", message, reasons);
			data.OptionToTriggerOnBackButton = 0;
			data.PrefabName = "DialogBox_Blank";
			data.UntranslatedAnalyticsText = "TEXT_HUB_SCREEN_DIALOG_INELIGIBLE_CAR_BODY";

			if ((eligibility & eEligibilityFlags.Eligible) != eEligibilityFlags.WrongLevel)
			{
				data.AddButton("TEXT_OK", () => AudioManager.PlaySfx(SFX.UI.Select));
				// Second button that opens the car list filtered to cars for this event, so the
				// player can switch cars.
				data.AddButton("TEXT_HUB_SCREEN_MENU_CARS", () => 
				{
					AudioManager.PlaySfx(SFX.UI.Select);
					var myCarsScreen = ScreenManager.NewScreen<MyCarsScreen>();
					myCarsScreen.InitialFilter = MyCarsScreen.FilterType.Event;
				});
			}
			else
			{
				data.AddButton(Language.Get("TEXT_OK"), () => AudioManager.PlaySfx(SFX.UI.Select));
			}

			// The dialog is only shown; this method returns false at once and does not wait for
			// the player's choice.
			UIScreen.ShowDialogBox(data);
			return false;
		}
		else
		{
			if (ladderEvent != null)
			{
				if (!NetworkManager.IsNrtConnected() ||
					Application.internetReachability == NetworkReachability.NotReachable ||
					!ServerClock.ServerTimeValid ||
					car == null)
				{
					return false;
				}

				// There could have been a car change, before we had a chance to update our ladder event,
				//  in which case the display class could be off
				var restrictionClass = ladderEvent.GetRestrictionClass();
				var carClass = CarPerformanceParams.VisibleClass(car.CarInstance);

				// Rechecks the class against the car the player has now, since the ladder event's
				// stored class may predate a car change.
				if (carClass != restrictionClass)
				{
					var reason = Language.Format("TEXT_HUB_SCREEN_DIALOG_INELIGIBLE_REASON_CLASS", restrictionClass);
					var message = Language.Get("TEXT_HUB_SCREEN_DIALOG_INELIGIBLE_CAR_BODY");

					var data = new DialogBoxSettings();
					data.DisableAutoTranslate = true;
					data.Title = Language.Get("TEXT_HUB_SCREEN_DIALOG_INELIGIBLE_TITLE");
					data.Text = string.Format("{0}\n{1}", message, reason);
					data.OptionToTriggerOnBackButton = 0;
					data.PrefabName = "DialogBox_Blank";
					data.UntranslatedAnalyticsText = "TEXT_HUB_SCREEN_DIALOG_INELIGIBLE_TITLE";

					data.AddButton(Language.Get("TEXT_OK"), () => AudioManager.PlaySfx(SFX.UI.Select));

					UIScreen.ShowDialogBox(data);
					return false;
				}
			}

			if (raceEvent != null && raceEvent.IsActive() == false)
			{
				return false;
			}

			// check chopped status
			var raceLaps = SessionManager.Instance.CurrentTrackData(CurrentRaceEventBase).Laps;

			if (profile.GetActiveCar() != null)
			{
				// NeedsService and IsBeingServiced both open the servicing screen in pre-race mode
				// and return false; any other status lets the race go ahead.
				if (profile.GetActiveCar().CanRace(raceLaps) == Car.ServicingStatus.NeedsService)
				{
					Warn("We canny race, cap'n; she's breakin' up! Only got {0} of durability remaining and we need {1}!", profile.GetActiveCar().CarInstance.Status.Durability.Item("lap"), 2);

					var servicingScreen = ScreenManager.NewScreen<ServicingScreen>();
					servicingScreen.ScreenMode = ServicingScreen.eScreenMode.PreRace;
					return false;
				}
				else if (profile.GetActiveCar().CanRace(raceLaps) == Car.ServicingStatus.IsBeingServiced)
				{
					// Remaining service time is the completion Unix timestamp, converted to a
					// time, minus the current server time; it is used only in the warning.
					var timeTillDone = (profile.GetActiveCar().CarInstance.Timers.ServiceCompletionTime.FromUnixTimestamp() - ServerClock.ServerTime);

					Warn("We can't race a car that's being serviced, yo! Servicing will finish in {0} but you can buy some Monster for the engineers so they do it way faster.", timeTillDone.ToString());

					var servicingScreen = ScreenManager.NewScreen<ServicingScreen>();
					servicingScreen.ScreenMode = ServicingScreen.eScreenMode.PreRace;
					return false;
				}
				else
				{
					return true;
				}

			}
			else
			{
				return false;
			}
		}
	}

	private static void Info(string format, params object[] args)
	{
	}

	/// <summary>
	/// Warn and Error log under LogTopic, so their messages are grouped with this class's other
	/// race-event logs.
	/// </summary>
	private static void Warn(string format, params object[] args)
	{
		Debug.LogWarning(LogTopic, format, args);
	}

	private static void Error(string format, params object[] args)
	{
		Debug.LogError(LogTopic, format, args);
	}
}
