using System.Collections.Generic;

/// <summary>
/// Event goal: take a number of corners perfectly in one race (0: all of them)
/// </summary>
public class GoalGetPerfectCorners : IGoal
{
	public bool IsComplete { get; private set; }

	public GoalGetPerfectCorners(RaceEvent raceEvent, PrizeBand goal)
	{
		EventGoalProgressData progress;
		ProfileManager.PlayerProfile.EventGoalProgressData.TryGetValue(raceEvent.EventName, out progress);

		int count;
		int.TryParse(goal.GoalTarget, out count);
		IsComplete = false;
		if (progress != null && progress.tracks != null)
		{
			foreach (KeyValuePair<string, EventGoalProgressPerTrack> track in progress.tracks)
			{
				int needed = count > 0 ? count : track.Value.totalCorners;
				if ((goal.TrackName == null || goal.TrackName == track.Key) && track.Value.bestPerfectCorners > 0 && track.Value.bestPerfectCorners >= needed)
				{
					IsComplete = true;
				}
			}
		}
	}
}
