public enum eMatchMakeDebugOptions
{
	None,
}
