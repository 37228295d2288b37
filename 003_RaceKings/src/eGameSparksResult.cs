public enum eGameSparksResult
{
	None,
	Success,
	ClientTooOld,
	ClientTooNew,
}
