public enum eOpponentBetAction
{
	None,
	Hold,
	Match,
	Raise,
	AllIn,
}
