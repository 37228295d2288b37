/// <summary>
/// Outcomes of a race match attempt: network error, cancel, no match or success.
/// </summary>
public enum eRaceMatchResult
{
	NetworkError,
	Cancel,
	NoMatch,
	Success
}
