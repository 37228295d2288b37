/// <summary>
/// Event goal: finish a number of races on a track under a time
/// </summary>
public class GoalTimeUnder : IGoal
{
	public bool IsComplete { get; private set; }

	public GoalTimeUnder(RaceEvent raceEvent, PrizeBand goal)
	{
		IsComplete = IsCountReached(raceEvent, goal, (track, time) => track.GetCountForTimeUnder(time));
	}

	internal static bool IsCountReached(RaceEvent raceEvent, PrizeBand goal, System.Func<EventGoalProgressPerTrack, float, int> countFor)
	{
		EventGoalProgressData progress;
		ProfileManager.PlayerProfile.EventGoalProgressData.TryGetValue(raceEvent.EventName, out progress);

		float time;
		int count;
		float.TryParse(goal.GoalTarget, out time);
		int.TryParse(goal.GoalTarget2, out count);
		EventGoalProgressPerTrack track = progress == null ? null : progress.GetTrack(goal.TrackName);
		return track != null && countFor(track, time) >= count;
	}
}
