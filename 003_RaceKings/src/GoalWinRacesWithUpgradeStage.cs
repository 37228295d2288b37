/// <summary>
/// Event goal: win a number of races with a car at an upgrade stage
/// </summary>
public class GoalWinRacesWithUpgradeStage : IGoal
{
	public bool IsComplete { get; private set; }

	public GoalWinRacesWithUpgradeStage(RaceEvent raceEvent, PrizeBand goal)
	{
		IsComplete = GoalRaceXTimesWithCarClass.IsCountReached(raceEvent, goal, progress => progress.wonRacesWithUpgradeStage);
	}
}
