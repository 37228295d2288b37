/// <summary>
/// The kinds of goal a race event can set (PrizeBand.Goal)
/// </summary>
public enum eRaceEventGoalType
{
	WinRaces,
	EarnCash,
	TimeUnder,
	AchieveLapTime,
	Participation,
	UseCarRarity,
	GetPerfectCorners,
	WinRacesWithUpgradeStage,
	RaceXTimesWithCarClass,
	CloseRace
}
