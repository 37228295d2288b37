public enum eQueryEventResult
{
	None,
	Ok,
	Cached,
}
