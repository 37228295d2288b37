/// <summary>
/// Tags the server gives race events (RaceEvent.Tag), which decide where and how they are shown
/// </summary>
public enum eEventTag
{
	FTUE,
	MULTIPLAYER,
	MONTHLY,
	WEEKEND,
	QUICKFIRE_CCLASS,
	QUICKFIRE_DAILYMODEL,
	QUICKFIRE_KEYS
}
