using System.Collections.Generic;

/// <summary>
/// Event goal: drive a lap under a time
/// </summary>
public class GoalAchieveLapTime : IGoal
{
	public bool IsComplete { get; private set; }

	public GoalAchieveLapTime(RaceEvent raceEvent, PrizeBand goal)
	{
		EventGoalProgressData progress;
		ProfileManager.PlayerProfile.EventGoalProgressData.TryGetValue(raceEvent.EventName, out progress);

		float time;
		float.TryParse(goal.GoalTarget, out time);
		IsComplete = false;
		if (progress != null && progress.tracks != null)
		{
			foreach (KeyValuePair<string, EventGoalProgressPerTrack> track in progress.tracks)
			{
				if ((goal.TrackName == null || goal.TrackName == track.Key) && track.Value.bestLapTime > 0.0f && track.Value.bestLapTime <= time)
				{
					IsComplete = true;
				}
			}
		}
	}
}
