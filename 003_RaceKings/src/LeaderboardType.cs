/// <summary>
/// Tells a global leaderboard apart from a league leaderboard.
/// </summary>
public enum LeaderboardType
{
	Global,
	League,
}
