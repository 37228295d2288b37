/*
 * Works out session boundaries and the current track for timed race events from server time.
 * SessionEndTime counts back from the event's end date in whole session lengths to find the next
 * boundary, and CurrentSessionID uses that timestamp as the session id. NumSessionsRemaining
 * counts whole sessions left, and CurrentTrackData picks a track by the event's exact runtime
 * type: it rotates through a RaceEvent's track list by sessions remaining, or reads a ladder's
 * next race.
 */
using UnityEngine;
using System;

public static class SessionHelpers
{
	static RaceEventTrackData LadderTrackData = null;

	// Returns the unix timestamp of the next session boundary from the server time
	public static int SessionEndTime(RaceEventBase raceEventBase)
	{
		int currentTime = ServerClock.ServerUnixTime;

		if( currentTime >= raceEventBase.EndDate ) {
			return raceEventBase.EndDate;
		}

		// Example: EndDate 10000, now 3500, duration 1000 gives 6500 remaining, 6 whole sessions,
		// 6000 subtracted, boundary 4000; if now is exactly 4000 the result is 4000 itself.
		int timeRemaining = raceEventBase.EndDate - currentTime;

		int sessionsRemaining;
		int timeRemainingAfterSessionDurationsSubtracted;
		int sessionTime;
		if( raceEventBase.SessionDurationSeconds > 0 ) {
			sessionsRemaining = timeRemaining / raceEventBase.SessionDurationSeconds;

			timeRemainingAfterSessionDurationsSubtracted = sessionsRemaining * raceEventBase.SessionDurationSeconds;

			sessionTime = raceEventBase.EndDate - timeRemainingAfterSessionDurationsSubtracted;

			return sessionTime;
		}

		// Without a positive session length the whole event counts as one session ending at
		// EndDate.
		int syntheticSessionTime = raceEventBase.EndDate;

		if( syntheticSessionTime <= 0 ) {
			Debug.LogError(Topic.SinglePlayerWorld, "Calculated SessionEndTime is bad: {0}", syntheticSessionTime);
		}

		return syntheticSessionTime;
	}

	public static int CurrentSessionID( RaceEventBase raceEventBase )
	{
		// -1 marks a missing event; otherwise the id stays the same until the next boundary
		// passes.
		if( raceEventBase == null ) {
			return -1;
		}

		return SessionEndTime( raceEventBase );
	}

	public static int NumSessionsRemaining( RaceEventBase raceEventBase )
	{
		return NumSessionsRemaining( raceEventBase, ServerClock.ServerUnixTime );
	}

	public static int NumSessionsRemaining( RaceEventBase raceEventBase, int time )
	{
		if( raceEventBase == null || time < 0 ) {
			return -1;
		}

		// Counts in whole minutes, so durations under 60 seconds give zero and return -1; example:
		// 6500 s left is 108 minutes, 1000 s sessions are 16 minutes, 108 / 16 = 6.
		int numMinutesRemaining = (raceEventBase.EndDate - time) / 60;

		int numMinsPerSessions = (raceEventBase.SessionDurationSeconds / 60);

		if( numMinsPerSessions <= 0 ) {
			return -1;
		}

		return Mathf.FloorToInt( (numMinutesRemaining) / numMinsPerSessions );
	}

	public static RaceEventTrackData CurrentTrackData( RaceEventBase raceEventBase, int time )
	{
		RaceEventTrackData trackData = null;

		if( raceEventBase == null ) {
			Debug.LogError( Topic.SinglePlayerWorld, "raceEventBase is null?!" );
		} else {;
			Type type = raceEventBase.GetType();

			// Exact type comparison, so a subclass of either event type reaches the error branch.
			if( type == typeof(RaceEvent) ) {
				trackData = CurrentTrackData( raceEventBase as RaceEvent, time );
			} else if( type == typeof(LadderRaceEvent) ) {
				trackData = CurrentTrackData( raceEventBase as LadderRaceEvent );
			} else {
				Debug.LogError( Topic.SinglePlayerWorld, "Don't understand how to get the track for a raceEvent of type: {0}", type );
			}
		}

		// Callers get an empty track data rather than null on any failure.
		if( trackData == null ) {
			trackData = new RaceEventTrackData();
		}

		return trackData;
	
	}

	private static RaceEventTrackData CurrentTrackData( RaceEvent raceEvent, int time )
	{
		if( raceEvent.TrackData.Count == 0 ) {
			Debug.LogError( Topic.SinglePlayerWorld, "WAT?! TrackData.Count == 0 for raceEvent: {0}", raceEvent == null ? "(null)" : raceEvent.EventName);
			return null;
		}

		int numSessionsRemaining = NumSessionsRemaining( raceEvent, time );

		if( numSessionsRemaining < 0 ) {
			return null;
		}

		// Each session that passes moves one slot forward through the list, cyclically, and the
		// final session (0 remaining) uses the last entry; with 3 tracks, 6, 5 and 4 remaining
		// pick indices 2, 0 and 1.
		int trackDataIndex = numSessionsRemaining % raceEvent.TrackData.Count;

		return raceEvent.TrackData[raceEvent.TrackData.Count - 1 - trackDataIndex];
	}

	private static RaceEventTrackData CurrentTrackData( LadderRaceEvent ladderEvent)
	{
		if( ladderEvent.Ladder == null || ladderEvent.Ladder.LadderRaces == null || ladderEvent.Ladder.LadderRaces.Count == 0 ) {
			Debug.LogError( Topic.SinglePlayerWorld, "No races in the ladder [{0}], wtf?", ladderEvent );
			return new RaceEventTrackData();
		}

		LadderRace ladderRace = ladderEvent.GetNextOrFinalLadderRace();

		if( ladderRace == null ) {
			Debug.LogError( Topic.SinglePlayerWorld, "No next ladder race [{0}], wtf?", ladderEvent );
			return new RaceEventTrackData();
		}
		
		// Gets re-used, but that's OK
		if( LadderTrackData == null ) {
			LadderTrackData = new RaceEventTrackData();
		}

		LadderTrackData.TrackName = ladderRace.TrackName;
		LadderTrackData.Laps = ladderRace.NumLaps;

		return LadderTrackData;
	}

}
