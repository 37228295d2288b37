/// <summary>
/// Event goal: win a number of races in the event
/// </summary>
public class GoalWonRaces : IGoal
{
	public bool IsComplete { get; private set; }

	public GoalWonRaces(RaceEvent raceEvent, PrizeBand goal)
	{
		EventGoalProgressData progress;
		ProfileManager.PlayerProfile.EventGoalProgressData.TryGetValue(raceEvent.EventName, out progress);

		int target;
		int.TryParse(goal.GoalTarget, out target);
		IsComplete = progress != null && progress.wonRaces >= target;
	}
}
