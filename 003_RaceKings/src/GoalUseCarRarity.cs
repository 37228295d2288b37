/// <summary>
/// Event goal: race in a car of a rarity
/// </summary>
public class GoalUseCarRarity : IGoal
{
	public bool IsComplete { get; private set; }

	public GoalUseCarRarity(RaceEvent raceEvent, PrizeBand goal)
	{
		EventGoalProgressData progress;
		ProfileManager.PlayerProfile.EventGoalProgressData.TryGetValue(raceEvent.EventName, out progress);

		int races = 0;
		if (progress != null && progress.racesWithRarity != null)
		{
			progress.racesWithRarity.TryGetValue(goal.GoalTarget, out races);
		}
		IsComplete = races > 0;
	}
}
