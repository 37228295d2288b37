using System.Collections.Generic;

/// <summary>
/// Event goal: race a number of times with a car of a class
/// </summary>
public class GoalRaceXTimesWithCarClass : IGoal
{
	public bool IsComplete { get; private set; }

	public GoalRaceXTimesWithCarClass(RaceEvent raceEvent, PrizeBand goal)
	{
		IsComplete = IsCountReached(raceEvent, goal, progress => progress.racesWithCarClass);
	}

	internal static bool IsCountReached(RaceEvent raceEvent, PrizeBand goal, System.Func<EventGoalProgressData, Dictionary<string, int>> counts)
	{
		EventGoalProgressData progress;
		ProfileManager.PlayerProfile.EventGoalProgressData.TryGetValue(raceEvent.EventName, out progress);

		int target;
		int.TryParse(goal.GoalTarget, out target);
		int count = 0;
		if (progress != null && counts(progress) != null)
		{
			counts(progress).TryGetValue(goal.GoalTarget2, out count);
		}
		return count >= target;
	}
}
