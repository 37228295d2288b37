/// <summary>
/// Event goal: finish a number of races on a track within a time of the opponent
/// </summary>
public class GoalCloseRace : IGoal
{
	public bool IsComplete { get; private set; }

	public GoalCloseRace(RaceEvent raceEvent, PrizeBand goal)
	{
		IsComplete = GoalTimeUnder.IsCountReached(raceEvent, goal, (track, time) => track.GetCountForCloseRace(time));
	}
}
