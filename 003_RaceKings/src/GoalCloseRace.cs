/// <summary>
/// Event goal: finish a number of races on a track within a time of the opponent
/// </summary>
public class GoalCloseRace : IGoal
{
	public bool IsComplete { get; private set; }

	public GoalCloseRace(RaceEvent raceEvent, PrizeBand goal)
	{
		EventGoalProgressData progress;
		ProfileManager.PlayerProfile.EventGoalProgressData.TryGetValue(raceEvent.EventName, out progress);

		float time;
		int count;
		float.TryParse(goal.GoalTarget, out time);
		int.TryParse(goal.GoalTarget2, out count);
		EventGoalProgressPerTrack track = progress == null ? null : progress.GetTrack(goal.TrackName);
		IsComplete = track != null && track.GetCountForCloseRace(time) >= count;
	}
}
