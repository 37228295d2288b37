/// <summary>
/// Event goal: earn an amount of cash in the event
/// </summary>
public class GoalEarnCash : IGoal
{
	public bool IsComplete { get; private set; }

	public GoalEarnCash(RaceEvent raceEvent, PrizeBand goal)
	{
		EventGoalProgressData progress;
		ProfileManager.PlayerProfile.EventGoalProgressData.TryGetValue(raceEvent.EventName, out progress);

		long target;
		long.TryParse(goal.GoalTarget, out target);
		IsComplete = progress != null && progress.earnedCash >= target;
	}
}
