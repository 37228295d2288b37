public enum eGenericStatus
{
	None,
	Running,
	Success,
	Fail,
	Failure,
	Timeout,
	Cancel,
}
