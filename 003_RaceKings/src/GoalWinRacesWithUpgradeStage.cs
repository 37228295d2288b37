/// <summary>
/// Event goal: win a number of races with a car at an upgrade stage
/// </summary>
public class GoalWinRacesWithUpgradeStage : IGoal
{
	public bool IsComplete { get; private set; }

	public GoalWinRacesWithUpgradeStage(RaceEvent raceEvent, PrizeBand goal)
	{
		EventGoalProgressData progress;
		ProfileManager.PlayerProfile.EventGoalProgressData.TryGetValue(raceEvent.EventName, out progress);

		int target;
		int.TryParse(goal.GoalTarget, out target);
		int wins = 0;
		if (progress != null && progress.wonRacesWithUpgradeStage != null)
		{
			progress.wonRacesWithUpgradeStage.TryGetValue(goal.GoalTarget2, out wins);
		}
		IsComplete = wins >= target;
	}
}
