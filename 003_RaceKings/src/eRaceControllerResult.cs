public enum eRaceControllerResult
{
	None,
	Success,
	Fail,
}
