/// <summary>
/// Event goal: race a number of times with a car of a class
/// </summary>
public class GoalRaceXTimesWithCarClass : IGoal
{
	public bool IsComplete { get; private set; }

	public GoalRaceXTimesWithCarClass(RaceEvent raceEvent, PrizeBand goal)
	{
		EventGoalProgressData progress;
		ProfileManager.PlayerProfile.EventGoalProgressData.TryGetValue(raceEvent.EventName, out progress);

		int target;
		int.TryParse(goal.GoalTarget, out target);
		int races = 0;
		if (progress != null && progress.racesWithCarClass != null)
		{
			progress.racesWithCarClass.TryGetValue(goal.GoalTarget2, out races);
		}
		IsComplete = races >= target;
	}
}
