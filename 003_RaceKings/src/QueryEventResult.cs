public class QueryEventResult : WrappedValue<eQueryEventResult>
{
}
