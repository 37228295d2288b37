public enum eOpponentDecision
{
	Unknown,
	Undecided,
	Accepted,
	Declined,
}
