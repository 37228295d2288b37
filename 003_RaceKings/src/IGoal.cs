/// <summary>
/// A race event goal (PrizeBand.Goal) measured against the player's progress in that event
/// </summary>
public interface IGoal
{
	bool IsComplete { get; }
}
