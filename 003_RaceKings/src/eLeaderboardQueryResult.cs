public enum eLeaderboardQueryResult
{
	None,
	Success,
	Fail,
	Timeout,
}
