/// <summary>
/// Outcomes of finding or creating a race, from a network error to a found match.
/// </summary>
public enum eFindOrCreateRaceResults
{
	NetworkError,
	Cancelled,
	NoMatch,
	MatchFound
}
