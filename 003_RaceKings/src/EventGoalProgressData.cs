using System.Collections.Generic;

/// <summary>
/// The player's progress towards one race event's goals, as the server keeps it (field names are the server's)
/// </summary>
public class EventGoalProgressData
{
	public int wonRaces;
	public long earnedCash;
	public Dictionary<string, EventGoalProgressPerTrack> tracks = new Dictionary<string, EventGoalProgressPerTrack>();
	public Dictionary<string, int> racesWithRarity = new Dictionary<string, int>();
	public Dictionary<string, int> wonRacesWithUpgradeStage = new Dictionary<string, int>();
	public Dictionary<string, int> racesWithCarClass = new Dictionary<string, int>();

	public EventGoalProgressPerTrack GetTrack(string trackName)
	{
		EventGoalProgressPerTrack track = null;
		if (trackName != null && tracks != null)
		{
			tracks.TryGetValue(trackName, out track);
		}
		return track;
	}

	/// <summary>
	/// Keeps the fastest lap time of each track from this data and the previous data
	/// </summary>
	public void CompareAndSetFastestLapTime(EventGoalProgressData previous)
	{
		if (previous == null || previous.tracks == null)
		{
			return;
		}

		foreach (KeyValuePair<string, EventGoalProgressPerTrack> entry in previous.tracks)
		{
			if (entry.Value == null || entry.Value.bestLapTime <= 0.0f)
			{
				continue;
			}

			EventGoalProgressPerTrack track = GetTrack(entry.Key);
			if (track == null)
			{
				track = new EventGoalProgressPerTrack();
				tracks[entry.Key] = track;
			}

			if (track.bestLapTime <= 0.0f || entry.Value.bestLapTime < track.bestLapTime)
			{
				track.bestLapTime = entry.Value.bestLapTime;
			}
		}
	}
}
