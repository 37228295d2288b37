public enum eOpponentDebugOptions
{
	None,
	ForceAI,
}
