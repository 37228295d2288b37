// The hub screen's objects that an FTUE message can point at.
public enum eHubTarget
{
	None,
	BackButton,
	RankButton,
	RaceButton,
	DealerButton,
	GoalsButton,
	TeamsButton,
	UpgradesButton,
	CommunityButton,
}
