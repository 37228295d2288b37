public class QueryEventResult : WrappedValue<eQueryEventResult>
{
	public bool Success
	{
		get { return Value == eQueryEventResult.Ok || Value == eQueryEventResult.Cached; }
	}
}
