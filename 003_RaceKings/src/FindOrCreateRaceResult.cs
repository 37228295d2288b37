public enum FindOrCreateRaceResult
{
	Error,
	UseAi,
	FoundHuman,
	Cancelled,
}
