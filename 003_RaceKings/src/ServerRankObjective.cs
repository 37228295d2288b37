/*
 * Holds one rank objective's fields as deserialized from server data.
 */
using GameSparks.Core;

public class ServerRankObjective
{
	public string Goal;
	public int Count;
	public string GoalTarget;
	public string GoalTarget2;
}
